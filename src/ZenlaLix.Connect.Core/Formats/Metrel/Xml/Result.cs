using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    /// <summary>
    /// A measurement's result: its type id (see MeasurementResultInfoList), value and status.
    /// </summary>
    [XmlType("R")]
    public class Result : Property
    {
        /// <summary>
        /// Serialised as a child S element, whose text is the instrument's raw status code.
        /// </summary>
        [XmlElement("S")]
        public Status Status { get; set; }
    }
}
