/*
 * Reads a headerless CSV stream into a PatDataset with a single unnamed Client, treating every
 * record, including the first, as data. Each row is passed to ParseRow, which places an asset
 * under Site → Location by case-insensitive name and fills in its details. When the row has a last
 * test date, ParseRow also adds one Test with fixed result entries, after checking that the marker
 * columns hold exact texts. An exception from any row is wrapped with that row's number and ends
 * the parse. The date parser field holds a single format and is used for every row this instance
 * parses.
 */
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using ZenlaLix.Connect.Core.Formats.Vip;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace ZenlaLix.Connect.Core.Formats
{
    public class VipFormat : IFormat, IFileFormat
    {
        public string FileExtension => "csv";

        public string Fingerprint => "VipFormat";

        /// <summary>
        /// There is nothing to configure: any fingerprint other than this format's own is rejected.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != this.Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        public PatDataset ParseStream(
            Stream stream,
            EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            List<string[]> rows = new List<string[]>();
            using (StreamReader sr = new StreamReader(stream))
            {
                CsvConfiguration csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false };
                using (CsvReader cr = new CsvReader(sr, csvConfig))
                {
                    // No rows are skipped here, so any header line in the file would be parsed as
                    // data and would fail validation.
                    while (cr.Read())
                        rows.Add(cr.Context.Record.ToArray());
                }
            }

            // A single nameless client holds every site in the file.
            Client client = new Client();
            int rowCounter = 0;
            foreach (string[] row in rows)
            {
                try
                {
                    // The counter is incremented before parsing, so it is 1-based: a failure on
                    // the third row reports 3.
                    rowCounter++;
                    this.ParseRow(row, client);
                }
                catch (Exception e)
                {
                    // Every exception, including the FriendlyExceptions raised in ParseRow, is
                    // wrapped with the row number and kept as the inner exception. The first bad
                    // row therefore stops the whole parse.
                    throw new FriendlyException("Problem while reading row {0}.", rowCounter, e, LogLevel.Error);
                }
            }
            return new PatDataset(new[] { client });
        }

        void ParseRow(string[] row, Client client)
        {
            // Each column is read by its CsvColumn value used as an index. If a row is too short
            // for that index, the exception is reported through the row wrapper.
            string Field(CsvColumn col) => row[(int)col].Trim();

            string site = Field(CsvColumn.Site);
            string locationName = Field(CsvColumn.Location);
            string assetId = Field(CsvColumn.AssetId);
            Asset asset = GetOrAddAssetToHierarchy(client, site, locationName, !string.IsNullOrWhiteSpace(assetId) ? assetId : Field(CsvColumn.Description));
            asset.Description = Field(CsvColumn.Description);
            // Make and model are joined by a space and trimmed, so a missing model leaves no
            // trailing space. For example, "Acme" and "" give "Acme".
            asset.Make = $"{Field(CsvColumn.Make)} {Field(CsvColumn.Model)}".Trim();
            asset.SerialNumber = Field(CsvColumn.SerialNumber);
            string assetClassCode = Field(CsvColumn.Class);
            // A class of "*" or an empty value leaves ClassId unchanged. Any other value must be
            // an integer, or the row fails.
            if (!new[] { "*", "" }.Contains(assetClassCode))
                asset.ClassId = int.Parse(assetClassCode);
            // Non-empty voltage, amps and wattage values are joined with ", ". For example, "230",
            // "13" and "" give "230V, 13A".
            asset.Notes = string.Join(", ", new[] { AppendUnit(Field(CsvColumn.Voltage), "V"), AppendUnit(Field(CsvColumn.Amps), "A"), AppendUnit(Field(CsvColumn.Wattage), "W") }.Where(s => s.Length > 0));

            string testDateString = Field(CsvColumn.LastTestDate);
            // A row without a test date gets no Test. Result columns that are filled in anyway
            // raise an error rather than being dropped silently.
            if (string.IsNullOrWhiteSpace(testDateString))
            {
                foreach (CsvColumn otherTestColumn in new[]
                {
                    CsvColumn.OverallResult, CsvColumn.TestedBy, CsvColumn.EarthTestResult, CsvColumn.InsultationTestResult, CsvColumn.FuseTestResult,
                    CsvColumn.VisualTestResult
                })
                    if (!string.IsNullOrWhiteSpace(Field(otherTestColumn)))
                        throw new FriendlyException("Test date is empty but column {0} is not empty.", otherTestColumn, LogLevel.Warning);
            }
            else
            {
                Test test = new Test
                {
                    Date = this._dateTimeParser.Parse(testDateString, true),
                    Person = Field(CsvColumn.TestedBy),
                };
                asset.Tests.Add(test);

                // After the overall-result check, each marker column must equal its fixed text
                // exactly (case-sensitive, after trimming), or the row fails.
                if (!new[] { "PASS", "FAIL", "" }.Contains(Field(CsvColumn.OverallResult)))
                    throw new FriendlyException("Overall Result must be PASS, FAIL or empty.", LogLevel.Warning);
                foreach ((CsvColumn col, string val) in new[]
                {
                    (CsvColumn.EarthTestName, "EARTH"),
                    (CsvColumn.InsulationTest, "INSULATION >"),
                    (CsvColumn.FuseTest, "P-N FUSE OK"),
                    (CsvColumn.VisualTest, "VISUAL CHECK OK"),
                })
                    if (Field(col) != val)
                        throw new FriendlyException($"Column {col} must have value \"{val}\".", col, val, LogLevel.Warning);

                if (!string.IsNullOrWhiteSpace(Field(CsvColumn.OverallResult)))
                    test.TestResults.Add(new TestResult { Description = "Test", StatusId = Field(CsvColumn.OverallResult)[0].ToString() });
                // Earth and insulation readings are copied as raw text with status "I".
                test.TestResults.Add(new TestResult { Description = "Earth", Result = Field(CsvColumn.EarthTestResult), StatusId = "I" });
                test.TestResults.Add(new TestResult { Description = "Insulation", Result = Field(CsvColumn.InsultationTestResult), StatusId = "I" });
                string fuseTestResult;
                // The fuse answer becomes the Result text, while its status stays "I". The visual
                // answer, by contrast, sets the status itself to "P" or "F".
                switch (Field(CsvColumn.FuseTestResult))
                {
                    case "Y":
                        fuseTestResult = "Pass";
                        break;
                    case "N":
                        fuseTestResult = "Fail";
                        break;
                    default:
                        throw new FriendlyException("Fuse Test Result must be Y or N.", LogLevel.Warning);
                }
                test.TestResults.Add(new TestResult { Description = "Fuse", Result = fuseTestResult, StatusId = "I" });
                string visualTestStatusId;
                switch (Field(CsvColumn.VisualTestResult))
                {
                    case "Y":
                        visualTestStatusId = "P";
                        break;
                    case "N":
                        visualTestStatusId = "F";
                        break;
                    default:
                        throw new FriendlyException("Visual Test Result must be Y or N.", LogLevel.Warning);
                }
                test.TestResults.Add(new TestResult { Description = "Visual", StatusId = visualTestStatusId });
            }
        }

        /// <summary>
        /// There is no client level because the file maps to one client.
        /// </summary>
        static Asset GetOrAddAssetToHierarchy(Client client, string siteName, string locationName, string assetIdentifier)
        {
            Site site = GetOrCreateNode(client.Sites, siteName);
            Location location = GetOrCreateNode(site.Locations, locationName);
            Asset asset = GetOrCreateNode(location.Assets, assetIdentifier);
            return asset;
        }

        /// <summary>
        /// Matches names case-insensitively and creates the node only when none matches. The
        /// concrete type is picked by its simple name, because the constraint gives no constructor.
        /// </summary>
        static T GetOrCreateNode<T>(ICollection<T> items, string identifier) where T : IHierarchyNode
        {
            T item = items.SingleOrDefault(i => i.Identifier.ToLowerInvariant() == identifier.ToLowerInvariant());
            if (item is null)
            {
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

        private DateTimeParserHelper _dateTimeParser = new DateTimeParserHelper(new List<string> { "dd/MM/yyyy" });

        /// <summary>
        /// Empty or non-numeric values are returned unchanged, so "N/A" stays "N/A" while "240"
        /// with "V" becomes "240V".
        /// </summary>
        internal static string AppendUnit(string value, string postfix) => value.Length > 0 && double.TryParse(value, out double _) ? value + postfix : value;
    }
}
