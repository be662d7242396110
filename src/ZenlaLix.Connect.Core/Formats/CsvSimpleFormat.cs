using ZenlaLix.Connect.Core.Interfaces;
using System;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    /// Specifies a format used to import simple format PAT tests from CSV files.
    /// </summary>
    public class CsvSimpleFormat : ExcelSimpleFormatBase, IFileFormat
    {
        /// <summary>
        /// Initialises a new instance of the CsvSimpleFormat class.
        /// </summary>
        public CsvSimpleFormat() : base(true)
        {

        }

        /// <summary>
        /// Returns the file extension of supported import files.
        /// </summary>
        public string FileExtension => "csv";

        /// <summary>
        /// Returns fingerprint used to identify the format in the tasks
        /// </summary>
        public string Fingerprint => "CsvSimpleFormat";

        /// <summary>
        /// Configures this format from the specified fingerprint.
        /// </summary>
        /// <param name="fingerprint">The fingerprint containing configuration information.</param>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            // The fingerprint carries no settings; only the exact "CsvSimpleFormat" text is
            // accepted, and any other value, including null or a different case, throws.
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }
    }
}
