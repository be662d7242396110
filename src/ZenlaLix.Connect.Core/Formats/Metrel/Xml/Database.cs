/*
 * Maps a Metrel database XML document onto classes for System.Xml.Serialization.XmlSerializer. The
 * Database root holds a Header, a Data element whose repeated SO elements become StructureObject
 * items, an Is element read as Instruments, and a Us element. Each structure object carries
 * measurements, properties, attachments and a comment. Measurements can hold an auto test with its
 * header, steps, commands and footer, an inspection test and a list of single measurements.
 * Attributes bind the short XML names, and XmlIgnore members such as RegionId, Property.Value and
 * StructureObject.Children are computed views or links that are not read from the file.
 */
using Ion.Sdk.Ddr;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ZenlaLix.Connect.Core.Formats.Metrel.Xml
{
    [XmlRoot("Database")]
    public class Database
    {
        /// <summary>
        /// Day-first text formats with dot separators; the DateTime properties in this file name no
        /// format, so XmlSerializer reads them in its own xs:dateTime form instead.
        /// </summary>
        public const string DATETIMEFORMAT = "dd.MM.yyyy HH:mm:ss";
        public const string DATEFORMAT = "dd.MM.yyyy";

        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlElement("Header")]
        public Header Header { get; set; }

        [XmlElement("Data")]
        public Data Data { get; set; }

        [XmlElement("Is")]
        public Instruments Instruments { get; set; }

        [XmlElement("Us")]
        public Us Us { get; set; }
    }

    [XmlType("Header")]
    public class Header
    {
        /// <summary>
        /// Kept as raw text so that a missing or non-numeric value does not stop deserialization;
        /// RegionId gives the parsed number.
        /// </summary>
        [XmlElement("RegionId")]
        public string RegionIdRaw { get; set; }

        [XmlIgnore]
        public uint? RegionId
        {
            get
            {
                // TryParse yields null for empty, negative, non-numeric or too large text, so "-1"
                // or "4294967296" give null while "12" gives 12.
                if (!uint.TryParse(RegionIdRaw, out uint result)) return null;
                return result;
            }
            // A null value writes an empty string, because a Nullable without a value returns ""
            // from ToString, and that text reads back as null.
            set => RegionIdRaw = value.ToString();
        }

        [XmlElement("ChildRegionId")]
        public string ChildRegionIdRaw { get; set; }

        [XmlIgnore]
        public uint? ChildRegionId
        {
            get
            {
                // Same parsing rules as RegionId.
                if (!uint.TryParse(ChildRegionIdRaw, out uint result)) return null;
                return result;
            }
            set => ChildRegionIdRaw = value.ToString();
        }

        [XmlElement("FileCreator")]
        public string FileCreator { get; set; }

        [XmlElement("AssemblyVersion")]
        public string AssemblyVersion { get; set; }

        [XmlElement("FileOwner")]
        public string FileOwner { get; set; }

        [XmlElement("DatabaseVersion")]
        public string DatabaseVersion { get; set; }

        [XmlElement("LastUsedDatabaseVersion")]
        public string LastUsedDatabaseVersion { get; set; }

        [XmlElement("LastSavedDate")]
        public DateTime LastSavedDate { get; set; }

        /// <summary>
        /// With no attribute, XmlSerializer maps this by property name to an element called
        /// Version.
        /// </summary>
        public string Version { get; set; }
    }

    [XmlType("Data")]
    public class Data
    {
        public Data()
        {
            StructureObjects = new List<StructureObject>();
        }

        /// <summary>
        /// Repeated SO elements directly under Data fill this list, with no wrapping element.
        /// </summary>
        [XmlElement("SO")]
        public List<StructureObject> StructureObjects { get; set; }
    }

    [XmlType("SO")]
    public class StructureObject
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlElement("N")]
        public string Name { get; set; }

        [XmlElement("PID")]
        public string ParentId { get; set; }

        [XmlElement("OID")]
        public int ObjectId { get; set; }

        [XmlElement("Ms")]
        public Measurements Measurements { get; set; }

        [XmlElement("Ps")]
        public Properties Parameters { get; set; }

        [XmlElement("As")]
        public Attachments Attachments { get; set; }

        [XmlElement("C")]
        public Comment Comment { get; set; }

        /// <summary>
        /// Not read from the XML; it starts empty and holds children only if code outside the
        /// serializer fills it.
        /// </summary>
        [XmlIgnore]
        public List<StructureObject> Children { get; set; } = new List<StructureObject>();

        /// <summary>
        /// No attributes, so these map to elements named RawIV and AT.
        /// </summary>
        public string RawIV { get; set; }
        public string AT { get; set; }

        /// <summary>
        /// Id "5" and Name "Kitchen" give "[5] Kitchen".
        /// </summary>
        public override string ToString() => "[" + Id + "] " + Name;

        /// <summary>
        /// Resolves a parameter name to its numeric Id through DataDisplayInfos.ParameterInfoList,
        /// then returns the Value of the first entry in Parameters.List with that Id. Returns null
        /// when the name is not found or no property has that Id.
        /// </summary>
        internal Value ParameterValueRaw(string paramName)
        {
            int propId;
            // The pattern matches only when an entry with this name is found; if names repeat, the
            // first entry wins.
            if (DataDisplayInfos.ParameterInfoList.FirstOrDefault(p => p.Name == paramName)?.Id is int temp)
            {
                propId = temp;
            }
            else return null;
            return Parameters.List.FirstOrDefault(el => el.Id == propId)?.Value;
        }

        /// <summary>
        /// Trimmed text of that value, or null when the property, its value or its text is missing.
        /// </summary>
        internal string ParameterValue(string paramName) => ParameterValueRaw(paramName)?.Val?.Trim();
    }

    [XmlType("Ms")]
    public class Measurements
    {
        public Measurements()
        {
            List = new List<Measurement>();
        }

        [XmlElement("AT")]
        public ATest AutoTest { get; set; }

        [XmlElement("IT")]
        public InspectionTest InspectionTest { get; set; }

        [XmlElement("M")]
        public List<Measurement> List { get; set; }
    }

    [XmlType("Ps")]
    public class Properties
    {
        public Properties() => List = new List<Property>();

        /// <summary>
        /// Copies the arguments into a new list, so later changes to the passed array do not reach
        /// List.
        /// </summary>
        public Properties(params Property[] properties) => List = properties.ToList();

        [XmlElement("P")]
        public List<Property> List { get; set; }
    }

    [XmlType("P")]
    public class Property
    {
        public Property() { }

        public Property(int id, string val = null, string atId = null)
        {
            Id = id;
            // With both arguments null, V stays empty and Value reads as null, instead of holding
            // an empty V element.
            if (val != null || atId != null) Value = new Value(val, atId);
        }

        [XmlAttribute("Id")]
        public int Id { get; set; }

        /// <summary>
        /// Each V child element adds one entry, so a property can carry several values.
        /// </summary>
        [XmlElement("V")]
        public List<Value> V { get; set; } = new List<Value>();

        [XmlIgnore]
        public Value Value
        {
            get
            {
                // Only the first V counts; null when there are none.
                return V.FirstOrDefault();
            }
            set
            {
                // Setting replaces the whole list, so any further V entries are dropped.
                V = new List<Value> { value };
            }
        }

        [XmlElement("GV")]
        public GValue GValue { get; set; }

        public override string ToString() => $"{Id}: {Value?.Val}";
    }

    [XmlType("V")]
    public class Value
    {
        public Value()
        {
        }

        public Value(string val, string atId = null)
        {
            Val = val;
            AtId = atId;
        }

        [XmlAttribute("AtId")]
        public string AtId { get; set; }

        [XmlText]
        public string Val { get; set; }

        /// <summary>
        /// AtId "7" with Val "230" gives "[at id 7] 230"; with no AtId it is just "230".
        /// </summary>
        public override string ToString() => (AtId != null ? $"[at id {AtId}] " : "") + Val;
    }

    [XmlType("GV")]
    public class GValue
    {
        public GValue() => V = new List<Value>();

        [XmlAttribute("GVTy")]
        public string GVTy { get; set; }

        [XmlElement("V")]
        public List<Value> V { get; set; }
    }

    [XmlType("AT")]
    public class ATest
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlElement("FormatVersion")]
        public FormatVersion FormatVersion { get; set; }

        [XmlElement("AT_Header")]
        public ATHeader ATHeader { get; set; }

        [XmlElement("Props")]
        public Props Props { get; set; }

        [XmlElement("Steps")]
        public Steps Steps { get; set; }

        [XmlElement("AT_Footer")]
        public ATFooter ATFooter { get; set; }

        [XmlElement("Code")]
        public Code Code { get; set; }

        /// <summary>
        /// Bound to the S element; InspectionTest binds its own S element to a property named
        /// Status.
        /// </summary>
        [XmlElement("S")]
        public Status S { get; set; }

        /// <summary>
        /// A single IGuId string, whereas IGuIds holds a list of them.
        /// </summary>
        [XmlElement("IGuId")]
        public string InstrumentGuId { get; set; }
    }

    [XmlType("FormatVersion")]
    public class FormatVersion
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType("AT_Header")]
    public class ATHeader
    {
        [XmlElement("N")]
        public string Name { get; set; }

        [XmlElement("Description")]
        public Description Description { get; set; }

        [XmlElement("Commands")]
        public Commands Commands { get; set; }

        /// <summary>
        /// No attribute, so the element name is Image.
        /// </summary>
        public string Image { get; set; }
    }

    [XmlType("Description")]
    public class Description
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType("Commands")]
    public class Commands
    {
        public Commands()
        {
            List = new List<Command>();
        }

        [XmlElement("Command")]
        public List<Command> List { get; set; }
    }

    [XmlType("Props")]
    public class Props
    {
        public Props()
        {
            List = new List<Prop>();
        }

        [XmlElement("Prop")]
        public List<Prop> List { get; set; }
    }

    [XmlType("Prop")]
    public class Prop
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlText]
        public string Value { get; set; }

        /// <summary>
        /// Type "Mode" with Value "Auto" gives "Mode: Auto".
        /// </summary>
        public override string ToString() => Type + ": " + Value;
    }

    [XmlType("Steps")]
    public class Steps
    {
        public Steps()
        {
            List = new List<Step>();
        }

        [XmlElement("Step")]
        public List<Step> List { get; set; }
    }

    [XmlType("Step")]
    public class Step
    {
        [XmlElement("Commands")]
        public Commands Commands { get; set; }

        [XmlElement("Count")]
        public Count Count { get; set; }

        /// <summary>
        /// Index and Count keep the raw element text, not parsed numbers, so any text deserializes.
        /// </summary>
        [XmlElement("Index")]
        public Index Index { get; set; }

        [XmlElement("Props")]
        public Props Props { get; set; }
    }

    [XmlType("Index")]
    public class Index
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType("Count")]
    public class Count
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType("Command")]
    public class Command
    {
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlElement("CPs")]
        public CPs CPs { get; set; }

        [XmlElement("Id")]
        public Id Id { get; set; }

        [XmlElement("Index")]
        public Index Index { get; set; }

        [XmlElement("Ms")]
        public Measurements Measurements { get; set; }
    }

    [XmlType("IT")]
    public class InspectionTest
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlElement("IBs")]
        public IBs IBs { get; set; }

        [XmlElement("IID")]
        public IID IID { get; set; }

        [XmlElement("S")]
        public Status Status { get; set; }

        [XmlElement("Type")]
        public Type Type { get; set; }

        [XmlElement("IGuId")]
        public string IGuId { get; set; }

        /// <summary>
        /// Read in XmlSerializer's xs:dateTime form, not in the dd.MM.yyyy formats declared on
        /// Database.
        /// </summary>
        [XmlElement("DT")]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Plain text here, while StructureObject binds its C element to a Comment object.
        /// </summary>
        [XmlElement("C")]
        public string Comment { get; set; }
    }

    #region XMLES

    /// <summary>
    /// Inside this namespace the simple name Type resolves to this class, so code here must write
    /// System.Type for the reflection type.
    /// </summary>
    [XmlType("Type")]
    public class Type
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType("IGuIds")]
    public class IGuIds
    {
        public IGuIds()
        {
            List = new List<string>();
        }

        /// <summary>
        /// Each repeated IGuId child adds one string to List.
        /// </summary>
        [XmlElement("IGuId")]
        public List<string> List { get; set; }
    }

    #endregion XMLES
}
