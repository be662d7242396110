/*
 * Reads a headerless CSV export into memory, stopping at the first record whose first field is
 * "~", then builds a client → site → location → asset → test tree from it in a single pass. The
 * first field of each record selects its kind. Kinds refer to earlier records by id through the
 * dictionaries below, so a site's client, an asset's site and group, and a test's asset and "U"
 * record must all come before it, or the lookup throws KeyNotFoundException. Test records are
 * expanded into TestResult entries by the static helpers at the end of the class. Only the clients
 * are returned; every other object is reached through them.
 */
using CsvHelper.Configuration.Attributes;
using ZenlaLix.Connect.Core.Models.Megger;
using System.IO;
using System.Linq;
using System;
using ZenlaLix.Dal;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Tools;
using System.Collections.Generic;
using System.Globalization;
using ZenlaLix.Connect.Core.Attributes;
using ZenlaLix.Connect.Core.Extensions;
using NLog;

namespace ZenlaLix.Connect.Core.Formats
{
    public class MeggerPat4DVFormat : IFormat
    {
        public string Fingerprint => "MeggerPat4DVFormat";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            // Only this class's own fingerprint is accepted; there is nothing else to configure.
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException("fingerprint");
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // The whole file is buffered first so that the progress event can report a known
            // total.
            var data = new List<string[]>();
            using (var sr = new StreamReader(stream))
            using (var parser = new CsvHelper.CsvReader(sr, new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture) { HasHeaderRecord = false }))
                while (parser.Read())
                {
                    var record = parser.Context.Record.ToArray();
                    // The checksum section and anything after it are never parsed.
                    if (record == null || record[0] == "~")
                    {
                        break; //final section is a checksum
                    }
                    data.Add(record);
                }

