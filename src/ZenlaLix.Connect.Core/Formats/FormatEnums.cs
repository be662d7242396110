namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    /// The SimplyPats field whose value moves up into the notes (older exports put the notes one field early).
    /// </summary>
    public enum ShiftUpFromField
    {
        ShiftUpNotes
    }

    public enum SimplyPatsBrandingEnum
    {
        SimplyPats,
        KewTech
    }

    public enum DraveNexCsvFileFormat
    {
        Csv,
        Xls,
        Xlsx
    }
}

namespace ZenlaLix.Connect.Core.Formats.Megger
{
    /// <summary>
    /// The versions of the PAT4xx SQLite database that can be written.
    /// </summary>
    public enum MeggerFileVersion
    {
        /// <summary>
        /// Underscores stand in for the dots of a version number, since identifiers cannot contain
        /// '.'.
        /// </summary>
        v1_04,
        v1_05
    }
}

// Namespaces the formats import.
namespace ZenlaLix.Connect.Core.Tools { }
namespace ZenlaLix.Connect.Core.Attributes { }
namespace ZenlaLix.Connect.Core.Formats.ApolloPat { }
namespace ZenlaLix.Connect.Core.Models.MemoryPat { }
