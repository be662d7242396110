/*
 * Reads a headerless CSV stream into a PatDataset. The first two records are skipped, and the file
 * is rejected if the second record has fewer than 25 fields. Every later row is read into memory
 * first and then becomes one Test on an Asset. Each Asset sits in a Client → Site → Location →
 * Asset tree, which is built up across rows by case-insensitive name lookups. Fixed column
 * positions supply the test date and time, the result codes and the measurements. Positive
 * measurements become information-only results, with limits taken from the row's test type.
 */
using CsvHelper;
using CsvHelper.Configuration;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Connect.Core.Formats.Trio;

namespace ZenlaLix.Connect.Core.Formats
{
    public class TrioFormat : IFormat, IFileFormat
    {
        public string FileExtension => "csv";

        public string Fingerprint => "TrioFormat";

        /// <summary>
        /// There is nothing to configure: any fingerprint other than this format's own is rejected.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        public PatDataset ParseStream(
            Stream stream,
            EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            List<string[]> rows = new List<string[]>();
            // Disposing the StreamReader also disposes the caller's stream, so the stream cannot
            // be reused after parsing.
            using (StreamReader sr = new StreamReader(stream))
            {
                // With no header record, the two leading rows come back as plain records, which is
                // why they are skipped by hand below.
                CsvConfiguration csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false };
                using (CsvReader cr = new CsvReader(sr, csvConfig))
                {
                    cr.Read();
                    cr.Read(); // Skip first two rows.
                    // The width is taken from the second record, the last one skipped, because
                    // data rows are not measured. If there is no record, the null check gives 0,
                    // which then fails the 25-column check.
                    int fieldCount = cr.Context.Record?.Length ?? 0;
                    while (cr.Read())
                        rows.Add(cr.Context.Record.ToArray());
                    // This check runs only after every row has been read into the list.
                    if (fieldCount < 25)
                        throw new FriendlyException("Trio CSV file should have at least 25 columns", LogLevel.Warning);
                }
            }

            DateTimeParserHelper dateTimeParser = new DateTimeParserHelper(new List<string> { "d/M/yyyy", "dd/MM/yy", "dd-MM-yy" });

            // The list persists across rows, so rows that repeat a customer, site or location
            // reuse the same nodes instead of creating new ones.
            List<Client> clients = new List<Client>();
            foreach (string[] row in rows)
            {
                string customer = row[0].Trim();
                string site = row[1].Trim();
                string locationName = row[2].Trim();
                string person = row[3].Trim();
                // The date from column 5 (d/M/yyyy, dd/MM/yy or dd-MM-yy) is combined with the
                // time of day from column 6 (H:mm). For example, "3/7/2021" with "9:05" gives 3
                // July 2021 09:05.
                DateTime testDate = dateTimeParser.Parse(row[5], true).Add(DateTime.ParseExact(row[6].Trim(), "H:mm", CultureInfo.InvariantCulture).TimeOfDay);
                string description = row[7].Trim();
                // An asset id of "0" counts as no id, so the description becomes the asset's
                // identifier further down.
                string assetId = row[8].Trim() == "0" ? string.Empty : row[8].Trim();
                string visualCheckResult = row[9].Trim();
                string testTag = row[10].Trim();
                float earthBondCurrent = float.Parse(row[11].Trim());
                // The numeric test type code also supplies the limits attached to the measurements
                // added at the end of the loop.
                DeviceTestType testType = DeviceTestType.GetByCode(int.Parse(row[12].Trim()));
                TestStatus overallResult;
                // Only P, F and A are recognised. Any other code, including an empty one, throws
                // and aborts the whole parse.
                switch (row[13].Trim())
                {
                    case "P":
                        overallResult = TestStatus.Pass;
                        break;
                    case "F":
                        overallResult = TestStatus.Fail;
                        break;
                    case "A":
                        overallResult = TestStatus.Skip;
                        break;
                    default:
                        throw new NotImplementedException();
                }
                float insulationResistance = float.Parse(row[14].Trim());
                float testFuseSizeLoadingCurrent = float.Parse(row[15].Trim());
                float earthBondingResistance = float.Parse(row[16].Trim());
                float rcdTripTime0Deg = float.Parse(row[18].Trim());
                float rcdTripTime180Deg = float.Parse(row[19].Trim());
                string notes = row[20].Trim();
                string instrumentType = row[21];
                string instrumentSerial = row[22];
                // An empty value or "N/A" gives no retest period. Any other value must parse as an
                // integer, which is later stored as months.
                int? retestPeriod = string.IsNullOrEmpty(row[23]?.Trim()) || row[23]?.Trim() == "N/A" ? (int?)null : int.Parse(row[23]?.Trim());
                DateTime? nextTestDate = string.IsNullOrEmpty(row[24]?.Trim()) || row[24]?.Trim() == "N/A" ? (DateTime?)null : dateTimeParser.Parse(row[24]?.Trim(), true);
                string substituteItem = row.Length > 25 ? row[25] : null;

                // If two rows resolve to the same identifier (case-insensitively) in the same
                // location, they share one Asset. Each row adds its own Test, and the later row
                // overwrites the description and retest period.
                Asset asset = GetOrAddAssetToHierarchy(clients, customer, site, locationName, !string.IsNullOrWhiteSpace(assetId) ? assetId : description);
                asset.Description = description;
                asset.RetestPeriod = retestPeriod;
                // The unit is set only together with a period, so a null period never carries a
                // unit.
                asset.RetestPeriodUnitId = retestPeriod.HasValue ? (int?)RetestPeriodUnitEnum.Months : null;

                Test test = new Test
                {
                    Date = testDate,
                    Name = testType.ToString(),
                    TestTag = testTag,
                    Person = person,
                    Notes = notes,
                    InstrumentSerial = instrumentSerial,
                    InstrumentType = instrumentType,
                };
                asset.Tests.Add(test);

                // The overall electrical result is added for every row. Visual and measurement
                // results follow only when present.
                test.TestResults.Add(new TestResult { Description = "Electrical Test", StatusId = overallResult.Id });
                // "N" means no visual check was done, so no result is added. Otherwise the code
                // maps like the overall result, and the raw letter is kept as the Result.
                if (visualCheckResult != "N")
                {
                    string visualTcStatusId;
                    switch (visualCheckResult)
                    {
                        case "P":
                            visualTcStatusId = TestStatus.Pass.Id;
                            break;
                        case "F":
                            visualTcStatusId = TestStatus.Fail.Id;
                            break;
                        case "A":
                            visualTcStatusId = TestStatus.Skip.Id;
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                    test.TestResults.Add(new TestResult { Description = "Visual", StatusId = visualTcStatusId, Result = visualCheckResult });
                }
                // A measurement of zero or less is treated as not taken, so no result is added for
                // it. Earth bond current has neither a unit nor a limit.
                if (earthBondCurrent > 0) test.TestResults.Add(CreateTestResult("Earth Bond Current", earthBondCurrent, null, null));
                if (insulationResistance > 0) test.TestResults.Add(CreateTestResult("Insulation Resistance", insulationResistance, "MOhm", testType.LimitInsulationResistance));
                if (testFuseSizeLoadingCurrent > 0) test.TestResults.Add(CreateTestResult("Leakage Current", testFuseSizeLoadingCurrent, "mA", testType.LimitLeakageCurrent));
                if (earthBondingResistance > 0) test.TestResults.Add(CreateTestResult("Earth Resistance", earthBondingResistance, "Ohm", testType.LimitEarthContinuity));
                if (rcdTripTime0Deg > 0) test.TestResults.Add(CreateTestResult("Trip time RCD 0°", rcdTripTime0Deg, "ms", testType.LimitRcdTripTime));
                if (rcdTripTime180Deg > 0) test.TestResults.Add(CreateTestResult("Trip time RCD 180°", rcdTripTime180Deg, "ms", testType.LimitRcdTripTime));
            }
            return new PatDataset(clients);
        }

