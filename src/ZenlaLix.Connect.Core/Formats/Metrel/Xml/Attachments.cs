using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    [XmlType("As")]
    public class Attachments
    {
        /// <summary>
        /// Starts empty, so callers can iterate List even when the XML has no "A" elements.
        /// </summary>
        public Attachments()
        {
            List = new List<Attachment>();
        }

        [XmlElement("A")]
        public List<Attachment> List { get; set; }
    }

    [XmlType("A")]
    public class Attachment
    {
        [XmlText]
        public string Value { get; set; }

        public override string ToString() => Value;
    }
}