            // These maps let later records find what earlier records created. Dictionary.Add
            // throws on a repeated id, so duplicate ids in the file abort the parse.
            var clients = new Dictionary<string, Client>(); //keyed on $"{id}"
            var sites = new Dictionary<string, Site>(); //keyed on $"{id}"
            // Locations are not records of their own. They are created on first use from "D"
            // records and deduplicated per site by name, so "12&&Kitchen" and "13&&Kitchen" are
            // two separate locations.
            var locations = new Dictionary<string, Location>(); //keyed on $"{site_id}&&{name}"
            var items = new Dictionary<string, Asset>(); //keyed on $"{id}"
            var itemRemarks = new Dictionary<string, string[]>(); //keyed on $"{id}"
            var groupDefaults = new Dictionary<string, GroupInfo>(); //keyed on GroupInfo: $"{name}"
            var itemRows = new Dictionary<string, string[]>(); //keyed on $"{id}"
            var currentRecord = 0;
            foreach (var row in data)
            {
                currentRecord++;
                switch (row[0])
                {
                    case "C":
                        clients.Add(row[1], new Client() { Name = row[2], Address = row[3] + "\r\n" + row[4] + "\r\n" + row[5] });
                        break;
                    case "S":
                        var site = new Site() { Name = row[4], Address = row[5] + "\r\n" + row[6] + "\r\n" + row[7] };
                        sites.Add(row[1], site);
                        // Throws if the referenced client has not appeared yet.
                        clients[row[2]].Sites.Add(site);
                        break;
                    case "G":
                        var group = new GroupInfo(row);
                        // Groups hold the per-group limits and class that the "D" and "A" records
                        // look up by name.
                        groupDefaults.Add(group.Name, group);
                        break;
                    case "U":
                        // The whole row is kept. "A" records later read column 2 of it as the
                        // tester's name.
                        itemRemarks.Add(row[1], row);
                        break;
                    case "P": //Prefixes
                        break;
                    case "D":
                        var locName = row[7];
                        var siteId = row[2];
                        var locKey = $"{siteId}&&{locName}";
                        // An empty name still gets its own key ("siteId&&"), but the Location is
                        // stored with a null Name.
                        if (!locations.ContainsKey(locKey))
                        {
                            var loc = new Location()
                            {
                                Name = string.IsNullOrEmpty(locName) ? null : locName
                            };
                            locations.Add(locKey, loc);
                            sites[siteId].Locations.Add(loc);
                        }

                        var assetGroup = groupDefaults[row[4]];
                        // The top three bits of column 12 carry the fuse code. For example, 160 &
                        // 224 = 160, and 160 >> 5 = 5, which FuseFromCode maps to 13.
                        var fuseCode = (byte)((byte.Parse(row[12]) & Convert.ToByte("11100000", 2)) >> 5);
                        var asset = new Asset()
                        {
                            AssetId = row[3],
                            SerialNumber = row[5],
                            Description = row[6],
                            RetestPeriod = int.Parse(row[10]),
                            RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months,
                            Fuse = FuseFromCode(fuseCode),
                            ClassId = assetGroup.ClassId
                        };
                        items.Add(row[1], asset);
                        // The raw row is kept so that test records can find the asset's group name
                        // in column 4.
                        itemRows.Add(row[1], row);
                        locations[locKey].Assets.Add(asset);
                        break;
                    case "A":
                        var itemRow = itemRows[row[1]];
                        var itemGroup = groupDefaults[itemRow[4]];
                        var test = new Test()
                        {
                            Date = DateTime.ParseExact(row[2] + "," + row[3], "ddMMyy,HHmm", System.Globalization.CultureInfo.InvariantCulture),
                            TestCode1 = itemGroup.Name,
                            Person = itemRemarks[row[4]][2]
                        };

                        var maskedResults = byte.Parse(row[5]);

                        var polarity = row[14];
                        AddTestDetailPolarity(test, polarity);

                        var cResult = LastNonSkipped(new[] { row[7], row[8], row[9] });
                        // Groups that test earth bond are judged against the earth bond limit
                        // instead of the continuity limit.
                        var cTestLimitCorrected = itemGroup.HasTestEarthBond ? itemGroup.EarthBondLimitMaxOhm : itemGroup.ContinuityLimitMaxOhm;
                        // A "-" result passes here but is then dropped by AddTestDetail. ">"
                        // always fails. Otherwise the reading passes at or below the limit: "0.12"
                        // against 0.5 passes, "0.62" fails.
                        AddTestDetail(test, TestType.Continuity, (cResult == "-") || ((cResult != ">") && (float.Parse(cResult, CultureInfo.InvariantCulture) <= cTestLimitCorrected)), cResult, "Ohm", cTestLimitCorrected, TestForMaxOrMin.TestForMaximum);

                        // Unlike continuity, the pass flags for these three tests come from bits 3
                        // to 5 of column 5 rather than from comparing readings with limits.
                        AddTestDetail(test, TestType.Insulation, maskedResults.Bit(3), row[10], "MOhm", itemGroup.InsulationLimitMinMOhm, TestForMaxOrMin.TestForMinimum);
                        AddTestDetail(test, TestType.Load, maskedResults.Bit(4), row[11], "KVA", itemGroup.OperationLimitMaxVA, TestForMaxOrMin.TestForMaximum);
                        AddTestDetail(test, TestType.Leakage, maskedResults.Bit(5), row[12], "mA", itemGroup.EarthLeakLimitMaxmA, TestForMaxOrMin.TestForMaximum);

                        // "-" means no visual inspection was recorded, so no visual results are
                        // added at all.
                        if (row[6] != "-")
                        {
                            var visual = byte.Parse(row[6]);
                            AddTestDetailVisual(test, TestType.VisualEnvironment, visual.Bit(0));
                            AddTestDetailVisual(test, TestType.VisualMainsLead, visual.Bit(1));
                            AddTestDetailVisual(test, TestType.VisualMainsPlug, visual.Bit(2));
                            AddTestDetailVisual(test, TestType.VisualOnOffSwitch, visual.Bit(3));
                            AddTestDetailVisual(test, TestType.VisualCase, visual.Bit(4));
                            AddTestDetailVisual(test, TestType.VisualEverythingElse, visual.Bit(5));
                            AddTestDetailVisual(test, TestType.VisualSuitability, visual.Bit(6));
                            AddTestDetailVisual(test, TestType.VisualSupplySocket, visual.Bit(7));
                            // The overall visual result passes only when all eight check bits are
                            // set (255).
                            AddTestDetailVisual(test, TestType.Visual, visual == 255);
                        }

                        var testedAsset = items[row[1]];
                        testedAsset.Tests.Add(test);
                        break;
                    default:
                        throw new Exception("Unknown row type.");
                }
                // Fires once per buffered record, so currentRecord reaches totalRecords on the
                // last one.
                streamParseProgressEvent?.Invoke(this, new StreamParseProgressEventArgs { currentRecord = currentRecord, totalRecords = data.Count });
            }

