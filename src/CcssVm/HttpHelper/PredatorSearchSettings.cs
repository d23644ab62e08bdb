namespace GalroRia.CcssVm.HttpHelper
{
    // This private class is to be used when comunicating with API Service
    struct PredatorSearchSettings
    {
        /// <summary>
        /// Field names mirror the last five SearchPredatorApi parameters.
        /// </summary>
        public int downloadTimeOut;
        public int maxSimultaneousDownloads;
        public int maxNumberOfImagesPerOffender;

        public bool orderImagesBySize;
        public int firstIndexWhenOrdering;
    }
}
