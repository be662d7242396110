using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    [XmlType("S")]
    public class Status
    {
        [XmlText]
        public string Value { get; set; }

        /// <summary>
        /// The status code as a test result's status id: 0 pass, 1 skip, 2 fail, 3 information (the instrument's codes).
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                // Surrounding whitespace is ignored. A null value, an empty value or any other
                // code gives null, not a status id.
                switch (Value?.Trim())
                {
                    case "0":
                        return "P";
                    case "1":
                        return "S";
                    case "2":
                        return "F";
                    case "3":
                        return "I";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Returns the raw numeric code, not the Description letter.
        /// </summary>
        public override string ToString() => Value;
    }
}
