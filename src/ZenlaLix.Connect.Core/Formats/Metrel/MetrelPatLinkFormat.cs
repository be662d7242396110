using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenlaLix.Connect.Core.Formats.Metrel
{
    /// <summary>
    /// The lookup dictionaries are instance state reset by Init, so one instance must only run one
    /// ParseStream at a time.
    /// </summary>
    public class MetrelPatLinkFormat : IFileFormat
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each lookup key is built from its parent's key, so the same name under different parents
        /// stays separate.
        /// </summary>
        protected const string KeyDelimiter = "$$";
        protected Dictionary<string, Client> clients;
        protected Dictionary<string, Site> sites;
        protected Dictionary<string, Location> locations;
        protected Dictionary<string, Asset> assets;

        // ** FILE FORMAT SPECIFIC FIELDS **
        public string Fingerprint { get { return "MetrelPatLinkFormat"; } }
        public string FileExtension { get { return "csv"; } }
        public void ConfigureFromFingerprint(string fingerprint) { if (fingerprint != Fingerprint) { throw new ArgumentOutOfRangeException("fingerprint"); } }

        protected void Init()
        {
            clients = new Dictionary<string, Client>();
            sites = new Dictionary<string, Site>();
            locations = new Dictionary<string, Location>();
            assets = new Dictionary<string, Asset>();
        }

        public PatDataset ParseStream(System.IO.Stream stream, System.EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            try
            {
                // Resetting here keeps a second parse from merging into the previous dataset.
                Init();

                var patLinkRecords = new List<MetrelPatLinkRecord>();
                using (var streamReader = new System.IO.StreamReader(stream))
                {
                    var firstRead = streamReader.ReadToEnd();

                    // Remove null bytes in e.g. degree symbols from a Latin-1 file format exported on Dutch Windows
                    var csvText = firstRead.Replace("\0", string.Empty);

                    // Read the CSV file into MetrelPatLinkRecord objects
                    using (var csvStringReader = new System.IO.StringReader(csvText))
                    using (var csv = new CsvReader(csvStringReader, CultureInfo.InvariantCulture))
                    {
                        csv.Configuration.RegisterClassMap<MetrelPatLinkRecordClassMap>();

                        var exclusions = new[] { "Make", "Serial #", "Serial" };

                        while (csv.Read())
                        {
                            var current = csv.GetRecord<MetrelPatLinkRecord>();
                            // Columns 0–12 are mapped by position. Every later column becomes a
                            // custom test except Make and Serial, which the class map reads by
                            // header name.
                            for (int i = 13; i < csv.Context.HeaderRecord.Length; i++)
                            {
                                var header = csv.Context.HeaderRecord[i];
                                if (exclusions.Contains(header)) { continue; }
                                var value = csv[i];
                                // A repeated header name makes Add throw, which fails the whole
                                // parse.
                                current.CustomTests.Add(header, value);
                            }
                            patLinkRecords.Add(current);
                        }
                    }

                    // Parse each record in the file
                    for (int i = 0; i < patLinkRecords.Count; i++)
                    {
                        try
                        {
                            ParseRecord(patLinkRecords[i]);
                        }
                        catch (Exception ex)
                        {
                            // The number is 1-based and counts data records only, not the header.
                            // This exception is wrapped again by the outer catch.
                            throw new FriendlyException("Could not parse record number {0}.", i + 1, ex);
                        }
                    }
                    return new PatDataset(clients.Values.ToList());
                }
            }
            catch (Exception ex)
            {
                throw new FriendlyException("Could not read as Metrel PatLink format.", ex);
            }
        }

        private void ParseRecord(MetrelPatLinkRecord record)
        {
            // Connect a Client (report), Site (bldg), Location (room) and Asset (appliance) to the given test
            // Add a new Client & Site if needed, otherwise inherit it from the previous test/record.
            var recClient = new Client { Name = string.IsNullOrEmpty(record.Project) ? null : record.Project };
            // Nulls can't be used as keys, so (ugly hack) fix the issue by using a temporary blank string instead.
            string clientKey = recClient.Name ?? "";
            // A missing Project and an empty one both map to key "", so they share one client.
            if (!clients.ContainsKey(clientKey)) { clients.Add(clientKey, recClient); }
            else { recClient = clients[clientKey]; }

            var recSite = new Site { Name = string.IsNullOrEmpty(record.Building) ? null : record.Building };
            // A null name adds nothing after the delimiter, e.g. the key "Acme$$" for an unnamed
            // site under Acme.
            string siteKey = clientKey + KeyDelimiter + recSite.Name;
            if (!sites.ContainsKey(siteKey)) { sites.Add(siteKey, recSite); recClient.Sites.Add(recSite); }
            else { recSite = sites[siteKey]; }

            var recLocation = new Location { Name = string.IsNullOrEmpty(record.Location) ? null : record.Location };
            string locationKey = siteKey + KeyDelimiter + recLocation.Name;
            if (!locations.ContainsKey(locationKey)) { locations.Add(locationKey, recLocation); recSite.Locations.Add(recLocation); }
            else { recLocation = locations[locationKey]; }

            var recAsset = ReadAsset(record);
            // An asset is identified by tag plus description within its location. For a repeated
            // asset, the one built from the first record is kept, and later retest intervals, make
            // and serial are ignored.
            string assetKey = locationKey + KeyDelimiter + record.ApplianceTag + KeyDelimiter + record.ApplianceNameOrDevice;
            if (!assets.ContainsKey(assetKey)) { assets.Add(assetKey, recAsset); recLocation.Assets.Add(recAsset); }
            else { recAsset = assets[assetKey]; }

            // We need the asset per-test for the recall feature.
            var newTest = ReadTest(record);
            // Every record adds a new test, even when the asset already exists.
            recAsset.Tests.Add(newTest);

            // This is a collection of results from the test
            AddTestDetails(newTest, record);
        }

        /// <summary>
        /// Only these two exact layouts parse; any "+" offset is cut off first by ReadLocalTime.
        /// </summary>
        private readonly DateTimeParserHelper _dateTimeParser = new DateTimeParserHelper(new List<string> { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff" }, DateTimeStyles.None);

        private Asset ReadAsset(MetrelPatLinkRecord record)
        {
            // The retest interval has to be deduced since it's not a field in the data
            var retestInterval = record.RetestDate.Trim().Length > 0 ?
                        RetestInterval.Calculate(ReadLocalTime(record.TestDate).Date,
                        ReadLocalTime(record.RetestDate))
                        : null;

            var newAsset = new Asset
            {
                AssetId = record.ApplianceTag,
                Description = record.ApplianceNameOrDevice,
                RetestPeriod = retestInterval?.RetestPeriodNumber,
                RetestPeriodUnitId = (int?)retestInterval?.RetestPeriodUnit,
                RetestPeriodVisual = retestInterval?.RetestPeriodNumber,
                RetestPeriodVisualUnitId = (int?)retestInterval?.RetestPeriodUnit,
                SerialNumber = record.SerialNumber,
                Make = record.Make
            };

            return newAsset;
        }

        private class RetestInterval
        {
            public int RetestPeriodNumber;
            public RetestPeriodUnitEnum RetestPeriodUnit;

            /// <summary>
            /// Finds the smallest month count n where test date + n months reaches the day before
            /// the retest date. Only the test date is truncated; the retest date keeps its time of
            /// day. For example, test 2020-01-15 and retest 2021-01-15 give 12, because 11 months
            /// reaches only 2020-12-15. A retest within a day of the test gives 0.
            /// </summary>
            public static RetestInterval Calculate(DateTime testDate, DateTime retestDate)
            {
                var testDateNoTime = testDate.Date;
                var retestDateNoTime = retestDate.AddDays(-1);
                var newInterval = 0;
                while (testDateNoTime.AddMonths(newInterval) < retestDateNoTime) { newInterval += 1; }
                return new RetestInterval { RetestPeriodUnit = RetestPeriodUnitEnum.Months, RetestPeriodNumber = newInterval };
            }
        }

        private Test ReadTest(MetrelPatLinkRecord record)
        {
            var newTest = new Test
            {
                Date = ReadLocalTime(record.TestDate),
                Person = record.User,
                Notes = record.Comment,
                Name = record.Activity
            };
            return newTest;
        }

        // The CSV file doesn't specify the timezone
        private DateTime ReadLocalTime(string dateTimeString)
        {
            // Everything from the first "+" is dropped, so the time is taken as written and no
            // offset is applied.
            return _dateTimeParser.Parse(dateTimeString.Contains("+") ? dateTimeString.Substring(0, dateTimeString.IndexOf("+")) : dateTimeString, true);
        }

        private sealed class MetrelPatLinkRecord
        {
            public MetrelPatLinkRecord()
            {
                CustomTests = new Dictionary<string, string>();
            }

            public string Project { get; set; }

            public string Building { get; set; }

            public string ApplianceTag { get; set; }

            public string ApplianceNameOrDevice { get; set; }

            public string Status { get; set; }

            public string User { get; set; }

            public string TestDate { get; set; }

            public string RetestDate { get; set; }

            public string Location { get; set; }

            public string Activity { get; set; }

            public string Comment { get; set; }

            public string RepairCode { get; set; }

            public string VisualTest { get; set; }

            public Dictionary<string, string> CustomTests { get; set; }

            public string Make { get; set; }

            public string SerialNumber { get; set; }
        }

        /// <summary>
        /// The first 13 columns are bound by position whatever their headers say. Make and Serial
        /// are found by name and may be absent.
        /// </summary>
        private class MetrelPatLinkRecordClassMap : ClassMap<MetrelPatLinkRecord>
        {
            public MetrelPatLinkRecordClassMap()
            {
                Map(m => m.Project).Index(0);
                Map(m => m.Building).Index(1);
                Map(m => m.ApplianceTag).Index(2);
                Map(m => m.ApplianceNameOrDevice).Index(3);
                Map(m => m.Status).Index(4);
                Map(m => m.User).Index(5);
                Map(m => m.TestDate).Index(6);
                Map(m => m.RetestDate).Index(7);
                Map(m => m.Location).Index(8);
                Map(m => m.Activity).Index(9);
                Map(m => m.Comment).Index(10);
                Map(m => m.RepairCode).Index(11);
                Map(m => m.VisualTest).Index(12);

                Map(m => m.Make).Name(new[] { "Make" }).Optional();
                Map(m => m.SerialNumber).Name(new[] { "Serial", "Serial #" }).Optional();
            }
        }

        private class Measurement
        {
            public string Number;
            public string Unit;

            public Measurement()
            {
            }
        }

        // These .Add methods expect a result in the format NNN <unit> NNN <codename (Pass, Fail, N/A etc.), or failing that
        // just a description of what the test is that can be used to set the result code to N/A if it's left blank.
        private static void AddTestDetails(Test test, MetrelPatLinkRecord record)
        {
            // Visual is added first, so it always precedes the custom tests in TestResults.
            AddTestDetail(test, "Visual", record.VisualTest);
            foreach (var customTest in record.CustomTests) { AddTestDetail(test, customTest.Key, customTest.Value); }
        }
        private static void AddTestDetail(Test test, string resultName, string resultValue)
        {
            if (string.IsNullOrWhiteSpace(resultValue)) { return; } // An important extra condition, that means we don't add a million null results
            try
            {
                // If it has spaces of a certain width, it's probably a measurement of some sort.
                var split = resultValue.Split(new[] { "   " }, StringSplitOptions.RemoveEmptyEntries);

                // Check for potential errors.
                if (split.Length > 2) { throw new ArgumentException("Unrecognised test result description - more than two elements."); }

                string code;
                Measurement measurement;

                if (split.Length == 1)
                {
                    // Only these four words count as a bare code. Any other single token, such as
                    // "Afgekeurd", goes to ParseMeasurement, finds no digits and ends up as
                    // "Skip".
                    if (split[0].ToLower() == "pass" || split[0].ToLower() == "fail" || split[0].ToLower() == "not tested" || split[0].ToLower() == "skip")
                    {
                        measurement = null;
                        code = split[0];
                    }
                    else
                    {
                        measurement = ParseMeasurement(split[0]);
                        // A number with a unit counts as Pass. A bare number such as "0" keeps its
                        // value but is marked Skip.
                        if (measurement?.Unit == null) { code = "Skip"; } else { code = "Pass"; } // If the unit is not recognised, I can't really tell whether the test was passed, or just skipped.
                    }
                }
                else
                {
                    // For "LN cross" the reading is discarded, so only the status is stored.
                    if (split[0] == "LN cross")
                    {
                        // A LN cross measurement doesn't have an associated unit, so just the number is used.
                        measurement = null;
                    }
                    else
                    {
                        // Handle custom tests with numeric results.
                        measurement = ParseMeasurement(split[0]);
                    }
                    code = split[1];
                }

                // Try to pin down the nature of the result, in so far as Pass/Fail/Not Tested etc.
                var statusId = ParseStatusId(code);

                // Finally, add the result to the test.
                if (measurement == null)
                {
                    test.TestResults.Add(new TestResult
                    {
                        Description = resultName,
                        StatusId = statusId
                    });
                }
                else
                {
                    test.TestResults.Add(new TestResult
                    {
                        Description = resultName,
                        Result = measurement.Number,
                        Unit = measurement.Unit,
                        StatusId = statusId
                    });
                }
            }
            catch (Exception ex)
            {
                throw new FriendlyException("Could not interpret \"{0}\" as a result of type \"{1}\".", resultValue, resultName, ex);
            }
        }

        // For instance "0.0000 mohm", but also just "0" by itself.
        private static Measurement ParseMeasurement(string measurementDescription)
        {
            // Number is a run of digits and dots, and Unit is the non-digit run after it,
            // including any leading space. "0.0000 mohm" gives "0.0000" and " mohm", while "0"
            // alone has no match and becomes a number with a null unit.
            var regex = new Regex("(?<Number>[\\d\\.]+)(?<Unit>[^\\d\\.]+)");
            var matches = regex.Matches(measurementDescription);
            if (matches.Count == 0)
            {
                return new Measurement
                {
                    Number = measurementDescription,
                    Unit = null
                };
            }
            else
            {
                // Two number-and-unit pairs, such as "1 a 2 b", are rejected.
                if (matches.Count > 1) throw new FriendlyException("Unrecognised measurement description \"{0}\".", measurementDescription, ZenlaLix.Dal.Exceptions.LogLevel.Warn); // Should only happen if the description isn't per spec
                return new Measurement
                {
                    Number = matches[0].Groups["Number"].Value,
                    Unit = matches[0].Groups["Unit"].Value
                };
            }
        }

        protected static string ParseStatusId(string code)
        {
            // The match ignores case and surrounding whitespace. Dutch, English and dash
            // placeholder codes all collapse to P, F or S, and any other code throws.
            switch (code.Trim().ToUpper())
            {
                case "PASS":
                case "GOEDGEKEURD":
                    return "P";
                case "FAIL":
                case "AFGEKEURD":
                    return "F";
                case "": // Usually, if the return code is skip and the measurement is unrecognised, you won't get a status text at all, in the .csv
                case "NOT TESTED":
                case "---MOHM":
                case "#NAME?":
                case "---OHM":
                case "---MA":
                case "SKIP":
                    return "S";
                default:
                    throw new FriendlyException("Unrecognised status code \"{0}\".", code, ZenlaLix.Dal.Exceptions.LogLevel.Warn);
            }
        }
    }
}
