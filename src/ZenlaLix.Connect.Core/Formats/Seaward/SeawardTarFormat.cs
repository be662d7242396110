namespace ZenlaLix.Connect.Core.Formats.Seaward
{
    using Connect.Core.Extensions;
    using Connect.Core.Interfaces;
    using Connect.Core.Models;
    using Dal;
    using Formats.Seaward.Shared;
    using ICSharpCode.SharpZipLib.Tar;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Handler for Seaward TAR (*.tar) records, supporting the<see cref="IFormat"/> interface allowing for conversion into native objects.
    /// </summary>
    /// <seealso cref="Shared.SeawardFormatBase" />
    public class SeawardTarFormat : SeawardGarTarFormatBase, IFormat, IFileFormat
    {
        /// <inheritdoc/>
        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public SeawardTarFormat()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SeawardTarFormat"/> class.
        /// </summary>
        /// <param name="settings">The Seaward format settings to use during parsing.</param>
        public SeawardTarFormat(SeawardBaseFormatSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Gets the file extension
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        public string FileExtension => "tar";

        /// <summary>
        /// Gets a fingerprint which can be used to store format for future conversion operations.
        /// </summary>
        /// <value>The finterprint.</value>
        /// <remarks>
        /// The fingerprint <i>must</i> contain all details required to re-use the same format settings <i>exactly</i> - as other components will use this to identify if the same format should be used.
        /// </remarks>
        public string Fingerprint => $"SeawardTarFormat:{_settings.Descriptor}";

        /// <summary>
        /// Configures from fingerprint.
        /// </summary>
        /// <param name="fingerprint">The fingerprint.</param>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            // The match is not anchored, and the descriptor is everything after the first
            // "SeawardTarFormat:".
            var match = Regex.Match(fingerprint, "SeawardTarFormat:(?<Descriptor>.+)");
            if (!match.Success)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));

            _settings.ConfigureFromDescriptor(match.Groups["Descriptor"].Value);

            // The fingerprint is rebuilt from the settings just configured, so it must round-trip
            // exactly. A descriptor the settings store differently, or text before the prefix that
            // the unanchored match skipped, is rejected. By then _settings has already been
            // changed.
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// Parses a stream of data in a proprietary format to a native dataset.
        /// </summary>
        /// <param name="stream">A stream of data to parse in the implementing format.</param>
        /// <param name="streamParseProgressEvent">Optional event handler for reporting stream parse progresss.</param>
        /// <returns>
        /// A native dataset containing a 'parsed' representation of the source data.
        /// </returns>
        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // translate the tar
            var files = ExtractTar(stream);

            // end of the stream  'end of archive marker records'
            // A typical tape has two zero blocks marking the end of the archive, but the amount of padding
            // after appears to be undefined.

            return ParseDataFiles(files);
        }

        private static IList<DeviceDataFile> ExtractTar(Stream stream)
        {
            IList<DeviceDataFile> files = new List<DeviceDataFile>();
            // The whole input is buffered in memory, so the source stream need not be seekable,
            // but large archives are held entirely in RAM.
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            // CopyTo leaves the position at the end, so without this reset the tar reader would
            // see no data.
            ms.Position = 0;  // I think this is necessary for TarInputStream

            using var tarfile = new TarInputStream(ms, null);
            TarEntry entry;
            var entryNames = new List<string>();
            while ((entry = tarfile.GetNextEntry()) != null)
            {
                // Ok, what we're trying to do here is determine whether we have reached the last part of the file, which isn't really
                // part of the TAR - but is (sometimes?) required for older Fortress format detection.

                // This is a complete guess based on manual inspection of files; but we test to see if the last entry byte has 
                // the position at the end of the stream by *one* (0x200)
                if (tarfile.Length <= tarfile.Position)
                {
                    // if the position is at the end of the stream, *and* we have reach a used entry name
                    // we should stop, because we've reached the "other" part of the TAR - preceeded by a 
                    // bunch of nulls.
                    if (entryNames.Contains(entry.Name))
                    {
                        // At the end of the stream, a name already seen marks trailing data rather
                        // than a new entry. Nothing after it is read.
                        break;
                    }

                    // Names are recorded only once the position has reached the stream length. A
                    // name repeated earlier in the archive never triggers the stop.
                    entryNames.Add(entry.Name);
                }

                // Directories still have their names tracked above but produce no file.
                if (entry.IsDirectory) continue;

                byte[] content;
                using (var ems = new MemoryStream())
                {
                    tarfile.CopyEntryContents(ems);
                    content = ems.ToArray();
                }

                // A leading "./" is stripped, so "./data.bin" becomes "data.bin".
                files.Add(new DeviceDataFile
                {
                    Name = entry.Name.StartsWith("./") ? entry.Name.Substring(2) : entry.Name,
                    Bytes = content
                });
            }

            // An archive with no file entries yields an empty list, not null.
            return files;
        }
    }
}
