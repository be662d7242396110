using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    [XmlType("M")]
    public class Measurement
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlElement("N")]
        public string Name { get; set; }

        [XmlElement("MID")]
        public MeasurementId MeasurementId { get; set; }

        [XmlElement("IGuId")]
        public string InstrumentGuId { get; set; }

        [XmlElement("IGuIds")]
        public IGuIds InstrumentGuIds { get; set; }

        [XmlElement("S")]
        public Status Status { get; set; }

        /// <summary>
        /// MPs and Ls reuse Properties. Their values are therefore read the same way as "Ps",
        /// through Property.Value, which takes only the first "V".
        /// </summary>
        [XmlElement("MPs")]
        public Properties MeasurementParameters { get; set; }

        [XmlElement("Ls")]
        public Properties Limits { get; set; }

        [XmlElement("Rs")]
        public Results Results { get; set; }

        public override string ToString() => "[" + Id + "] " + Name;
    }

    /// <summary>
    /// A measurement's type id (see MeasurementInfoList).
    /// </summary>
    [XmlType("MID")]
    public class MeasurementId
    {
        /// <summary>
        /// Int text: empty or non-numeric content makes deserialization fail.
        /// </summary>
        [XmlText]
        public int Value { get; set; }
    }

    [XmlType("Rs")]
    public class Results
    {
        /// <summary>
        /// Starts empty, so callers can iterate List even when the XML has no "R" elements.
        /// </summary>
        public Results()
        {
            List = new List<Result>();
        }

        [XmlElement("R")]
        public List<Result> List { get; set; }
    }
}
