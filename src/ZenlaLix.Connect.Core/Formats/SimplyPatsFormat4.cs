/*
 * Reads a CSV export of appliance test records into a PatDataset tree of clients, sites,
 * locations, assets and tests. ParseStream drops the first line and lets CsvHelper map each row by
 * column position into a record that holds only strings. It then hands each record to ParseRecord
 * in file order. ParseRecord finds or creates each level of the hierarchy through the base class's
 * keyed dictionaries, so rows with the same names share one branch, and it always attaches a new
 * Test built from the row. An optional shift-up mode takes each level's name from a different
 * column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Helpers;

namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    /// Format-specific parser. The lookup dictionaries, key delimiter and status and class
    /// converters it uses come from SimplyPatsFormat.
    /// </summary>
    public class SimplyPatsFormat4 : SimplyPatsFormat
    {
        /// <summary>
        /// Accepts a value wrapped in '#' characters, either with a time or date-only. It is
        /// assigned only by the constructor that takes shiftUp.
        /// </summary>
        private readonly DateTimeParserHelper _dateTimeParser;

        /// <summary>
        /// Do not use the parameterless constructor. This is here for reflection only.
        /// </summary>
        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public SimplyPatsFormat4()
        {
        }

        /// <summary>
        /// With shiftUp null, names come straight from the Site and Location columns. With a value,
        /// each level takes its name from the column listed after it in the record (see ReadClient,
        /// ReadSite and ReadLocation).
        /// </summary>
        public SimplyPatsFormat4(ShiftUpFromField? shiftUp = null)
            : base(shiftUp)
        {
            _dateTimeParser =
                new DateTimeParserHelper(new List<string> { "#yyyy-MM-dd HH:mm:ss#", "#yyyy-MM-dd#" }, DateTimeStyles.None);
        }

        /// <summary>
        /// Returns one PatDataset holding one client per distinct client key met in the file.
        /// Disposing the StreamReader at the end of reading also disposes the stream.
        /// </summary>
        public override PatDataset ParseStream(Stream stream,
            EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // Runs before any record is parsed, because ParseRecord reads and fills the base
            // class's clients, sites, locations and assets dictionaries.
            Init();

            List<SimplyPatsFormat4Record> records;
            using (var reader = new StreamReader(stream))
            using (var csvReader = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // Consumes the first line directly from the StreamReader so that CsvHelper starts
                // at the second. With CsvHelper's default configuration that second line is taken
                // as the header row, and data starts on the third.
                reader.ReadLine();
                // Columns are bound by index rather than by header name, so the header text has no
                // effect on which property gets which value.
                csvReader.Configuration.RegisterClassMap<SimplyPatsFormat4RecordClassMap>();
                // ToList runs the lazy GetRecords enumeration while the reader is still open. It
                // also supplies the total count used for progress.
                records = csvReader.GetRecords<SimplyPatsFormat4Record>().ToList();
            }

            var recordNumber = 0;
            foreach (var record in records)
            {
                ParseRecord(record);
                // currentRecord is 1-based and reaches totalRecords on the last row, e.g. 1/3,
                // 2/3, 3/3 for three rows. The event fires after that row has been added.
                streamParseProgressEvent?.Invoke(this, new StreamParseProgressEventArgs { currentRecord = ++recordNumber, totalRecords = records.Count });
            }

            // Only clients are returned. Sites, locations, assets and tests reach the dataset
            // through the collections hanging off each client.
            return new PatDataset(clients.Values.ToList());
        }

        /// <summary>
        /// Each level builds a candidate object and keeps it only when its key is new. Otherwise
        /// the stored object replaces it, so later rows add to the branch built by the first row
        /// with the same names. Example with no shift-up: two rows with Site "A", Location "B" and
        /// the same AppId, description and serial give one client (key ""), one site, one location,
        /// one asset and two tests.
        /// </summary>
        private void ParseRecord(SimplyPatsFormat4Record record)
        {
            var client = ReadClient(record);
            // A null client name becomes "", so every unnamed client shares one key. In default
            // mode ReadClient never sets a name, so all rows fall under a single client.
            var clientKey = client.Name ?? "";
            if (!clients.ContainsKey(clientKey))
            {
                clients.Add(clientKey, client);
            }
            else
            {
                client = clients[clientKey];
            }

            var site = ReadSite(record);
            // The site key includes the client key, so equal site names under different clients
            // stay separate.
            var siteKey = clientKey + KeyDelimiter + (site.Name ?? "");
            if (!sites.ContainsKey(siteKey))
            {
                sites.Add(siteKey, site);
                client.Sites.Add(site);
            }
            else
            {
                site = sites[siteKey];
            }

            var location = ReadLocation(record);
            // A null location name concatenates as an empty string, so all unnamed locations
            // within one site share a key.
            var locationKey = siteKey + KeyDelimiter + location.Name;
            if (!locations.ContainsKey(locationKey))
            {
                locations.Add(locationKey, location);
                site.Locations.Add(location);
            }
            else
            {
                location = locations[locationKey];
            }

            var asset = ReadAsset(record);
            // The key joins AppId, description and serial with the site key and location name, so
            // the same AppId in another location or with another serial becomes a separate asset.
            // When the key already exists the candidate is discarded, so retest periods, class and
            // fuse come from the first row with that key.
            var assetKey = record.AppId + KeyDelimiter + record.AppDescription + KeyDelimiter + siteKey + KeyDelimiter +
                           location.Name + KeyDelimiter + record.AppSerial;
            if (!assets.ContainsKey(assetKey))
            {
                assets.Add(assetKey, asset);
                location.Assets.Add(asset);
            }
            else
            {
                asset = assets[assetKey];
            }

            // Tests are never matched against existing ones. Every row adds one Test, even an
            // exact repeat of an earlier row.
            var test = ReadTest(record);
            asset.Tests.Add(test);
            AddTestDetails(test, record);
        }

        /// <summary>
        /// In default mode the client is left without a name. In shift-up mode the Site column
        /// names the client.
        /// </summary>
        private Client ReadClient(SimplyPatsFormat4Record record)
        {
            return _shiftUp == null
                ? new Client()
                : new Client
                {
                    Name = string.IsNullOrEmpty(record.Site) ? null : record.Site
                };
        }

        /// <summary>
        /// Any non-null shift-up value takes the site name from Location instead of Site. Empty
        /// columns become null names.
        /// </summary>
        private Site ReadSite(SimplyPatsFormat4Record record)
        {
            return _shiftUp == null
                ? new Site
                {
                    Name = string.IsNullOrEmpty(record.Site) ? null : record.Site
                }
                : new Site
                {
                    Name = string.IsNullOrEmpty(record.Location) ? null : record.Location
                };
        }

        private Location ReadLocation(SimplyPatsFormat4Record record)
        {
            // Unlike ReadClient and ReadSite, this switch tells shift-up values apart. Only
            // ShiftUpNotes is handled, and any other member throws NotImplementedException on the
            // first record.
            switch (_shiftUp)
            {
                case null:
                    return new Location
                    {
                        Name = string.IsNullOrEmpty(record.Location) ? null : record.Location
                    };
                case ShiftUpFromField.ShiftUpNotes:
                    return new Location
                    {
                        Name = string.IsNullOrEmpty(record.Notes) ? null : record.Notes
                    };
                default:
                    throw new NotImplementedException("Add case handler for this enum member.");
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns a null string into 0 but throws FormatException for empty or
        /// non-numeric text. Both retest periods are always stored in months.
        /// </summary>
        private static Asset ReadAsset(SimplyPatsFormat4Record record)
        {
            return new Asset
            {
                AssetId = record.AppId,
                SerialNumber = record.AppSerial,
                Description = record.AppDescription,
                RetestPeriod = Convert.ToInt32(record.RetestPeriod),
                RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months,
                RetestPeriodVisual = Convert.ToInt32(record.RetestPeriodVisual),
                RetestPeriodVisualUnitId = (int)RetestPeriodUnitEnum.Months,
                ClassId = ClassIdFromSimplyPats(record.Class),
                Fuse = FuseFromRecord(record.Fuse)
            };
        }

        /// <summary>
        /// Numeric text is returned as parsed using the current culture, e.g. "13" gives 13. "NA"
        /// gives 0 and "" gives null. Anything else, including null, reaches the discard arm and
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static double? FuseFromRecord(string source)
        {
            return double.TryParse(source, out var fuse) ? fuse : source switch
            {
                "NA" => (double?)0,
                "" => null,
                _ => throw new ArgumentOutOfRangeException("Unknown fuse code.")
            };
        }

        /// <summary>
        /// Notes fills the test notes here and, in ShiftUpNotes mode, also names the location. User
        /// becomes the test's Person.
        /// </summary>
        private Test ReadTest(SimplyPatsFormat4Record record)
        {
            return new Test
            {
                Date = _dateTimeParser.Parse(record.TestDateTime, true),
                InstrumentSerial = record.PATSerial,
                Notes = record.Notes,
                TestCode1 = record.TestCode,
                Person = record.User
            };
        }

        /// <summary>
        /// Emits results in a fixed order. The five tests that pass an output column may add a
        /// second result straight after their main one. Flash and Load carry a reading and a limit
        /// but no output.
        /// </summary>
        private static void AddTestDetails(Test test, SimplyPatsFormat4Record record)
        {
            AddTestDetail(test, "Visual", record.VisualStatus);
            AddTestDetail(test, "Polarity", record.PolarityStatus);
            AddTestDetail(test, "Continuity", record.ContinuityStatus, record.ContinuityOhms, "Ohm", record.ContinuityLimit,
                "Continuity Current", record.ContinuityOutput);
            AddTestDetail(test, "Insulation", record.InsulationStatus, record.InsulationMOhms, "MOhm", record.InsulationLimit,
                "Insulation Voltage", record.InsulationOutput);
            AddTestDetail(test, "Leakage", record.LeakageStatus, record.LeakagemA, "mA", record.LeakageLimit,
                "Leakage Voltage", record.LeakageOutput);
            AddTestDetail(test, "Touch Leakage", record.TouchLeakageStatus, record.TouchLeakagemA, "mA", record.TouchLeakageLimit,
                "Touch Leakage Voltage", record.TouchLeakageOutput);
            AddTestDetail(test, "Sub Leakage", record.SubLeakageStatus, record.SubLeakagemA, "mA", record.SubLeakageLimit,
                "Sub Leakage Voltage", record.SubLeakageOutput);
            AddTestDetail(test, "Flash", record.FlashStatus, record.FlashmA, "mA", record.FlashLimit);
            AddTestDetail(test, "Load", record.LoadStatus, record.LoadKVA, "KVA", record.LoadLimit);
            AddTestDetail(test, "Visual Socket", record.VisualSocketStatus);
            AddTestDetail(test, "Visual Plug", record.VisualPlugStatus);
            AddTestDetail(test, "Visual Fuse", record.VisualFuseStatus);
            AddTestDetail(test, "Visual Lead", record.VisualFlexStatus);
            AddTestDetail(test, "Visual Body", record.VisualBodyStatus);
            AddTestDetail(test, "Visual Switch", record.VisualSwitchStatus);
            AddTestDetail(test, "Visual Environment", record.VisualIsEnvironment);
            AddTestDetail(test, "Visual Continued Use", record.VisualIsContinuedUse);
        }

        /// <summary>
        /// Adds at most two TestResult entries for one test kind: a main result whose status comes
        /// from the base class converter, and, when output is non-empty, an informational result
        /// built from it.
        /// </summary>
        private static void AddTestDetail(Test test, string description, string status, string result = null, string unit = null,
            string limit = null, string outputDescription = null, string output = null)
        {
            // Trimming makes a whitespace-only status count as blank. A blank or "S" status adds
            // nothing at all, not even the output result.
            if (status.Trim() != "" && status.Trim() != "S")
            {
                test.TestResults.Add(new TestResult
                {
                    Description = description,
                    Result = result,
                    Unit = unit,
                    StatusId = TestResultStatusFromSimplyPats(status),
                    Limit = limit
                });
                // Returning here skips only the output result, because the main result has already
                // been added.
                if (string.IsNullOrEmpty(output)) return;
                var measurement = new Measurement(output);
                // If Measurement finds no unit in an Insulation output, "V" is used. Other tests
                // keep whatever unit Measurement returned.
                if (description == "Insulation" && string.IsNullOrEmpty(measurement.Unit))
                    measurement.Unit = "V";
                // The output result has status "I" and no limit. Its description comes from the
                // outputDescription argument, e.g. "Insulation Voltage".
                test.TestResults.Add(new TestResult
                {
                    Description = outputDescription,
                    Result = measurement.Value.ToString(),
                    Unit = measurement.Unit,
                    StatusId = "I",
                    Limit = null
                });
            }
        }

        /// <summary>
        /// Holds each CSV column as raw text. Typed conversion happens later in ReadAsset,
        /// FuseFromRecord and ReadTest, so a malformed cell fails there rather than during CSV
        /// reading.
        /// </summary>
        private sealed class SimplyPatsFormat4Record
        {
            public string AppDescription { get; set; }
            public string AppId { get; set; }
            public string TestDateTime { get; set; }
            public string RetestPeriod { get; set; }
            public string User { get; set; }
            public string PATSerial { get; set; }
            public string Site { get; set; }
            public string Location { get; set; }
            public string TestCode { get; set; }
            public string UnknownEmpty1 { get; set; }
            public string VisualStatus { get; set; }
            public string PolarityStatus { get; set; }
            public string ContinuityOhms { get; set; }
            public string ContinuityLimit { get; set; }
            public string ContinuityOutput { get; set; }
            public string ContinuityStatus { get; set; }
            public string InsulationMOhms { get; set; }
            public string InsulationLimit { get; set; }
            public string InsulationOutput { get; set; }
            public string InsulationStatus { get; set; }
            public string LeakagemA { get; set; }
            public string LeakageLimit { get; set; }
            public string LeakageOutput { get; set; }
            public string LeakageStatus { get; set; }
            public string TouchLeakagemA { get; set; }
            public string TouchLeakageLimit { get; set; }
            public string TouchLeakageOutput { get; set; }
            public string TouchLeakageStatus { get; set; }
            public string SubLeakagemA { get; set; }
            public string SubLeakageLimit { get; set; }
            public string SubLeakageOutput { get; set; }
            public string SubLeakageStatus { get; set; }
            public string FlashmA { get; set; }
            public string FlashLimit { get; set; }
            public string FlashStatus { get; set; }
            public string UnknownTest1UnknownUnit { get; set; }
            public string UnknownTest1Limit { get; set; }
            public string UnknownTest1Output { get; set; }
            public string UnknownTest1Status { get; set; }
            public string LoadKVA { get; set; }
            public string LoadLimit { get; set; }
            public string LoadStatus { get; set; }
            public string ChargeCode { get; set; }
            public string RepairCode1 { get; set; }
            public string RepairAmount1 { get; set; } 
            public string RepairCode2 { get; set; } 
            public string RepairAmount2 { get; set; }
            public string RepairCode3 { get; set; }
            public string RepairAmount3 { get; set; }
            public string FailReason { get; set; }
            public string Notes { get; set; }
            public string AppSerial { get; set; }
            public string Class { get; set; }
            public string Fuse { get; set; }
            public string UnknownEmpty2 { get; set; }
            public string UnknownEmpty3 { get; set; } 
            public string UnknownEmpty4 { get; set; }
            public string UnknownEmpty5 { get; set; }
            public string UnknownTest2UnknownUnit { get; set; }
            public string UnknownTest2Limit { get; set; }
            public string UnknownTest2Status { get; set; }
            public string UnknownTest3UnknownUnit { get; set; }
            public string UnknownTest3Limit { get; set; }
            public string UnknownTest3Output { get; set; }
            public string UnknownTest3Status { get; set; }
            public string RetestPeriodVisual { get; set; }
            public string DownloadDate { get; set; }
            public string EquipmentType { get; set; }
            public string VisualSocketStatus { get; set; } 
            public string VisualPlugStatus { get; set; } 
            public string VisualFuseStatus { get; set; } 
            public string VisualFlexStatus { get; set; } 
            public string VisualBodyStatus { get; set; } 
            public string VisualSwitchStatus { get; set; } 
            public string VisualIsEnvironment { get; set; }
            public string VisualIsContinuedUse { get; set; }
            public string VisualNotes { get; set; }
        }

        /// <summary>
        /// Maps every property by zero-based column position. The second argument of -1 means no
        /// end index, so each property takes exactly one column. Moving a column means changing its
        /// index here; renaming the property changes nothing.
        /// </summary>
        private class SimplyPatsFormat4RecordClassMap : ClassMap<SimplyPatsFormat4Record>
        {
            public SimplyPatsFormat4RecordClassMap()
            {
                Map(m => m.AppDescription).Index(0, -1);
                Map(m => m.AppId).Index(1, -1);
                Map(m => m.TestDateTime).Index(2, -1);                
                Map(m => m.RetestPeriod).Index(3, -1);
                Map(m => m.User).Index(4, -1);
                Map(m => m.PATSerial).Index(5, -1);
                // Column 6 names the site by default and the client in shift-up mode.
                Map(m => m.Site).Index(6, -1);
                // Column 7 names the location by default and the site in shift-up mode.
                Map(m => m.Location).Index(7, -1);
                Map(m => m.TestCode).Index(8, -1);
                Map(m => m.UnknownEmpty1).Index(9, -1);
                Map(m => m.VisualStatus).Index(10, -1);
                Map(m => m.PolarityStatus).Index(11, -1);
                Map(m => m.ContinuityOhms).Index(12, -1);
                Map(m => m.ContinuityLimit).Index(13, -1);
                Map(m => m.ContinuityOutput).Index(14, -1);
                Map(m => m.ContinuityStatus).Index(15, -1);
                Map(m => m.InsulationMOhms).Index(16, -1);
                Map(m => m.InsulationLimit).Index(17, -1);
                Map(m => m.InsulationOutput).Index(18, -1);
                Map(m => m.InsulationStatus).Index(19, -1);
                Map(m => m.LeakagemA).Index(20, -1);
                Map(m => m.LeakageLimit).Index(21, -1);
                Map(m => m.LeakageOutput).Index(22, -1);
                Map(m => m.LeakageStatus).Index(23, -1);
                Map(m => m.TouchLeakagemA).Index(24, -1);
                Map(m => m.TouchLeakageLimit).Index(25, -1);
                Map(m => m.TouchLeakageOutput).Index(26, -1);
                Map(m => m.TouchLeakageStatus).Index(27, -1);
                Map(m => m.SubLeakagemA).Index(28, -1);
                Map(m => m.SubLeakageLimit).Index(29, -1);
                Map(m => m.SubLeakageOutput).Index(30, -1);
                Map(m => m.SubLeakageStatus).Index(31, -1);
                Map(m => m.FlashmA).Index(32, -1);
                Map(m => m.FlashLimit).Index(33, -1);
                Map(m => m.FlashStatus).Index(34, -1);
                Map(m => m.UnknownTest1UnknownUnit).Index(35, -1);
                Map(m => m.UnknownTest1Limit).Index(36, -1);
                Map(m => m.UnknownTest1Output).Index(37, -1);
                Map(m => m.UnknownTest1Status).Index(38, -1);
                Map(m => m.LoadKVA).Index(39, -1);
                Map(m => m.LoadLimit).Index(40, -1);
                Map(m => m.LoadStatus).Index(41, -1);
                Map(m => m.ChargeCode).Index(42, -1);
                Map(m => m.RepairCode1).Index(43, -1);
                Map(m => m.RepairAmount1).Index(44, -1);
                Map(m => m.RepairCode2).Index(45, -1);
                Map(m => m.RepairAmount2).Index(46, -1);
                Map(m => m.RepairCode3).Index(47, -1);
                Map(m => m.RepairAmount3).Index(48, -1);
                Map(m => m.FailReason).Index(49, -1);
                // Column 50 fills the test notes and, under ShiftUpNotes, also names the location.
                Map(m => m.Notes).Index(50, -1);
                Map(m => m.AppSerial).Index(51, -1);
                Map(m => m.Class).Index(52, -1);
                // Column 53 must be numeric, "NA" or empty, or FuseFromRecord throws.
                Map(m => m.Fuse).Index(53, -1);
                Map(m => m.UnknownEmpty2).Index(54, -1);
                Map(m => m.UnknownEmpty3).Index(55, -1);
                Map(m => m.UnknownEmpty4).Index(56, -1);
                Map(m => m.UnknownEmpty5).Index(57, -1);
                Map(m => m.UnknownTest2UnknownUnit).Index(58, -1);
                Map(m => m.UnknownTest2Limit).Index(59, -1);
                Map(m => m.UnknownTest2Status).Index(60, -1);
                Map(m => m.UnknownTest3UnknownUnit).Index(61, -1);
                Map(m => m.UnknownTest3Limit).Index(62, -1);
                Map(m => m.UnknownTest3Output).Index(63, -1);
                Map(m => m.UnknownTest3Status).Index(64, -1);
                Map(m => m.RetestPeriodVisual).Index(65, -1);
                Map(m => m.DownloadDate).Index(66, -1);
                Map(m => m.EquipmentType).Index(67, -1);
                Map(m => m.VisualSocketStatus).Index(68, -1);
                Map(m => m.VisualPlugStatus).Index(69, -1);
                Map(m => m.VisualFuseStatus).Index(70, -1);
                Map(m => m.VisualFlexStatus).Index(71, -1);
                Map(m => m.VisualBodyStatus).Index(72, -1);
                Map(m => m.VisualSwitchStatus).Index(73, -1);
                Map(m => m.VisualIsEnvironment).Index(74, -1);
                Map(m => m.VisualIsContinuedUse).Index(75, -1);
                Map(m => m.VisualNotes).Index(76, -1);
            }
        }
    }
}
