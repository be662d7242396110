/*
 * Converts between flat Seaward test rows and the Client, Site, Location, Asset and Test tree.
 * Importing groups rows by site, location and asset id under one client, then copies each row's
 * test, asset details, results and any repair onto its asset. Exporting walks every asset and
 * writes one row describing its latest test. Both directions share conventions, such as the
 * "Unknown" test name and Months as the default retest unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Models.Seaward
{
    public static class Mapper
    {
        public static IList<Client> Map(IList<SeawardTest> seawardTests)
        {
            // All imported rows go under one client with no other fields set, returned as a
            // one-item list.
            var tempClient = new Client { Sites = new List<Site>() };
            // Distinct keeps first-seen order, so sites, locations and assets follow the order of
            // the input rows.
            foreach (var siteName in seawardTests.Select(t => t.Site).Distinct())
            {
                // Grouping uses the raw name, so rows with an empty site and rows with a null site
                // become two sites, both named null. Locations behave the same way.
                var tempSite = new Site
                {
                    Name = string.IsNullOrEmpty(siteName) ? null : siteName,
                    Locations = new List<Location>()
                };
                foreach (var locationName in seawardTests.Where(t => t.Site == siteName).Select(t => t.Location).Distinct())
                {
                    var tempLocation = new Location
                    {
                        Name = string.IsNullOrEmpty(locationName) ? null : locationName,
                        Assets = new List<Asset>()
                    };
                    foreach (var assetID in seawardTests.Where(t => t.Site == siteName && t.Location == locationName).Select(a => a.AssetId).Distinct())
                    {
                        var tempAsset = new Asset
                        {
                            AssetId = assetID,
                            Tests = new List<Test>()
                        };
                        // SeawardTest does not override equality, so Distinct here only drops the
                        // same object listed twice.
                        foreach (var seawardTest in seawardTests.Where(t => t.Site == siteName && t.Location == locationName && t.AssetId == assetID).Distinct())
                            AddSeawardTestDataToAsset(tempAsset, seawardTest);

                        tempLocation.Assets.Add(tempAsset);
                    }

                    tempSite.Locations.Add(tempLocation);
                }
                tempClient.Sites.Add(tempSite);
            }

            return new List<Client> { tempClient };
        }

        /// <summary>
        /// Matches runs of control characters other than carriage return, line feed and tab, using
        /// .NET character class subtraction.
        /// </summary>
        private static readonly Regex _unicodeControlCharsRegex = new Regex(@"[\p{Cc}-[\r\n\t]]+");
        /// <summary>
        /// Matches trailing carriage returns, line feeds and spaces but not tabs, so a description
        /// ending in a space then CRLF loses all three.
        /// </summary>
        private static readonly Regex _trailingWhitespaceRegex = new Regex(@"[\r\n ]*$");

        /// <summary>
        /// Asset-level fields are overwritten by every row for the asset, so when there are several
        /// rows the last one processed wins.
        /// </summary>
        private static void AddSeawardTestDataToAsset(Asset asset, SeawardTest seawardTest)
        {
            var newTest = Test.Empty();
            newTest.InstrumentType = seawardTest.TestInstrumentType;
            newTest.InstrumentSerial = seawardTest.TestInstrumentSerialNumber;
            newTest.Date = seawardTest.Date;
            newTest.Notes = seawardTest.Notes;
            newTest.Person = seawardTest.Person;
            newTest.TestResults = new List<TestResult>();
            newTest.TestCode1 = seawardTest.TestCode1;
            newTest.TestCode2 = seawardTest.TestCode2;
            newTest.Name = seawardTest.TestName == null ? null : _unicodeControlCharsRegex.Replace(seawardTest.TestName, string.Empty);
            asset.Description = seawardTest.Description == null ? null : _trailingWhitespaceRegex.Replace(seawardTest.Description, string.Empty);
            asset.Make = seawardTest.Make;
            asset.Model = seawardTest.Model;
            asset.SerialNumber = seawardTest.SerialNumber;
            asset.RetestPeriod = seawardTest.RetestIntervalFull.Number;
            asset.RetestPeriodUnitId = (int) seawardTest.RetestIntervalFull.Unit;
            asset.RetestPeriodVisual = seawardTest.RetestIntervalVisual.Number;
            // The visual unit is stored only when a visual interval number exists; otherwise it
            // stays null.
            asset.RetestPeriodVisualUnitId =
                seawardTest.RetestIntervalVisual.Number != null
                    ? (int?) seawardTest.RetestIntervalVisual.Unit
                    : null;
            asset.TestSequence = seawardTest.TestSequence;

            // Built when either code is present and shared by every result of this row for the
            // limit lookup. With neither code it is null.
            Testcode testCode = seawardTest.TestCode1 != null || seawardTest.TestCode2 != null
                ? new Testcode(seawardTest.TestCode1, seawardTest.TestCode2)
                : null;
            
            foreach (var testDetail in seawardTest.TestDetails)
            {
                var testResult = new TestResult
                {
                    Description = testDetail.TestType,
                    Result = testDetail.Result,
                    Unit = testDetail.Unit,
                    StatusId = testDetail.Status.Id,
                    Limit = Testcode.GetLimit(testDetail.TestType, testCode),
                };

                newTest.TestResults.Add(testResult);
            }

            // A dated test is always kept. A dateless one is kept, dated today with a warning,
            // only if it has results, a person, a test code or a real name. "Unknown" is the name
            // export writes for an asset with no test, so such rows are dropped rather than turned
            // into empty tests.
            if (newTest.Date != default(DateTime))
                asset.Tests.Add(newTest);
            else if (newTest.TestResults.Any() || !string.IsNullOrEmpty(newTest.Person) ||
                     !string.IsNullOrEmpty(newTest.TestCode1) || !string.IsNullOrEmpty(newTest.TestCode2) ||
                     ((!string.IsNullOrEmpty(newTest.Name)) && (newTest.Name != "Unknown")))
            {
                LogManager.GetCurrentClassLogger().Warn("Imported test has no date, setting to today");
                newTest.Date = DateTime.Today;
                asset.Tests.Add(newTest);
            }

            // This repair branch runs even when the test itself was dropped above.
            var lastRepairTest = newTest.TestResults.LastOrDefault(r => r.StatusId == "R");
            if (!string.IsNullOrEmpty(seawardTest.Repair) || lastRepairTest != null)
            {
                // Cost is set only when the last repair result parses as a decimal in the current
                // culture and its unit is one of the listed currencies. For example, result
                // "12.50" with unit "£" gives 12.50, while "12.50" with unit "V" gives null.
                decimal? cost =
                    lastRepairTest != null &&
                    decimal.TryParse(lastRepairTest.Result, out var result) &&
                    (new[] {"$", "£", "€", "¥", "CHF"}).Contains(lastRepairTest.Unit)
                        ? result
                        : (decimal?) null;
                // Blank parts are dropped before joining with CRLF. With no repair result the
                // third part is a single space, so only the Repair text remains.
                var repairString = new[]
                {
                    seawardTest.Repair, lastRepairTest?.Description,
                    lastRepairTest?.Result + " " + lastRepairTest?.Unit
                }.Where(i => !string.IsNullOrWhiteSpace(i));
                asset.Repairs.Add(new Repair
                {
                    Date = seawardTest.Date,
                    Person = seawardTest.Person,
                    Notes = string.Join("\r\n", repairString),
                    Cost = cost
                });
            }
        }

        /// <summary>
        /// Walks every client, site, location and asset; an asset with no tests still produces a
        /// row.
        /// </summary>
        public static IList<SeawardTest> Map(IList<Client> clients)
        {
            var seawardTests = new List<SeawardTest>();
            foreach (var site in clients.SelectMany(c => c.Sites))
            {
                foreach (var location in site.Locations)
                {
                    foreach (var asset in location.Assets)
                    {
                        // Values come from the latest test, with fallbacks: the date falls back to
                        // the asset's creation date, the name to "Unknown", and blank notes to the
                        // asset's notes. A missing period becomes 0 and a missing unit becomes
                        // Months, with the visual unit trying the full unit first. TestDetails and
                        // Repair are left unset.
                        seawardTests.Add(new SeawardTest
                        {
                            Location = location.Name,
                            Site = site.Name,
                            AssetId = asset.AssetId,
                            Description = asset.Description,
                            Make = asset.Make,
                            Model = asset.Model,
                            SerialNumber = asset.SerialNumber,
                            RetestIntervalFull = new RetestInterval(asset.RetestPeriod ?? 0, (RetestPeriodUnitEnum)(asset.RetestPeriodUnitId ?? (int)RetestPeriodUnitEnum.Months)),
                            RetestIntervalVisual = new RetestInterval(asset.RetestPeriodVisual ?? 0, (RetestPeriodUnitEnum)(asset.RetestPeriodVisualUnitId ?? asset.RetestPeriodUnitId ?? (int)RetestPeriodUnitEnum.Months)),
                            Date = asset.LatestTest?.Date ?? asset.CreatedDate,
                            Person = asset.LatestTest?.Person,
                            TestName = asset.LatestTest?.Name ?? "Unknown",
                            TestSequence = asset.TestSequence,
                            TestCode1 = asset.LatestTest?.TestCode1,
                            TestCode2 = asset.LatestTest?.TestCode2,
                            Notes = string.IsNullOrWhiteSpace(asset.LatestTest?.Notes) ? asset.Notes : asset.LatestTest?.Notes
                        });
                    }
                }
            }

            return seawardTests;
        }
    }

}
