/*
 * Imports two CSV layouts of asset test records. ParseStream peeks at the first line and chooses a
 * layout by whether it contains a colon. ReadFormatOne handles records without headers, where each
 * line names its own site and location and lists field names followed by their values; it puts
 * everything under one client. ReadFormatTwo maps a header row onto FormatTwoRow by name and
 * places each row under its customer, site and location. Both build tests through HierarchyHelper,
 * convert retest frequencies to a unit id and a count, and stop with the line number at the first
 * failing record.
 */
using CsvHelper;
using CsvHelper.Configuration;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenlaLix.Connect.Core.Formats
{
    public class WavecomCsvFormat : IFileFormat
    {
        public string Fingerprint => nameof(WavecomCsvFormat);
        public string FileExtension => "csv";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// Peeking at the first line needs a seekable stream. An empty stream makes ReadLine return
        /// null, and the Contains call below then throws.
        /// </summary>
        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            using StreamReader fileStreamReader = new StreamReader(stream);
            string header = fileStreamReader.ReadLine();
            // Rewinding the stream is not enough on its own. DiscardBufferedData drops the text
            // the reader has already buffered, so the chosen parser re-reads the first line from
            // position 0.
            stream.Seek(0, SeekOrigin.Begin);
            fileStreamReader.DiscardBufferedData();

            if (header.Contains(":"))
                return ReadFormatOne(fileStreamReader);
            else
                return ReadFormatTwo(fileStreamReader);
        }

        /// <summary>
        /// Expects each line to contain, in order, any leading columns, "Site:", the site name,
        /// "Location:", the location name, and then a run of field names followed by the same
        /// number of values. Every resulting test goes under the single client created here.
        /// </summary>
        public PatDataset ReadFormatOne(StreamReader reader)
        {
            var clients = new List<Client>();
            var client = new Client();
            clients.Add(client);

            using CsvReader csvReader = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false });
            // Counts records from 1, so the error message gives the line of the failing record,
            // assuming one line per record.
            int i = 0;
            while (csvReader.Read())
            {
                i++;
                try
                {
                    int column = 0;
                    // get past header row
                    while (column < csvReader.Context.Record.Length && !csvReader.Context.Record[column].EndsWith(":")) column++;
                    // Reaching the end of the record means no column ends with ":", so the site
                    // and location markers cannot be present.
                    if (column == csvReader.Context.Record.Length)
                        throw new FriendlyException(@"Site/Location information not found. Expected ""Site:"" and ""Location:"" fields.", LogLevel.Warn);

                    // read site and location
                    if (csvReader.GetField(column) != "Site:")
                        throw new FriendlyException(@"Expected ""Site:"" field in column {0}.", column + 1, LogLevel.Warn);
                    // Steps past the "Site:" marker to the site name, and the post-increment on
                    // the next line leaves column on the "Location:" marker.
                    column++;
                    string siteName = csvReader.GetField(column++);
                    if (csvReader.GetField(column) != "Location:")
                        throw new FriendlyException(@"Expected ""Location:"" field in column {0}.", column + 1, LogLevel.Warn);
                    column++;
                    string locationName = csvReader.GetField(column++);

                    // read field definitions
                    int definitionColumns = 0;
                    while (column + definitionColumns < csvReader.Context.Record.Length && !csvReader.Context.Record[column + definitionColumns].EndsWith(":")) definitionColumns++;
                    // For "Site:,S1,Location:,L1,Barcode,Status,B1,P", definitionColumns is 4, so
                    // Barcode maps to column 6 and Status to column 7. With an odd count the last
                    // column is ignored, and a repeated field name makes Dictionary.Add throw.
                    Dictionary<string, int> fields = new Dictionary<string, int>();
                    for (int j = 0; j < definitionColumns / 2; j++) fields.Add(csvReader.GetField(column + j), column + j + definitionColumns / 2);

                    // read data
                    string assetId = ReadField(csvReader, fields, "Barcode");
                    // Barcode, Description, Status and Next Due are mandatory, and ReadField
                    // throws if any name is missing from the definitions.
                    string assetDescription = ReadField(csvReader, fields, "Description");
                    string status = ReadField(csvReader, fields, "Status");
                    string nextDueString = ReadField(csvReader, fields, "Next Due");
                    DateTime? lastTestDate = null;
                    DateTime? nextTestDate = null;
                    RetestPeriodUnitEnum? retestIntervalUnit = null;
                    int? retestInterval = null;

                    // When present, Last Test is converted by CsvHelper using the invariant
                    // culture and takes precedence as the test date.
                    if (fields.ContainsKey("Last Test"))
                        lastTestDate = csvReader.GetField<DateTime>(fields["Last Test"]);

                    if (fields.ContainsKey("Freq"))
                    {
                        // Only the first space-separated token of Next Due is parsed, so
                        // "15/6/2025 00:00" gives 15 June 2025. Freq must be a number, a space and
                        // a unit letter, such as "1 y".
                        DateTime nextTestDateTime = DateTime.ParseExact(nextDueString.Split(' ')[0], "d/M/yyyy", CultureInfo.InvariantCulture);
                        string retestIntervalString = ReadField(csvReader, fields, "Freq");
                        string[] retestIntervalParts = retestIntervalString.Split(' ');
                        int retestIntervalMultiple = int.Parse(retestIntervalParts[0]);
                        string retestIntervalUnitString = retestIntervalParts[1];

                        switch (retestIntervalUnitString.ToLowerInvariant())
                        {
                            // Each case subtracts one interval from the next-due date to get the
                            // date stored in nextTestDate. With the date above, "1 y" gives 15
                            // June 2024 and a retest of 12 months.
                            case "y":
                                nextTestDate = nextTestDateTime.AddYears(-retestIntervalMultiple);
                                retestIntervalUnit = RetestPeriodUnitEnum.Month;
                                retestInterval = retestIntervalMultiple * 12;
                                break;
                            case "m":
                                nextTestDate = nextTestDateTime.AddMonths(-retestIntervalMultiple);
                                retestIntervalUnit = RetestPeriodUnitEnum.Month;
                                retestInterval = retestIntervalMultiple;
                                break;
                            case "w":
                                nextTestDate = nextTestDateTime.AddDays(-7 * retestIntervalMultiple);
                                retestIntervalUnit = RetestPeriodUnitEnum.Week;
                                retestInterval = retestIntervalMultiple;
                                break;
                            // Day intervals back-date the test but leave the retest period and
                            // unit null.
                            case "d":
                                nextTestDate = nextTestDateTime.AddDays(-1 * retestIntervalMultiple);
                                break;
                            default:
                                throw new FriendlyException("Unhandled retest interval unit \"{0}\".", retestIntervalUnitString, LogLevel.Warn);
                        }
                    }
                    // This fails only when Freq is absent and Last Test is absent as well, since
                    // every Freq path either sets nextTestDate or throws.
                    if (nextTestDate == null && lastTestDate == null)
                        throw new FriendlyException(@"Must specify either ""Freq"" or ""Last Test"" field.", LogLevel.Warn);
                    // Make and Model are optional; when both are missing, the combined string
                    // trims down to "".
                    string make = ReadField(csvReader, fields, "Make", true);
                    string model = ReadField(csvReader, fields, "Model", true);

                    Test test = new Test()
                    {
                        Date = lastTestDate ?? nextTestDate.Value
                    };
                    // Uses the single-client overload, so all records in this layout share the
                    // client created at the top.
                    HierarchyHelper.AddTestToHierarchy(client, test, assetId, assetDescription, locationName, siteName);

                    var asset = test.Asset;
                    asset.Make = (make + " " + model).Trim();
                    asset.RetestPeriod = retestInterval;
                    asset.RetestPeriodUnitId = (int?)retestIntervalUnit;

                    // The Status text is used directly as the status id, without being mapped or
                    // validated.
                    test.TestResults.Add(new TestResult()
                    {
                        Description = "Manual",
                        StatusId = status
                    });
                }
                catch (Exception ex)
                {
                    // The first bad line stops the read, and the original exception is kept as the
                    // inner exception.
                    throw new FriendlyException("Error when reading line {0}.", i, ex, LogLevel.Error);
                }
            }
            return new PatDataset(clients);
        }


        /// <summary>
        /// Headers are matched to FormatTwoRow properties after all whitespace is removed from
        /// them, so "Last Test Date" binds to LastTestDate.
        /// </summary>
        public PatDataset ReadFormatTwo(StreamReader reader)
        {
            var clients = new List<Client>();

            using CsvReader csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = true, PrepareHeaderForMatch = (header, index) => Regex.Replace(header, @"\s", string.Empty) });
            var records = csv.GetRecords<FormatTwoRow>();
            int i = 0;
            // Date and time are joined by a space and parsed with a 12-hour clock, such as
            // "05/03/2024 02:30 PM".
            var dateHelper = new DateTimeParserHelper(new List<string>() { "dd/MM/yyyy hh:mm tt" }, DateTimeStyles.None);
            foreach (var row in records)
            {
                i++;
                try
                {
                    Test test = new Test()
                    {
                        Date = dateHelper.Parse(row.LastTestDate + " " + row.LastTestTime, true),
                        Person = row.User,
                        Notes = row.Comments,
                        ProcedureRef = row.TestSequence,
                    };

                    // A sub-location is appended after a slash, so "Store" and "Shelf 2" give
                    // "Store/Shelf 2"; a blank sub-location leaves just the location.
                    string locationName = row.Location + (string.IsNullOrWhiteSpace(row.SubLocation) ? "" : ("/" + row.SubLocation));

                    // Clients are grouped by the Customer column, so a file can yield several
                    // clients.
                    HierarchyHelper.AddTestToHierarchy(clients, test, row.Barcode, row.Description, locationName, row.Site, row.Customer);

                    var asset = test.Asset;
                    asset.Make = (row.Make + " " + row.Model).Trim();
                    // Each asset gets its own CustomerAssetType object carrying just the category
                    // name.
                    asset.CustomerAssetType = new CustomerAssetType()
                    {
                        Name = row.EquipmentCategory,
                    };
                    asset.SerialNumber = row.SerialNo;
                    asset.Notes = row.AssetNo;
                    // An unrecognised frequency throws here, which aborts the whole file with this
                    // line number.
                    ParseFrequency(row.Frequency, out int retestUnit, out int retestInterval);
                    asset.RetestPeriodUnitId = retestUnit;
                    asset.RetestPeriod = retestInterval;

                    // PASS or FAIL in any letter case becomes a P or F "Manual" result. Any other
                    // status is kept as the description of an info result.
                    if (new[] { "PASS", "FAIL" }.Contains(row.CurrentStatus.ToUpperInvariant()))
                        test.TestResults.Add(new TestResult()
                        {
                            Description = "Manual",
                            StatusId = (row.CurrentStatus.ToUpperInvariant() == "PASS") ? "P" : "F"
                        });
                    else
                        test.TestResults.Add(new TestResult()
                        {
                            Description = row.CurrentStatus,
                            StatusId = "I"
                        });
                }
                catch (Exception ex)
                {
                    throw new FriendlyException("Error when reading line {0}.", i, ex, LogLevel.Error);
                }
            }
            return new PatDataset(clients);
        }

        /// <summary>
        /// A missing optional field returns null. A missing mandatory field throws a warning-level
        /// FriendlyException naming the field.
        /// </summary>
        private static string ReadField(CsvReader csvReader, Dictionary<string, int> fields, string fieldName, bool isOptional = false)
        {
            bool hasField = fields.ContainsKey(fieldName);
            if (!hasField && !isOptional)
                throw new FriendlyException(@"Missing mandatory field ""{0}"".", fieldName, LogLevel.Warn);
            return hasField ? csvReader.GetField(fields[fieldName]) : null;
        }

        private static void ParseFrequency(string frequency, out int retestPeriodUnitId, out int retestPeriod)
        {
            // The first run of digits is the count, so "6M" gives 6. Text with no digits, such as
            // an empty frequency, fails in int.Parse.
            int intPart = int.Parse(Regex.Match(frequency, @"\d+").Value);
            // The unit is the first character left after all digits are removed, so "1Y" gives
            // "Y", giving 12 months. "12 Months" leaves a leading space and reaches the default
            // case.
            string unitPart = Regex.Replace(frequency, @"\d+", "").First().ToString();
            switch (unitPart.ToLowerInvariant())
            {
                case "y":
                    retestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
                    retestPeriod = intPart * 12;
                    break;
                case "m":
                    retestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
                    retestPeriod = intPart;
                    break;
                case "w":
                    retestPeriodUnitId = (int)RetestPeriodUnitEnum.Weeks;
                    retestPeriod = intPart;
                    break;
                default:
                    throw new FriendlyException(@"Unrecognised retest interval unit. Value was ""{0}"".", unitPart, LogLevel.Warn);
            }
        }
    }

    /// <summary>
    /// One header-mapped row of the second layout. Every value is kept as a string and converted in
    /// ReadFormatTwo.
    /// </summary>
    public class FormatTwoRow
    {
        public string Customer { get; set; }
        public string Site { get; set; }
        public string Location { get; set; }
        public string SubLocation { get; set; }
        public string EquipmentCategory { get; set; }
        public string Barcode { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string OldBarcode { get; set; }
        public string AssetNo { get; set; }
        public string SerialNo { get; set; }
        public string CurrentStatus { get; set; }
        public string LastTestDate { get; set; }
        public string LastTestTime { get; set; }
        public string Frequency { get; set; }
        public string TestDue { get; set; }
        public string TestSequence { get; set; }
        public string Comments { get; set; }
        public string User { get; set; }
    }
}
