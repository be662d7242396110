using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    /// <summary>
    /// A date as the file holds it, "dd.MM.yyyy HH:mm:ss" (<see cref="Database.DATETIMEFORMAT" />).
    /// </summary>
    [XmlType("DT")]
    public class DateTime
    {
        [XmlText]
        public string Value { get; set; }

        /// <summary>
        /// Returns the stored text unchanged.
        /// </summary>
        public override string ToString() => Value;
    }
}
