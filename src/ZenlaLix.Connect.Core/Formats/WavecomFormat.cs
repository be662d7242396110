/*
 * Reads a tab-separated Wavecom instrument export into a PatDataset. ParseStream first buffers
 * every data row, then walks the rows in order and dispatches on the leading letters of the first
 * field. A serial-number row sets the instrument serial, site and user rows fill lookup tables
 * keyed by slot number, and asset rows go to AddAsset. AddAsset reads those tables, so site and
 * user rows must come before the asset rows that refer to them. Each test field is split into a
 * header and '#'-separated readings, which AddTests turns into TestResult entries through
 * FormatResult, PassFail and the AddTestDetail helpers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ZenlaLix.Dal;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;
using ZenlaLix.Connect.Core.Interfaces;
using System.Text.RegularExpressions;

namespace ZenlaLix.Connect.Core.Formats
{
    public class WavecomFormat : IFormat
    {
        public string InstrumentType { get; private set; }

        public string Fingerprint => "WavecomFormat:" + InstrumentType;

        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public WavecomFormat()
        {
        }

        public WavecomFormat(string instrumentType)
        {
            InstrumentType = instrumentType;
        }

        /// <summary>
        /// Rebuilds the format from a Fingerprint string, so "WavecomFormat:ABC" sets
        /// InstrumentType to "ABC". The regex is not anchored, so a string with text before the
        /// prefix still matches, and the final comparison then rejects it.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            var m = Regex.Match(fingerprint, @"WavecomFormat:(?<InstrumentType>.*)");
            if (!m.Success) { throw new ArgumentOutOfRangeException(nameof(fingerprint)); }

            InstrumentType = m.Groups["InstrumentType"].Value;

            if (fingerprint != Fingerprint) { throw new ArgumentOutOfRangeException(nameof(fingerprint)); }
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent=null)
        {
            var rows = new List<string[]>();

            using (var textReader = new StreamReader(stream))
            {
                var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false, Delimiter = "\t" };

                using (var csv = new CsvReader(textReader, config))
                {
                    while (csv.Read())
                    {
                        var record = csv.Context.Record.ToArray();

                        if (record == null) { break; }

                        // Rows whose first field is "$", "end" or empty are dropped here and never
                        // reach the row-type switch.
                        if (record[0] != "$" && record[0] != "end" && record[0] != "")
                        {
                            rows.Add(record);
                        }
                    }
                }
            }

            var clients = new Dictionary<string, Client>();
            var sites = new Dictionary<string, Site>();
            var locations = new Dictionary<string, Location>();
            var usersRaw = new Dictionary<string, string>();

            // root client will secretly contain all sites
            var rootClient = new Client();
            // Keyed by the empty string; it is the only client ever added, so the returned dataset
            // holds one client that carries every site.
            clients.Add("", rootClient);

            // Stays null until a GSN row is read, so tests on asset rows that come earlier get a
            // null instrument serial.
            string serialNumber = null;

            // iterate over rows
            for (int i = 0; i < rows.Count; ++i)
            {
                var row = rows[i];
                // Keeps only the leading letters, uppercased, so a first field like "DLS 3" gives
                // "DLS". A field that starts with a digit gives an empty type and throws in the
                // default branch.
                string rowType = Regex.Match(row[0], @"^([A-Za-z]+)").Value.ToUpperInvariant();

                switch (rowType)
                {
                    case "GSN":
                        serialNumber = row[1];
                        break;

                    // client name
                    case "O":
                        break;

                    // initial sites
                    case "ESL":
                        break;

                    // additional sites
                    case "GSL":

                        if (row.Length == 2 && row[1] == "?")
                        {
                            throw new Exception("The device returned an empty data set, possibly because it was not initialised with the correct O code.");
                        }

                        // Reads 16 slots from fields 1 to 16, so the row needs at least 17 fields.
                        // Each named slot is stored under its zero-based index, so the name in
                        // field 4 becomes site "3". Blank or "$" slots are skipped, and a second
                        // GSL row that reuses a filled slot throws on the duplicate key.
                        for (int s = 0; s <= 15; ++s)
                        {
                            var name = row[s + 1];
                            if (name == "" || name == "$")
                            { 
                                continue; 
                            }

                            var site = new Site() { Name = name };

                            sites.Add(s.ToString(), site);

                            rootClient.Sites.Add(site);
                        }
                        break;

                    case "GFV":
                        break;

                    case "GUL":
                        // Six user slots in fields 1 to 6, each stored under its zero-based index
                        // as a string; AddAsset later resolves a test's operator value against
                        // these keys.
                        for (int u = 0; u <= 5; ++u)
                        {
                            if (row[u + 1] != "" && row[u + 1] != "$")
                            {
                                usersRaw.Add(u.ToString(), row[u + 1]);
                            }
                        }
                        break;

                    case "DLS":

                        // A "$" in the asset ID field marks an empty asset slot, which is skipped.
                        if (row[2] != "$")
                        {
                            AddAsset(sites, locations, usersRaw, serialNumber, row);
                        }

                        break;

                    default:
                        throw new Exception($"Unknown row type: \"{row[0]}\".");
                }

                // Reported after each row with a zero-based index, so the last report is Count - 1
                // of Count.
                streamParseProgressEvent?.Invoke(this, new StreamParseProgressEventArgs
                {
                    currentRecord = i,
                    totalRecords = rows.Count
                });
            }

            var clientList = clients.Values.ToList();

            return new PatDataset(clientList);
        }

        private void AddAsset(Dictionary<string, Site> sites, Dictionary<string, Location> locations, Dictionary<string, string> usersRaw, string serialNumber, string[] row)
        {
            // The text after the first four characters of the row-type field is the site slot, so
            // "DLS 3" gives "3". It must match a key added by a GSL row, or the sites lookup
            // throws.
            var locKey = row[0].Substring(4, row[0].Length - 4).Trim();

            // Locations are keyed by site slot plus location name. The same name under two sites
            // makes two locations, while repeated names within one site share a single location.
            var locAssetKey = locKey + "_" + row[3];
            if (!locations.ContainsKey(locAssetKey))
            {
                var location = new Location { Name = row[3] };

                // add location to dictionary
                locations.Add(locAssetKey, location);

                // add location to site
                sites[locKey].Locations.Add(location);
            }

            // create asset
            var asset = new Asset
            {
                AssetId = row[2],
                Description = row[4],
                Make = row[5] + (row[5] != "" && row[6] != "" ? " " : "") + row[6],
                SerialNumber = row[7],
                Notes = row[9],
                RetestPeriod = Int32.Parse(row[10]),
                RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months
            };

            // add asset to location
            locations[locAssetKey].Assets.Add(asset);

            // Test fields start at column 13, and fields of 20 characters or fewer are ignored.
            // The first 19 characters are the timestamp in dd/MM/yyyy HH:mm:ss form, and the
            // character at index 19 is skipped. The rest holds space-separated header values,
            // optionally followed by '#' and the readings.
            for (int i = 13; i < row.Length; ++i)
            {
                if (row[i].Length > 20)
                {
                    var testId = row[i].Substring(0, 19);
                    var tempResults = row[i].Substring(20);

                    string[] results;

                    int index = tempResults.IndexOf('#');

                    // A '#' at position 0 counts as absent, so the whole text is split as header
                    // and no readings are added.
                    if (index > 0)
                    {
                        results = tempResults.Substring(0, index).Split(new char[] { ' ' });
                    }
                    else
                    {
                        results = tempResults.Split(new char[] { ' ' });
                    }

                    // Header value 3 is the user slot, and an unknown slot gives an empty tester
                    // name rather than an error. The header needs at least four values, or this
                    // indexing throws.
                    string tester = usersRaw.ContainsKey(results[3]) ? usersRaw[results[3]] : "";

                    var test = new Test()
                    {
                        InstrumentType = this.InstrumentType,
                        InstrumentSerial = serialNumber,
                        Date = DateTime.ParseExact(testId, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                        Person = tester
                    };

                    // The test is attached before its results are added. The visual result comes
                    // from header value 1, where "1" is a pass and any other value is a fail.
                    asset.Tests.Add(test);

                    // visual pass/fail
                    AddTestDetailSimple(test, "Visual", results[1] == "1");

                    if (index > 0)
                    {
                        // get the tests
                        AddTests(tempResults, index, test);
                    }
                }
            }
        }

        /// <summary>
        /// Readings arrive as scaled integers, so this divides by 10 to the power of decplaces and
        /// prints at most that many decimals, without trailing zeros. For example, "1234" with 2
        /// gives "12.34", "12" with 2 gives ".12" with no leading zero, and 0 places rounds to a
        /// whole number. Zero prints "0", and text that does not parse comes back unchanged.
        /// </summary>
        private static string FormatResult(string result, int decplaces)
        {
            string formatted = "";

            if (Single.TryParse(result, out float value))
            {
                if (value == 0)
                    formatted = "0";
                else if (decplaces == 0)
                    formatted = Single.Parse(result).ToString("#");
                else
                    formatted = (Single.Parse(result) / Math.Pow(10, decplaces)).ToString("#." + new string('#', decplaces));
            }
            else
            {
                formatted = result;
            }

            return formatted;
        }

        /// <summary>
        /// Each '#'-separated segment after index starts with a test code, followed by
        /// space-separated values. Earth and leakage readings and limits share the same hundredths
        /// scale, so their raw strings are compared directly.
        /// </summary>
        static void AddTests(string tempResults, int index, Test test)
        {
            // parse the results
            string[] individual = tempResults.Substring(index + 1).Split(new char[] { '#' });

            foreach (string testText in individual)
            {
                string[] parts = testText.Split(new char[] { ' ' });

                string testCode = parts[0];

                bool pass = true;

                string result = "";
                string unit = "";
                string limit = "";

                switch (testCode)
                {
                    case "TNT_EARTH":

                        unit = "Ohm";
                        result = FormatResult(parts[1], 2);
                        limit = FormatResult(parts[2], 2);
                        pass = PassFail(parts[1], parts[2], "upper");

                        AddTestDetail(test, "Earth", pass, result, unit, limit);

                        break;

                    // Insulation passes when the reading is at or above the limit; the fourth
                    // value names the insulation test and is appended to the description.
                    case "TNT_INSULATION":

                        unit = "KOhm";
                        result = FormatResult(parts[1], 0);
                        limit = FormatResult(parts[2], 0);
                        pass = PassFail(parts[1], parts[2], "lower");

                        AddTestDetail(test, "Insulation " + parts[3], pass, result, unit, limit);

                        break;

                    // Polarity is recorded only as a pass or fail, and a first value of "2" is a
                    // pass.
                    case "TNT_POLARITY":

                        if (parts[2] != "1") // the second part seems to be an ignore flag
                            AddTestDetailSimple(test, "Polarity", parts[1] == "2");

                        break;

                    case "TNT_LEAKAGE":

                        unit = "mA";
                        result = FormatResult(parts[1], 2);
                        limit = FormatResult(parts[2], 2);
                        pass = PassFail(parts[1], parts[2], "upper");

                        AddTestDetail(test, "Leakage", pass, result, unit, limit);

                        break;

                    // Three results with no limit or verdict: voltage in tenths, and current and
                    // power factor in thousandths.
                    case "TNT_POWER_TEST":

                        unit = "V";
                        result = FormatResult(parts[1], 1);
                        AddTestDetailInfo(test, "Power Measurement Voltage", result, unit);

                        unit = "A";
                        result = FormatResult(parts[2], 3);
                        AddTestDetailInfo(test, "Power Measurement Current", result, unit);

                        unit = "PF";
                        result = FormatResult(parts[3], 3);
                        AddTestDetailInfo(test, "Power Measurement Factor", result, unit);

                        break;

                    case "TNT_RCD_TRIP_TM_10":
                    case "TNT_RCD_TRIP_TM_30":
                    // The trip time is scaled to tenths first, and the formatted text is then
                    // compared with the fixed 300 limit. For example, "1234" becomes "123.4" and
                    // passes. The trip current follows as a reading with no verdict.
                    case "TNT_RCD_TRIP_TM":

                        unit = "mS";
                        result = FormatResult(parts[1], 1);
                        limit = "300";
                        pass = PassFail(result, limit, "upper");

                        AddTestDetail(test, "RCD Trip Time", pass, result, unit, limit);

                        result = FormatResult(parts[2], 0);
                        unit = "mA";

                        AddTestDetailInfo(test, "RCD Trip Current", result, unit);

                        break;

                    // The ramp reading is compared raw against the fixed 499 limit.
                    case "TNT_RCD_CUR_RMP":

                        unit = "mA";
                        result = FormatResult(parts[1], 0);
                        limit = "499";
                        pass = PassFail(parts[1], limit, "upper");

                        AddTestDetail(test, "RCD Ramp Test", pass, result, unit, limit);

                        break;

                    default:
                        // An unknown code aborts the whole parse; an empty segment, such as one
                        // after a trailing '#', also lands here.
                        throw new Exception( $"Unknown test type." ); 
                }
            }
        }

        /// <summary>
        /// Adds a result with only a "P" or "F" status, and no reading, unit or limit.
        /// </summary>
        private static void AddTestDetailSimple(Test test, string testType, bool passed)
        {
            test.TestResults.Add(new TestResult
            {
                Description = testType,
                StatusId = passed ? "P" : "F"
            });

        }

        /// <summary>
        /// Adds a reading with its unit and status "I", for values that carry no limit or verdict.
        /// </summary>
        private static void AddTestDetailInfo(Test test, string testType, string result, string unit)
        {
            test.TestResults.Add(new TestResult
            {
                Description = testType,
                Result = result,
                Unit = unit,
                StatusId = "I"
            });
        }

        private static void AddTestDetail(Test test, string testType, bool passed, string result, string unit, string limit)
        {
            var td = new TestResult
            {
                Description = testType,
                Result = result,
                Unit = unit,
                StatusId = passed ? "P" : "F",
                Limit = limit
            };

            test.TestResults.Add(td);
        }
        
        /// <summary>
        /// Returns true when the reading is within the limit, with equality counting as a pass: at
        /// or below for "upper", at or above for "lower". If either value fails to parse, or the
        /// limit type is anything else, the result is a fail.
        /// </summary>
        private static bool PassFail(string result, string limit, string limitType)
        {
            bool pass = false;

            if (Single.TryParse(result, out float res) && Single.TryParse(limit, out float lim))
            {
                if (limitType == "upper" && (res <= lim))
                    pass = true;
                if (limitType == "lower" && (res >= lim))
                    pass = true;
            }

            return pass;
        }
    }
}
