using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    /// <summary>
    /// These types have no members, so the element is accepted on read but its content is not kept.
    /// </summary>
    [XmlType("AT_Footer")]
    public class ATFooter
    {
    }

    [XmlType("Code")]
    public class Code
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType("CPs")]
    public class CPs
    {
    }

    [XmlType("Id")]
    public class Id
    {
        [XmlText]
        public string Value { get; set; }
    }
}
