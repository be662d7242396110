/*
 * Reads a CSV export with one asset per row and turns it into a PatDataset that holds a single
 * Client. CsvHelper maps the named headers onto row objects through the class map. Each row is
 * checked, its class and dates are parsed, and it becomes an Asset with one Test and one
 * TestResult, placed in the client's hierarchy by site and location. Errors are rethrown as
 * FriendlyException: missing fields are reduced to the column name, and all other errors are
 * tagged with the row number.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using CsvHelper.TypeConversion;
using ZenlaLix.Connect.Core.Formats;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    /// Specifies a format used to import Safety1stXpress CSV asset files.
    /// </summary>
    public class Safety1stXpressCsvFormat : IFileFormat
    {
        /// <summary>
        /// Returns fingerprint used to identify the format in the tasks
        /// </summary>
        public string Fingerprint => "Safety1stXpressCsvFormat";

        /// <summary>
        /// Returns the file extension of supported import files.
        /// </summary>
        public string FileExtension => "csv";

        /// <summary>
        /// No settings are carried in the fingerprint, so only the exact format name is accepted
        /// and any other value throws.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// The progress handler is not raised anywhere in this method.
        /// </summary>
        public PatDataset ParseStream(System.IO.Stream stream, EventHandler<Interfaces.StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // Every asset is added under this one client, and the client is returned as the only
            // entry of the list.
            var clients = new List<Client>();
            var client = new Client();
            clients.Add(client);

            using (var csvReader = new CsvHelper.CsvReader(new System.IO.StreamReader(stream), System.Globalization.CultureInfo.InvariantCulture))
            {
                // The counter is incremented before each record is handled, so the first data row
                // is reported as row 2, which matches its line in the file.
                var recordNumber = 1; // counting header row as 1
                try
                {
                    var dtpHelper = new DateTimeParserHelper(new List<string> { "yyyy-MM-dd" }, System.Globalization.DateTimeStyles.None);

                    // The map has to be registered before GetRecords, otherwise the header names
                    // below would not be applied.
                    csvReader.Configuration.RegisterClassMap<Safety1stXpressAssetCsvRowMap>();

                    // GetRecords is read lazily, so reading and conversion errors are raised
                    // inside the foreach, within the try block.
                    var records = csvReader.GetRecords<Safety1stXpressAssetCsvRow>();

                    foreach (var record in records)
                    {
                        recordNumber++;

                        // A blank asset number or last date stops the whole import; the row is not
                        // skipped.
                        if (string.IsNullOrWhiteSpace(record.AssetNumber))
                            throw new FriendlyException("Asset Number cannot be blank.", LogLevel.Error);
                        if (string.IsNullOrWhiteSpace(record.LastDate))
                            throw new FriendlyException("Last date cannot be blank.", LogLevel.Error);

                        int classNumber;
                        // The class value is compared exactly as read, so only "I" and "II" are
                        // accepted; "i" or "1" throws.
                        switch (record.Class)
                        {
                            case "I": classNumber = 1; break;
                            case "II": classNumber = 2; break;
                            default: throw new FriendlyException("Class must be \"I\" or \"II\". Value was \"{0}\".", record.Class, LogLevel.Error);
                        }
                        // Both dates must follow the single pattern yyyy-MM-dd, for example
                        // "2023-05-01".
                        var lastDate = dtpHelper.Parse(record.LastDate, true);
                        var nextDate = dtpHelper.Parse(record.NextDate, true);
                        
                        // The day of the month is ignored: last 2022-11-10 and next 2023-05-01
                        // give 2023*12+5 - (2022*12+11) = 24281 - 24275 = 6 months. A next date
                        // earlier than the last date gives a negative period.
                        var retestPeriodMonths = nextDate.Year * 12 + nextDate.Month - lastDate.Year * 12 - lastDate.Month;

                        // Notes joins status, category, "Reference: …" and "Linked to: …" with
                        // CRLF and drops any blank part; for example status "Active" and reference
                        // "R1" give "Active\r\nReference: R1".
                        var asset = new Asset
                        {
                            AssetId = record.AssetNumber,
                            Description = record.Description,
                            Make = record.MakeAndModel,
                            ClassId = classNumber,
                            SerialNumber = record.SerialNumber,
                            Notes = string.Join("\r\n", new[]{ record.AssetStatus, record.Category, string.IsNullOrWhiteSpace(record.Reference) ? null : $"Reference: {record.Reference}" , string.IsNullOrWhiteSpace(record.LinkedTo) ? null : $"Linked to: {record.LinkedTo}"  }.Where(i => !string.IsNullOrWhiteSpace(i))),
                            RetestPeriod = retestPeriodMonths,
                            RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months,
                            Tests = new List<Test>()

                        };

                        // Site and location decide where the asset is placed under the client.
                        HierarchyHelper.AddAssetToHierarchy(client, asset, record.Location, record.Site);

                        // Only the most recent test is imported, with the date from Last Date and
                        // the name from Last Test.
                        var test = new Test { Date = lastDate, Name = record.LastTest };
                        asset.Tests.Add(test);

                        // The status is the first character of Last Result in upper case, so
                        // "pass" gives "P"; null or empty gives null.
                        test.TestResults.Add(new TestResult { StatusId = string.IsNullOrEmpty(record.LastResult) ? null : record.LastResult.Substring(0, 1).ToUpperInvariant(), Description = record.LastTest });

                    }
                }
                catch (Exception ex)
                {
                    // For a missing header or field, the text of the first quoted part of the
                    // library message is used, including its quote marks; an empty match gives an
                    // empty name.
                    if (ex is CsvHelper.MissingFieldException || ex is CsvHelper.HeaderValidationException)
                    {
                        // missing fields message is not helpful at all. Parse to extract column name
                        throw new FriendlyException("A required CSV field ({0}) was missing", System.Text.RegularExpressions.Regex.Match(ex.Message, "'(.*?)'")?.Value, ex, LogLevel.Error);
                    }
                    // Every other error is wrapped with the row number and Fatal level, and this
                    // includes the FriendlyExceptions thrown by the checks above.
                    throw new FriendlyException("Error when reading row {0}.", recordNumber, ex, LogLevel.Fatal);
                }
            }

            return new PatDataset(clients);
        }
    }

    /// <summary>
    /// Holds one CSV row as raw strings; all parsing and checking happens in ParseStream.
    /// </summary>
    class Safety1stXpressAssetCsvRow
    {
        public string Site {get;set;}
        public string Location {get;set;}
        public string AssetNumber {get;set;}
        public string Description {get;set;}
        public string MakeAndModel {get;set;}
        public string SerialNumber {get;set;}
        public string AssetType {get;set;}
        public string AssetStatus {get;set;}
        public string Category {get;set;}
        public string LastTest {get;set;}
        public string LastDate {get;set;}
        public string LastResult {get;set;}
        public string NextTest {get;set;}
        public string NextDate {get;set;}
        public string Reference {get;set;}
        public string LinkedTo {get;set;}
        public string Class { get; set; }
    }

    /// <summary>
    /// Each Name gives the exact header text to match; note that "LinkedTo" has no space. A header
    /// that cannot be found surfaces as one of the exceptions caught in ParseStream.
    /// </summary>
    class Safety1stXpressAssetCsvRowMap : CsvHelper.Configuration.ClassMap<Safety1stXpressAssetCsvRow>
    {
        public Safety1stXpressAssetCsvRowMap()
        {
            Map(m => m.Site, true).Name("Site");
            Map(m => m.Location, true).Name("Location");
            Map(m => m.AssetNumber, true).Name("Asset Number");
            Map(m => m.Description, true).Name("Description");
            Map(m => m.MakeAndModel, true).Name("Make & Model");
            Map(m => m.SerialNumber, true).Name("Serial Number");
            Map(m => m.AssetType, true).Name("Asset Type");
            Map(m => m.AssetStatus, true).Name("Asset Status");
            Map(m => m.Category, true).Name("Category");
            Map(m => m.LastTest, true).Name("Last Test");
            Map(m => m.LastDate, true).Name("Last Date");
            Map(m => m.LastResult, true).Name("Last Result");
            Map(m => m.NextTest, true).Name("Next Test");
            Map(m => m.NextDate, true).Name("Next Date");
            Map(m => m.Reference, true).Name("Reference");
            Map(m => m.LinkedTo, true).Name("LinkedTo");
            Map(m => m.Class, true).Name("Class");
        }
    }
}
