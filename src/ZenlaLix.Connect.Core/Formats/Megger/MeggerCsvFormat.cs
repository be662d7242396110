/*
 * Reads a CSV export of appliance test rows and rebuilds them as a client, site, location, asset
 * and test tree, returned as a PatDataset. ParseStream loads every row with CsvHelper first, then
 * walks the rows in order, keeping four dictionaries keyed by caret-joined names so that repeated
 * clients, sites, locations and assets are reused rather than duplicated. Each row that has an
 * instrument model becomes one Test, and the private helpers append its TestResults once HasResult
 * has decided whether a result column holds PASS or FAIL. Any parse failure or unrecognised result
 * text throws and aborts the whole import, so no partial dataset is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models.Megger;
using ZenlaLix.Dal;
using CsvHelper;
using System.Globalization;

namespace ZenlaLix.Connect.Core.Formats.Megger
{
    public class MeggerCsvFormat : IFormat, IFileFormat
    {
        public string Fingerprint
        {
            get
            {
                return "MeggerCsvFormat";
            }
        }

        public string FileExtension
        {
            get
            {
                return "csv";
            }
        }

        /// <summary>
        /// Accepts only this format's own fingerprint string and throws for any other value, so
        /// nothing is configured.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint)
            {
                throw new ArgumentOutOfRangeException("fingerprint");
            }
        }

        public PatDataset ParseStream(System.IO.Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            IList<MeggerCsvRecord> meggerRecords;
            // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
            // reused after parsing.
            using (var reader = new StreamReader(stream))
            {
                using (var csv = new CsvReader(reader, new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = true }))
                {
                    // GetRecords is lazy, so ToList must run inside both using blocks while the
                    // reader is still open; it also gives the row count used for progress
                    // reporting.
                    meggerRecords = csv.GetRecords<MeggerCsvRecord>().ToList();                   
                }
            }

            // Keys grow one level at a time: client "Acme", site "Acme^Depot", location
            // "Acme^Depot^R1", asset "Acme^Depot^R1^A7", so the same room or asset name under
            // different parents stays separate.
            Dictionary<string, Client> clientDictionary = new Dictionary<string, Client>();
            Dictionary<string, Site> siteDictionary = new Dictionary<string, Site>();
            Dictionary<string, Location> locationDictionary = new Dictionary<string, Location>();
            Dictionary<string, Asset> assetDictionary = new Dictionary<string, Asset>();

            // Counts every row, including rows skipped below, so it stays aligned with the row's
            // position in meggerRecords.
            int progress = 0;
            foreach(var record in meggerRecords)
            {
                progress++;

                // Rows without an instrument model are dropped entirely: no client, site,
                // location, asset or test is created, and no progress event fires for them.
                if(string.IsNullOrWhiteSpace(record.PATModel))
                {
                    continue;
                }

                // A newly created parent guarantees its child key is absent, so these flags only
                // short-circuit the dictionary lookup at the next level.
                bool newClient = false;
                bool newSite = false;
                bool newLocation = false;

                //Create unique client
                if (!clientDictionary.ContainsKey(record.ClientName))
                {
                    newClient = true;
                    clientDictionary.Add(record.ClientName, new Client() { Name = record.ClientName, Address = record.GetClientAddress() });
                }

                if (newClient || !siteDictionary.ContainsKey(record.ClientName + "^" + record.LocationName))
                {
                    newSite = true;                    
                    Site site = new Site() { Name = record.LocationName, Address = record.GetLocationAddress(), Postcode = record.LocationPostcode };
                    siteDictionary.Add(record.ClientName + "^" + record.LocationName, site);
                    clientDictionary[record.ClientName].Sites.Add(site);
                }

                if (newSite || !locationDictionary.ContainsKey(record.ClientName + "^" + record.LocationName + "^" + record.AssetRoomID))
                {
                    newLocation = true;                    
                    Location location = new Location() { Name = record.AssetRoomID };
                    locationDictionary.Add(record.ClientName + "^" + record.LocationName + "^" + record.AssetRoomID, location);
                    siteDictionary[record.ClientName + "^" + record.LocationName].Locations.Add(location);
                }

                if (newLocation || !assetDictionary.ContainsKey(record.ClientName + "^" + record.LocationName + "^" + record.AssetRoomID + "^" + record.AssetID))
                {
                    // Only "M" and "W", in any case, map to a unit; any other text leaves the
                    // visual retest unit as NONE.
                    int visualRetestFrequencyUnitId = (int)RetestPeriodUnitEnum.NONE;

                    switch (record.AssetVisualRetestFrequencyUnit.ToUpper())
                    {
                        case "M":
                            visualRetestFrequencyUnitId = (int)RetestPeriodUnitEnum.Months;
                            break;
                        case "W":
                            visualRetestFrequencyUnitId = (int)RetestPeriodUnitEnum.Weeks;
                            break;
                    }

                    // Only the first row seen for an asset sets these fields; later rows for the
                    // same key just add tests. A retest frequency of "12" gives RetestPeriod 12
                    // with unit Months, while "" gives null with unit NONE; GroupClass and
                    // AssetFuseRating must parse as integers or the import stops.
                    Asset asset = new Asset() { AssetId = record.AssetID, Description = record.AssetDescription, RetestPeriod = record.AssetRetestFrequency== "" ? (int?)null : int.Parse(record.AssetRetestFrequency), RetestPeriodUnitId = record.AssetRetestFrequency=="" ? (int)RetestPeriodUnitEnum.NONE : (int)RetestPeriodUnitEnum.Months, RetestPeriodVisual = record.AssetVisualRetestFrequency == "" ? (int?)null : int.Parse(record.AssetVisualRetestFrequency), RetestPeriodVisualUnitId = record.AssetVisualRetestFrequency == "" ? (int)RetestPeriodUnitEnum.NONE : visualRetestFrequencyUnitId, SerialNumber = record.AssetSerialNumber, ClassId = int.Parse(record.GroupClass), Fuse = int.Parse(record.AssetFuseRating) };
                    assetDictionary.Add(record.ClientName + "^" + record.LocationName + "^" + record.AssetRoomID + "^" + record.AssetID, asset);
                    locationDictionary[record.ClientName + "^" + record.LocationName + "^" + record.AssetRoomID].Assets.Add(asset);
                }

                //Add test to asset
                Test test = new Test() {InstrumentType = record.PATModel, InstrumentSerial = record.PATSerialNumber, Date = DateTime.ParseExact(record.TestDate + "," + record.TestTime, "dd/MM/yyyy,HH:mm", CultureInfo.InvariantCulture), TestCode1 = record.GroupCode, Person = record.TestedBy, Notes = record.UserNotes };


                //Continuity
                if (HasResult(record.ContinuityResult1)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult1.ToUpper()=="PASS", record.ContinuityMeasurement1, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult2)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult2.ToUpper() == "PASS", record.ContinuityMeasurement2, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult3)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult3.ToUpper() == "PASS", record.ContinuityMeasurement3, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult4)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult4.ToUpper() == "PASS", record.ContinuityMeasurement4, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult5)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult5.ToUpper() == "PASS", record.ContinuityMeasurement5, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult6)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult6.ToUpper() == "PASS", record.ContinuityMeasurement6, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult7)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult7.ToUpper() == "PASS", record.ContinuityMeasurement7, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult8)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult8.ToUpper() == "PASS", record.ContinuityMeasurement8, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult9)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult9.ToUpper() == "PASS", record.ContinuityMeasurement9, "Ohms", float.Parse(record.ContinuityPassband), 2);
                if (HasResult(record.ContinuityResult10)) AddTestDetail(test, TestType.PAT410_Continuity, record.ContinuityResult10.ToUpper() == "PASS", record.ContinuityMeasurement10, "Ohms", float.Parse(record.ContinuityPassband), 2);

                //Bond
                if (HasResult(record.BondResult1)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult1.ToUpper() == "PASS", record.BondMeasurement1, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult2)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult2.ToUpper() == "PASS", record.BondMeasurement2, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult3)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult3.ToUpper() == "PASS", record.BondMeasurement3, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult4)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult4.ToUpper() == "PASS", record.BondMeasurement4, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult5)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult5.ToUpper() == "PASS", record.BondMeasurement5, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult6)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult6.ToUpper() == "PASS", record.BondMeasurement6, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult7)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult7.ToUpper() == "PASS", record.BondMeasurement7, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult8)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult8.ToUpper() == "PASS", record.BondMeasurement8, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult9)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult9.ToUpper() == "PASS", record.BondMeasurement9, "Ohms", record.BondPassband, 2);
                if (HasResult(record.BondResult10)) AddTestDetail(test, TestType.PAT410_Bond, record.BondResult10.ToUpper() == "PASS", record.BondMeasurement10, "Ohms", record.BondPassband, 2);
                // The bond current is stored as an information row, independent of whether any
                // bond slot had a result.
                if (!String.IsNullOrWhiteSpace(record.BondTestCurrent)) AddTestDetailInformation(test, TestType.PAT410_BondCurrent, record.BondTestCurrent, "A");


                //Insulation
                if(HasResult(record.InsulationResult))
                {
                    // Insulation measurements have three trailing characters removed instead of
                    // two; the test voltage is recorded only when insulation produced a result.
                    AddTestDetail(test, TestType.PAT410_Insulation, record.InsulationResult.ToUpper() == "PASS", record.InsulationMeasurement, "MOhms", record.InsulationPassband, 3);
                    if(!String.IsNullOrWhiteSpace(record.InsulationTestVoltage)) AddTestDetailInformation(test, TestType.PAT410_InsulationVoltage, record.InsulationTestVoltage, "V");
                }

                //Leakage
                if(HasResult(record.LeakageResult))
                {
                    // A test type of "TOUCH", in any case, selects the touch leakage pair of
                    // result types; any other value selects plain leakage. The voltage row takes
                    // GroupVoltage rather than a leakage-specific column.
                    AddTestDetail(test, record.LeakageTestType.ToUpper() == "TOUCH" ? TestType.PAT410_TouchLeakage : TestType.PAT410_Leakage, record.LeakageResult.ToUpper() == "PASS", record.LeakageMeasurement, "mA", record.LeakagePassband, 3);
                    AddTestDetailInformation(test, record.LeakageTestType.ToUpper() == "TOUCH" ? TestType.PAT410_TouchLeakageVoltage : TestType.PAT410_LeakageVoltage, record.GroupVoltage, "V");
                }

                //Load
                if (HasResult(record.VAResult)) AddTestDetail(test, TestType.PAT410_Load, record.VAResult.ToUpper() == "PASS", record.VAMeasurement, "KVa", float.Parse(record.VAPassband)/1000f, 2);

                //Flash
                if(HasResult(record.FlashResult))
                {
                    // The flash voltage row is added whenever flash has a result, even if the
                    // voltage column is blank.
                    AddTestDetail(test, TestType.PAT410_Flash, record.FlashResult.ToUpper() == "PASS", record.FlashMeasurement, "mA", float.Parse(record.FlashPassband), 3);
                    AddTestDetailInformation(test, TestType.PAT410_FlashVoltage, record.FlashTestVoltage, "V");
                }

                //PolRCD
                if(HasResult(record.PolarityResult)) AddTestDetailSimple(test, TestType.PAT410_Polarity, record.PolarityResult.ToUpper() == "PASS");
                if(HasResult(record.RCDResult)) AddTestDetailSimple(test, TestType.PAT410_RCD, record.RCDResult.ToUpper() == "PASS");

                //Visual
                if(HasResult(record.VisualCheckResult))
                {
                    // Each visual sub-check column must parse as an integer, where 1 means passed
                    // and any other integer means failed; the sub-checks are recorded only when
                    // the overall visual result is PASS or FAIL, and that overall result is
                    // appended last.
                    AddTestDetailSimple(test, TestType.PAT410_VisualCase, int.Parse(record.VisualCase) == 1);
                    AddTestDetailSimple(test, TestType.PAT410_VisualPlug, int.Parse(record.VisualPlug) == 1);
                    AddTestDetailSimple(test, TestType.PAT410_VisualLead, int.Parse(record.VisualLead) == 1);
                    AddTestDetailSimple(test, TestType.PAT410_VisualSwitch, int.Parse(record.VisualSwitch) == 1);
                    AddTestDetailSimple(test, TestType.PAT410_VisualSocket, int.Parse(record.VisualSocket) == 1);
                    AddTestDetailSimple(test, TestType.PAT410_VisualEnvironment, int.Parse(record.VisualEnvironment) == 1);
                    AddTestDetailSimple(test, TestType.PAT410_VisualSuitability, int.Parse(record.VisualSuitability) == 1);
                    AddTestDetailSimple(test, TestType.PAT410_VisualOther, int.Parse(record.VisualOther) == 1);
                    AddTestDetailSimple(test, TestType.PAT410_VisualCheck, record.VisualCheckResult.ToUpper() == "PASS");


                }


                // The asset key always exists here because the block above either found it or has
                // just added it for this row.
                assetDictionary[record.ClientName + "^" + record.LocationName + "^" + record.AssetRoomID + "^" + record.AssetID].Tests.Add(test);


                // totalRecords includes skipped rows, so currentRecord reaches the total only if
                // the last row is not skipped.
                if (streamParseProgressEvent != null) streamParseProgressEvent(this, new StreamParseProgressEventArgs() { currentRecord = progress, totalRecords = meggerRecords.Count() });
            }


            // Only the client list is returned; sites, locations, assets and tests are reached
            // through each client's nested collections.
            return new PatDataset(clientDictionary.Values.ToList());
        }

        /// <summary>
        /// Returns false for blank or "SKIPPED" and true for "PASS" or "FAIL", all compared
        /// case-insensitively; any other text throws, which stops the import instead of silently
        /// dropping an unknown result.
        /// </summary>
        private static bool HasResult(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return false; //catch empty
            }
            else if(field.Equals("SKIPPED", StringComparison.InvariantCultureIgnoreCase)) {
                return false; //catch skipped
            }
            else if(field.Equals("PASS", StringComparison.InvariantCultureIgnoreCase) || field.Equals("FAIL", StringComparison.InvariantCultureIgnoreCase))
            {
                return true; // catch actual result
            }
            else
            {
                throw new ArgumentException("Unable to interpret result of '" + field + "'");
            }
        }

        /// <summary>
        /// Records a status of "P" or "F" with no result, limit or unit, for checks that produce no
        /// measurement.
        /// </summary>
        private static void AddTestDetailSimple(Test test, TestType testType, bool passed)
        {
            test.TestResults.Add(new TestResult() { Description = testType.ToString(), StatusId = passed ? "P" : "F" });
        }

        /// <summary>
        /// An empty passband becomes a null limit, so the result is stored without one; any other
        /// text must parse as a float.
        /// </summary>
        private static void AddTestDetail(Test test, TestType testType, bool passed, string result, string unit, string limitString, int stripUOM)
        {
            float? limit = limitString == "" ? (float?)null : float.Parse(limitString);
            AddTestDetail(test, testType, passed, result, unit, limit, stripUOM);
        }

        /// <summary>
        /// Removes stripUOM characters from the end of the measurement text, then normalises
        /// numeric values: "1.50xy" with stripUOM 2 becomes "1.50", which reformats to "1.5". The
        /// measurement must be at least stripUOM characters long, otherwise Substring throws.
        /// </summary>
        private static void AddTestDetail(Test test, TestType testType, bool passed, string result, string unit, float? limit, int stripUOM)
        {
            //Some results have units attached, some don't
            string strippedResult = "";
            string resultWithoutUnit = result.Substring(0, result.Length - stripUOM);

            float value;
            // Text that does not parse as a number after stripping, such as a range marker, is
            // stored as it is.
            if (float.TryParse(resultWithoutUnit, out value))
            {
                //If result is a zero in one format, it's a zero in all. Save with a single 0
                if (value == 0)
                {
                    strippedResult = "0";
                }
                else if (testType.ToString() == TestType.PAT410_Load.ToString())
                {
                    // VA also requires /1000
                    float scaledValue = float.Parse(resultWithoutUnit) / 1000f;
                    // The load measurement is divided by 1000 so it matches the KVa unit: "2300"
                    // becomes 2.3 and is stored as "2.3".
                    strippedResult = scaledValue.ToString("#.####");
                }
                else 
                {
                    float scaledValue = float.Parse(resultWithoutUnit);
                    // The "#.####" format rounds to four decimals, drops trailing zeros and omits
                    // a leading zero, so "0.50" is stored as ".5"; exact zeros are handled above
                    // so they never become an empty string.
                    strippedResult = scaledValue.ToString("#.####");
                }
            }
            else strippedResult = resultWithoutUnit;

            // Limits above 10 use default float formatting, so 20 gives "20", while limits of 10
            // or less get two decimals, so 0.1 gives "0.10" and 10 gives "10.00"; a null limit
            // stays null.
            test.TestResults.Add(new TestResult() { Description = testType.ToString(), StatusId = passed ? "P" : "F", Result = strippedResult, Limit = limit.HasValue ? (limit.Value > 10f ? limit.ToString() : limit.Value.ToString("0.00")) : null, Unit = unit });
        }

        /// <summary>
        /// Stores an information row with status "I" and the raw text as the result, with no unit
        /// stripping or numeric reformatting.
        /// </summary>
        private static void AddTestDetailInformation(Test test, TestType testType, string result, string unit)
        {
            string strippedResult = result;
            test.TestResults.Add(new TestResult() { Description = testType.ToString(), Result = strippedResult, Unit = unit, StatusId = "I" });
        }
    }
}
