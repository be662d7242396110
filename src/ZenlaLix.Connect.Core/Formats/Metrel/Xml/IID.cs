using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    /// <summary>
    /// An inspection's type id (see MeasurementInspectionInfoList).
    /// </summary>
    [XmlType("IID")]
    public class IID
    {
        /// <summary>
        /// Int text: empty or non-numeric content makes deserialization fail.
        /// </summary>
        [XmlText]
        public int Value { get; set; }
    }

    [XmlType("IBs")]
    public class IBs
    {
    }
}