        /// <summary>
        /// The value is stored as text and marked Information, because pass or fail is carried by
        /// the overall "Electrical Test" result.
        /// </summary>
        static TestResult CreateTestResult(string description, float result, string unit, string limit)
        {
            return new TestResult
            {
                Description = description,
                Result = result.ToString(),
                Unit = unit,
                Limit = limit,
                StatusId = TestStatus.Information.Id,
            };
        }

        /// <summary>
        /// Each level is looked up only within its parent, so the same location name under two
        /// different sites gives two separate Location nodes.
        /// </summary>
        static Asset GetOrAddAssetToHierarchy(List<Client> clients, string clientName, string siteName, string locationName, string assetIdentifier)
        {
            Client client = GetOrCreateNode(clients, clientName);
            Site site = GetOrCreateNode(client.Sites, siteName);
            Location location = GetOrCreateNode(site.Locations, locationName);
            Asset asset = GetOrCreateNode(location.Assets, assetIdentifier);
            return asset;
        }

        /// <summary>
        /// Returns the matching node if it finds it, or creates one for you.
        /// </summary>
        static T GetOrCreateNode<T>(ICollection<T> items, string identifier) 
            where T : IHierarchyNode
        {
            // Names are matched case-insensitively, so "Kitchen" and "KITCHEN" resolve to one
            // node. SingleOrDefault would throw if two existing items matched, but this method
            // adds an item only when no match exists.
            T item = items.SingleOrDefault(i => i.Identifier.ToLowerInvariant() == identifier.ToLowerInvariant());
            if (item is null)
            {
                // The constraint only guarantees IHierarchyNode and offers no constructor, so the
                // concrete type is chosen by its simple name and cast through object. Any other
                // type throws.
                switch (typeof(T).Name)
                {
                    case "Client":
                        item = (T)(object)new Client { Name = identifier };
                        break;
                    case "Site":
                        item = (T)(object)new Site { Name = identifier };
                        break;
                    case "Location":
                        item = (T)(object)new Location { Name = identifier };
                        break;
                    case "Asset":
                        item = (T)(object)new Asset { AssetId = identifier };
                        break;
                    default:
                        throw new NotImplementedException();
                }
                items.Add(item);
            }
            return item;
        }
    }
}
