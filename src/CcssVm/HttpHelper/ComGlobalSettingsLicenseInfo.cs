using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper 
{
    /// <summary>
    /// COM-visible holder giving classic pages indexed access to licence entries;
    /// ClassInterfaceType.None exposes only the declared interface.
    /// </summary>
    [Guid("8DA3AFCB-15EC-4A6E-94D8-CF81572F4CB2"),
    ClassInterface(ClassInterfaceType.None)]
    public class ComGlobalSettingsLicenseInfo : IComGlobalSettingsLicenseInfo
    {
        /// <summary>
        /// return the array the holder of license info
        /// </summary>
        public GlobalSettingsLicenseInfo this[short index]
        {
            // Indexes the array directly, so an index outside it throws and an unset array throws
            // as null.
            get { return this._Licenses[index]; }
        }

        private GlobalSettingsLicenseInfo[] _Licenses;
        /// <summary>
        /// holds the license info array
        /// </summary>
        internal GlobalSettingsLicenseInfo[] Licenses
        {
            get { return this._Licenses; }
            set { this._Licenses=value; }
        }

        private short _Count;
        /// <summary>
        /// number of licenses found in the settings file
        /// </summary>
        public short Count
        {
            get { return this._Count; }
            // Count is set separately and is not checked against the array length.
            set { this._Count=value; }
        }
    }
}
