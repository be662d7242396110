/*
 * Reads one tabular export of test records, either as CSV or as an Excel workbook that is first
 * converted to CSV in memory, and turns each row into an asset with a single test. The chosen file
 * kind lives in one nullable field, set either by the parameterised constructor or by
 * ConfigureFromFingerprint after the parameterless one; Fingerprint and FileExtension are both
 * derived from it. ParseStream maps rows through CsvHelper into DraveNexCsvRow objects. It checks
 * the mandatory values and attaches every asset to a single empty client/site/location chain,
 * which it returns as a PatDataset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using System.Globalization;
using ZenlaLix.Connect.Core.Formats.Shared;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Helpers;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Connect.Core.Extensions;
using System.Text.RegularExpressions;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats
{
    public class DraveNexCsvFormat : IFileFormat
    {
        /// <summary>
        /// Stays null until a constructor or ConfigureFromFingerprint assigns it; ParseStream sends
        /// a null value down the Excel conversion path, because null is not equal to Csv.
        /// </summary>
        private DraveNexCsvFileFormat? _fileFormat;

        /// <summary>
        /// Obsolete; use the parameterised constructor. Do not use - only for reflection.
        /// </summary>
        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public DraveNexCsvFormat()
        {
        }

        public DraveNexCsvFormat(DraveNexCsvFileFormat fileFormat)
        {
            _fileFormat = fileFormat;
        }

        /// <summary>
        /// GetValueOrDefault keeps this from throwing when the field is unset. A format built with
        /// the Xls value yields "DraveNexCsvFormat:Xls".
        /// </summary>
        public string Fingerprint => $"{nameof(DraveNexCsvFormat)}:{_fileFormat.GetValueOrDefault()}";

        /// <summary>
        /// A configured format yields its enum name in lower case, such as "xlsx"; an unconfigured
        /// one advertises all three extensions joined by pipes.
        /// </summary>
        public string FileExtension => _fileFormat?.ToString().ToLower() ?? "csv|xls|xlsx";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            // The pattern is not anchored, so extra text around the match is tolerated here and
            // only rejected by the equality check at the end.
            var match = Regex.Match(fingerprint, $"{nameof(DraveNexCsvFormat)}:(?<FileFormat>[\\w]+)");
            if (!match.Success) throw new ArgumentOutOfRangeException(nameof(fingerprint));
            // Enum.TryParse also accepts numeric text such as "1", and the final comparison is
            // what rejects it.
            if (!Enum.TryParse(match.Groups["FileFormat"].Value, out DraveNexCsvFileFormat value)) throw new ArgumentOutOfRangeException(nameof(fingerprint));
            _fileFormat = value;
            // Rebuilding Fingerprint from the parsed value and comparing it demands an exact round
            // trip. A numeric value or any surrounding text gives a different string and is
            // rejected.
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // convert xls to csv if needed
            Stream csvStream;
            // Any non-CSV setting is converted into a fresh MemoryStream, with the boolean
            // selecting the Xls reader when the setting is Xls. The three column names are handed
            // to the helper as part of that conversion.
            if (_fileFormat != DraveNexCsvFileFormat.Csv)
            {
                csvStream = new MemoryStream();
                ExcelFileHelper.ConvertToCsv(
                    stream,
                    csvStream,
                    (_fileFormat.GetValueOrDefault() == DraveNexCsvFileFormat.Xls),
                    new List<string>() { "Next Due", "Last Tested Date", "Tested" });
            }
            else
            {
                csvStream = stream;
            }
            // Rewinds the MemoryStream that was just written so the CSV reader starts at its
            // beginning. For CSV input this also requires the caller's stream to be seekable.
            csvStream.Position = 0;

            // Exactly one client, one site and one location are created, and every parsed asset
            // goes under that one location.
            var clients = new List<Client>();
            var client = new Client();
            clients.Add(client);
            var site = new Site();
            client.Sites.Add(site);
            var location = new Location();
            site.Locations.Add(location);

            // The using disposes the reader, and with it csvStream, once parsing ends or fails.
            using (CsvReader csv = new CsvReader(new StreamReader(csvStream), CultureInfo.InvariantCulture))
            {
                // Starts at 1 for the header line and is incremented before each record is
                // checked, so the first data record reports as row 2. If the header or the first
                // record fails to read, it is still 1.
                int i = 1;
                try
                {
                    // Formats are day-first. "3/7/24" matches "d/M/yy" and "2024-07-03 09:15:00"
                    // matches "yyyy-MM-dd HH:mm:ss".
                    DateTimeParserHelper dateHelper = new DateTimeParserHelper(new List<string>() { "d/M/yy", "d/M/yyyy", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "d/M/yyyy HH:mm:ss" }, DateTimeStyles.None);

                    csv.Configuration.RegisterClassMap<DraveNexCsvRowMap>();
                    var records = csv.GetRecords<DraveNexCsvRow>();
                    foreach (var row in records)
                    {
                        i++;
                        // These checks throw inside the try, so the catch below wraps them in the
                        // row-numbered error, keeping the original as the inner exception.
                        if (string.IsNullOrWhiteSpace(row.AssetId))
                            throw new FriendlyException("Asset Number cannot be blank.", LogLevel.Warn);
                        if (string.IsNullOrWhiteSpace(row.TestDate))
                            throw new FriendlyException("Test date cannot be blank.", LogLevel.Warn);
                        var asset = new Asset()
                        {
                            AssetId = row.AssetId,
                            Tests = new List<Test>()
                        };
                        // A new Asset is created for every row, so two rows with the same asset
                        // number give two separate assets in the location.
                        location.Assets.Add(asset);
                        var test = new Test()
                        {
                            Date = dateHelper.Parse(row.TestDate, true),
                            Name = row.TestCategory.NullIfWhitespace(),
                            Standard = row.Standard.NullIfWhitespace(),
                            ProcedureRef = row.ProcedureReference.NullIfWhitespace(),
                            Notes = row.TestComment.NullIfWhitespace(),
                            Person = row.Person.NullIfWhitespace()
                        };
                        asset.Tests.Add(test);

                        // The sub-category result is added before the overall result, which fixes
                        // the order of entries in TestResults.
                        if (!string.IsNullOrWhiteSpace(row.SubCategory))
                            test.TestResults.Add(new TestResult()
                            {
                                StatusId = "I",
                                Description = "Test sub category: " + row.SubCategory
                            });
                        // The comparison is exact and case-sensitive, so "pass" or a null value is
                        // rejected.
                        if (!(new List<string>() { "Pass", "Fail" }).Contains(row.Result))
                            throw new FriendlyException(@"""Result"" field must be either ""Pass"" or ""Fail"".", LogLevel.Warn);
                        // Because of the check above, the first letter is always "P" or "F".
                        test.TestResults.Add(new TestResult()
                        {
                            StatusId = row.Result.Substring(0, 1),
                            Description = "Overall result"
                        });
                        // Each optional column becomes an info ("I") result only when it is
                        // non-blank, with the raw text kept as the result and the unit fixed per
                        // column.
                        if (!string.IsNullOrWhiteSpace(row.CalibrationCertificate))
                            test.TestResults.Add(new TestResult()
                            {
                                StatusId = "I",
                                Description = "Calibration certificate",
                                Result = row.CalibrationCertificate
                            });
                        if (!string.IsNullOrWhiteSpace(row.PedOhms))
                            test.TestResults.Add(new TestResult()
                            {
                                StatusId = "I",
                                Description = "PED",
                                Result = row.PedOhms,
                                Unit = "Ohm"
                            });
                        if (!string.IsNullOrWhiteSpace(row.TestVoltage))
                            test.TestResults.Add(new TestResult()
                            {
                                StatusId = "I",
                                Description = "Test voltage",
                                Result = row.TestVoltage,
                                Unit = "V"
                            });
                        if (!string.IsNullOrWhiteSpace(row.WetTestCompleted))
                            test.TestResults.Add(new TestResult()
                            {
                                StatusId = "I",
                                Description = "Wet test completed",
                                Result = row.WetTestCompleted
                            });

                    }
                }
                catch (Exception ex)
                {
                    Exception innerException;
                    // CsvHelper's MissingFieldException has its message promoted into a
                    // FriendlyException; any other exception is passed on unchanged as the inner
                    // exception.
                    if (ex is CsvHelper.MissingFieldException)
                        innerException = new FriendlyException(ex.Message, ex, LogLevel.Error);
                    else
                        innerException = ex;
                    // A ReaderException that arrives while i is still 1 means no data record has
                    // been counted yet, so it is reported as a header problem rather than a row
                    // error.
                    if (ex is ReaderException && i == 1)
                        throw new FriendlyException("File is missing required headers", LogLevel.Warn);
                    // Parsing stops at the first failing row, so the whole file is rejected and no
                    // partial dataset is returned.
                    throw new FriendlyException($"Error when reading row {i}.", innerException, LogLevel.Error);
                }
                return new PatDataset(clients);
            }
        }
    }
    /// <summary>
    /// Holds one CSV record as raw strings. CsvHelper fills it through the DraveNexCsvRowMap
    /// registered in ParseStream, which does all trimming, validation and date parsing itself.
    /// </summary>
    public class DraveNexCsvRow
    {
        public string TestCategory { get; set; }
        public string SubCategory { get; set; }
        public string Standard { get; set; }
        public string ProcedureReference { get; set; }
        public string AssetId { get; set; }
        public string TestDate { get; set; }
        public string Result { get; set; }
        public string RetestInterval { get; set; }
        public string TestComment { get; set; }
        public string Person { get; set; }
        public string CalibrationCertificate { get; set; }
        public string PedOhms { get; set; }
        public string TestVoltage { get; set; }
        public string WetTestCompleted { get; set; }
    }
}
