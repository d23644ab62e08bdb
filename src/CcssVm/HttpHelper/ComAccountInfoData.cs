using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{

    /// <summary>
    /// This class will hold the AccountInfoData array with indexing ability to be used by classic ASP commands.
    /// </summary>
    [Guid("80AA00FD-D364-4391-8146-05000EA6B1B1"),
    ClassInterface(ClassInterfaceType.None)]
    public class ComAccountInfoData : IComAccountInfoData
    {
        /// <summary>
        /// initializes the class and declares the count
        /// </summary>
        public ComAccountInfoData()
        {
            // Count starts at zero while the array is still null.
            this._Count = 0;
        }

        /// <summary>
        /// return the array the holder of license info
        /// </summary>
        public AccountInfoData this[short index]
        {
            // Throws when the array is unset or the index is outside it; callers should stay below
            // Count.
            get { return this._AcctInfo[index]; }
        }

        /// <summary>
        /// Array of Account data info objects
        /// </summary>
        private AccountInfoData[] _AcctInfo;
        /// <summary>
        /// Array of Account data info objects
        /// </summary>
        internal AccountInfoData[] AcctInfo
        {
            get { return _AcctInfo; }
            set { _AcctInfo = value; }
        }

        /// <summary>
        /// the count of license info arrays
        /// </summary>
        private short _Count;
        /// <summary>
        /// the count of license info arrays
        /// </summary>
        public short Count
        {
            get { return _Count; }
            // Count is not tied to AcctInfo, so whoever sets the array must set Count to match it.
            set { _Count = value; }
        }


        /// <summary>
        /// This class will hold LicenseInfo2 class during an add license operation.
        /// </summary>
        private List<LicenseInfo2> _LicList;

    }
}
