using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    [XmlType("Is")]
    public class Instruments
    {
        /// <summary>
        /// Starts empty, so an "Is" element with no "I" children gives an empty list, not null.
        /// </summary>
        public Instruments()
        {
            List = new List<Instrument>();
        }

        [XmlElement("I")]
        public List<Instrument> List { get; set; }
    }

    [XmlType("I")]
    public class Instrument
    {
        [XmlElement("IGuId")]
        public string InstrumentGuId { get; set; }

        [XmlElement("N")]
        public string InstrumentName { get; set; }

        [XmlElement("MiN")]
        public string InstrumentMiName { get; set; }

        [XmlElement("SN")]
        public string InstrumentSerial { get; set; }

        [XmlElement("U")]
        public string InstrumentUser { get; set; }

        /// <summary>
        /// Null parts concatenate as empty strings, so a missing guid gives "[] " followed by the
        /// names.
        /// </summary>
        public override string ToString() => "[" + InstrumentGuId + "] " + InstrumentName + " " + InstrumentMiName;
    }

    [XmlType("Us")]
    public class Us
    {
    }
}
