/*
 * Gathers license records for COM callers in two phases. AddLicenseInfoObject copies each record
 * into a growing list and raises Count. CompleteLicensesAddition then turns that list into the
 * array that the indexer and SetLicenseInfoObject use, and stores the device serial numbers. The
 * indexer and SetLicenseInfoObject therefore see records only after CompleteLicensesAddition has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace GalroRia.CcssVm.HttpHelper
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("7855FFA0-92C4-4CF9-A906-4DA2FA8709F6")]
    public class ComLicenseInfo3 : IComLicenseInfo3
    {
        /// <summary>
        /// Filled by CompleteLicensesAddition or the internal Licenses setter, and null until then.
        /// </summary>
        private LicenseInfo2[] _Licenses;
        private string _DeviceSerialNumbers;
        private short _Count;

        public ComLicenseInfo3() 
        {
            _Count = 0;
            _DeviceSerialNumbers = null;
        }

        public LicenseInfo2 this [short index]
        {
            get
            {
                return _Licenses[index];
            }
        }
        
        public void SetLicenseInfoObject(short index, ref LicenseInfo2 LicenseObj)
        {
            // Any exception, such as an index outside the array or an array not yet built, is
            // swallowed and the stored record stays unchanged.
            try
            {
                _Licenses[index].ErrMsg = LicenseObj.ErrMsg;
                _Licenses[index].LicenseExpDate = LicenseObj.LicenseExpDate;
                _Licenses[index].LicenseStatus = LicenseObj.LicenseStatus;
                _Licenses[index].LicenseTypeID = LicenseObj.LicenseTypeID;
            }
            catch
            {
            }
        }

        private List<LicenseInfo2> _LicList;

        public void AddLicenseInfoObject(ref LicenseInfo2 LicenseObj)
        {
            // A new list starts whenever Count is 0, so the first add discards earlier pending
            // entries; so does an add after Count has been set back to 0.
            if (_Count == 0){
                _LicList = new List<LicenseInfo2>();
            }
            
            // Builds a new LicenseInfo2 from the four fields instead of storing the caller's
            // object.
            _LicList.Add(new LicenseInfo2() { ErrMsg = LicenseObj.ErrMsg,
                                            LicenseExpDate = LicenseObj.LicenseExpDate,
                                            LicenseStatus = LicenseObj.LicenseStatus,
                                            LicenseTypeID = LicenseObj.LicenseTypeID
                                            });
            _Count++;
        }

        public void CompleteLicensesAddition(string deviceSerialNumbers)
        {
            if (_LicList != null)
            {
                _Licenses = _LicList.ToArray();
                // Dropping the list makes a repeat call with no new additions keep the existing
                // array.
                _LicList = null;
            }

            // A null or empty argument keeps any serial numbers already stored.
            if (!String.IsNullOrEmpty(deviceSerialNumbers))
            {
                _DeviceSerialNumbers = deviceSerialNumbers;
            }
            
        }



        internal LicenseInfo2[] Licenses
        {
            get
            {
                return _Licenses;
            }
            set
            {
                _Licenses = value;
            }
        }

        public string DeviceSerialNumbers
        {
            get
            {
                return _DeviceSerialNumbers;
            }
            internal set
            {
                _DeviceSerialNumbers = value;
            }
        }

        public short Count
        {
            get
            {
                return _Count;
            }
            set
            {
                _Count = value;
            }
        }
    }
}
