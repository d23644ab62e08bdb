/*
 * Maps the XML reply of an offender search with XmlSerializer: XmlRoot binds the element named
 * response with no namespace, and each XmlElement property binds one child element. Repeated
 * offender elements are gathered into the offender list. COM callers read them through offenders,
 * which is never null, and call Clear to drop the list afterwards.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace MineVan
{
    [XmlRoot("response", Namespace = "", ElementName = "response")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A8D1D423-A1D0-4F70-BBDA-5C7408879F7C")]
    public class PredatorResponseSearch : IPredatorResponseSearch
    {
        private int _error_code = 0;
        private string _error_message = null;
        private int _total_count = 0;
        private int _count = 0;
        private string _empty_image_url = null;
        private List<PredatorOffender> _offender = null;

        public PredatorResponseSearch() { }

        [XmlElement("error_code")]
        public int error_code
        {
            get { return _error_code; }
            set { _error_code = value; }
        }

        [XmlElement("error_message")]
        public string error_message
        {
            get { return _error_message; }
            set { _error_message = value; }
        }

        [XmlElement("total_count")]
        public int total_count
        {
            get { return _total_count; }
            set { _total_count = value; }
        }

        [XmlElement("count")]
        public int count
        {
            get { return _count; }
            set { _count = value; }
        }

        [XmlElement("empty_image_url")]
        public string empty_image_url
        {
            get { return _empty_image_url; }
            set { _empty_image_url = value; }
        }

        /// <summary>
        /// With no array wrapper, each offender child element becomes one list item.
        /// </summary>
        [XmlElement("offender")]
        public List<PredatorOffender> offender
        {
            get { return _offender; }
            set { _offender = value; }
        }

        public PredatorOffender[] offenders
        {
            // Null list gives an empty array; otherwise ToArray copies it, so three offender
            // elements give a three-item array and changing the array leaves the list unchanged.
            get { return offender == null ? new PredatorOffender[0] : offender.ToArray(); }
        }

        // Limpa a memória dos itens
        public void Clear()
        {
            // Empties the list before dropping the reference, so any other holder of the same list
            // also sees it empty; offenders returns an empty array afterwards.
            if (offender != null)
                offender.Clear();
            offender = null;
        }
    }
}
