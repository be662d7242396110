using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    /// <summary>
    /// The element's text becomes Value, and no attributes are read.
    /// </summary>
    [XmlType("C")]
    public class Comment
    {
        [XmlText]
        public string Value { get; set; }
    }
}