            var clientCollection = clients.Values.ToList<Client>();

            return new PatDataset(clientCollection);
        }

        /// <summary>
        /// Three bits allow codes 0–7, but code 7 is rejected here.
        /// </summary>
        private static double? FuseFromCode(byte code)
        {
            switch (code)
            {
                case 0:
                    return 1;
                case 1:
                    return 2;
                case 2:
                    return 3;
                case 3:
                    return 5;
                case 4:
                    return 10;
                case 5:
                    return 13;
                case 6:
                    return 0;
                default:
                    throw new ArgumentOutOfRangeException("Unrecognised Fuse code.");
            }
        }
        /// <summary>
        /// Picks the rightmost reading that is not "-". For "0.1", "0.2", "-" the result is "0.2",
        /// and all three skipped gives "-".
        /// </summary>
        static private string LastNonSkipped(string[] testResults)
        {
            foreach (var result in testResults.Reverse())
                if (result != "-")
                    return result;
            return "-";
        }
        /// <summary>
        /// Tells GetRangeExceededDesc whether a higher reading is the good or the bad direction.
        /// </summary>
        public enum TestForMaxOrMin
        {
            TestForMaximum,
            TestForMinimum
        }
        static private void AddTestDetailVisual(Test test, TestType testType, bool passed)
        {
            test.TestResults.Add(new TestResult
            {
                Description = testType.ToString(),
                StatusId = passed ? "P" : "F"
            });
        }
        /// <summary>
        /// Adds nothing when the result is "-". Numbers are formatted with up to four decimals, so
        /// "1.50000" becomes "1.5" and "0.12" becomes ".12".
        /// </summary>
        static private void AddTestDetail(Test test, TestType testType, bool passed, string result, string unit, float limit, TestForMaxOrMin testForMaxOrMin)
        {
            if (result != "-")
            {
                string formattedResult;
                if (float.TryParse(result, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                {
                    // Zero is special-cased because "#.####" formats 0 as an empty string.
                    if (f == 0.0f)
                        formattedResult = "0";
                    else
                        formattedResult = f.ToString("#.####", CultureInfo.InvariantCulture);
                }
                else if (result == ">")
                    formattedResult = GetRangeExceededDesc(testType, testForMaxOrMin, passed);
                else
                    formattedResult = result;

                test.TestResults.Add(new TestResult
                {
                    Description = testType.ToString(),
                    Result = formattedResult,
                    Unit = unit,
                    StatusId = passed ? "P" : "F",
                    Limit = limit > 10 ? limit.ToString(CultureInfo.InvariantCulture) : limit.ToString("0.00", CultureInfo.InvariantCulture)
                });
            }
        }
        /// <summary>
        /// Turns an out-of-range "&gt;" reading into text. A passed minimum test, or a failed
        /// maximum test, means the reading was above range. For example, passed insulation gives
        /// "&gt;50" and failed continuity gives "&gt;9.99". Any other combination, such as a passed
        /// load test, gives "0".
        /// </summary>
        static private string GetRangeExceededDesc(TestType testType, TestForMaxOrMin testForMaxOrMin, bool testPassed)
        {
            if (testPassed == (testForMaxOrMin == TestForMaxOrMin.TestForMinimum))
            {
                if (testType == TestType.Insulation)
                    return ">50";
                else if (testType == TestType.Continuity)
                    return ">9.99";
                else if (testType == TestType.Operation || testType == TestType.Load)
                    return ">3000";
                else if (testType == TestType.Leakage)
                    return ">";
                else
                    throw new ArgumentOutOfRangeException("Unrecognised description.");
            }
            else
                return "0";
        }

        /// <summary>
        /// "-" adds no result. "0" passes, "2", "4" and "8" fail, and any other code throws.
        /// </summary>
        static private void AddTestDetailPolarity(Test test, string result)
        {
            if (result != "-")
            {
                string status;
                switch (result)
                {
                    case "0":
                        status = "P";
                        break;
                    case "2":
                    case "4":
                    case "8":
                        status = "F";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Unrecognised result code.");
                }

                test.TestResults.Add(new TestResult
                {
                    Description = TestType.Polarity.ToString(),
                    StatusId = status
                });
            }
        }
    }
}
