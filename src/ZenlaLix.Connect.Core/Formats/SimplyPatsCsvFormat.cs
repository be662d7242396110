/*
 * Parses a branded CSV export with a fixed preamble: a version cell, client details on the third
 * record, and a record that names the optional test columns, followed by one test per record. Each
 * test is attached to the client through HierarchyHelper, which creates or reuses job, asset,
 * location and site from the row's fields. Then class, retest periods, asset details and test
 * results are filled in from fixed columns. The row counter tracks the current record, and any
 * failure is rethrown as a FriendlyException naming that record. The branding selects the expected
 * header text and is part of the fingerprint.
 */
using Humanizer;
using ZenlaLix.Dal;
using System.Data.Common;
using System.IO;
using System.Linq;
using System;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Interfaces;
using CsvHelper;
using System.Text.RegularExpressions;
using ZenlaLix.Dal.Helpers;
using ZenlaLix.Dal.Exceptions;
using System.Collections.Generic;
using System.Reflection;
using ZenlaLix.Connect.Core.Tools;

namespace ZenlaLix.Connect.Core.Formats
{
    public class SimplyPatsCsvFormat : IFormat, IFileFormat
    {
        public string FileExtension => "csv";

        /// <summary>
        /// Set by the constructor or by ConfigureFromFingerprint; ParseStream throws for any value
        /// other than the two known brandings.
        /// </summary>
        public SimplyPatsBrandingEnum Branding { get; set; }

        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public SimplyPatsCsvFormat() { }

        public SimplyPatsCsvFormat(SimplyPatsBrandingEnum branding)
        {
            Branding = branding;
        }

        /// <summary>
        /// For example, the KewTech branding gives "SimplyPatsCsvFormat:KewTech".
        /// </summary>
        public string Fingerprint => $"{nameof(SimplyPatsCsvFormat)}:{Branding}";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            // Parse fingerprint
            var match = Regex.Match(fingerprint, $@"{nameof(SimplyPatsCsvFormat)}:(?<Branding>[\w]+)");
            if (!match.Success)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));

            var success = Enum.TryParse<SimplyPatsBrandingEnum>(match.Groups["Branding"].Value, out var parsedBranding);
            if (!success)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));

            // Branding is already overwritten here even if the final comparison below then throws.
            Branding = parsedBranding;

            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            var clients = new List<Client>();

            var client = new Client();
            clients.Add(client);

            using (var sr = new StreamReader(stream))
            using (var csvReader = new CsvHelper.CsvReader(sr, new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture) { HasHeaderRecord = false }))
            {
                // The 1-based number of the current record, used only in error messages.
                var row = 1;
                try
                {
                    // A1 should be "SimplyPats App Version"
                    csvReader.Read();
                    string expectedVersionString;
                    switch (Branding)
                    {
                        case SimplyPatsBrandingEnum.SimplyPats:
                            expectedVersionString = "SimplyPats App Version";
                            break;
                        case SimplyPatsBrandingEnum.KewTech:
                            expectedVersionString = "Kewtech App Version";
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(Branding));
                    }

                    // The comparison is exact and case-sensitive.
                    if (csvReader.GetField<string>(0) != expectedVersionString)
                        throw new FriendlyException("Cell A1 must be \"{0}\".", expectedVersionString, LogLevel.Error);
                    var version = csvReader.GetField<string>(1);

                    // Then name, address, contact details, etc
                    row++;
                    csvReader.Read();
                    row++;
                    csvReader.Read();

                    // The second record is skipped; client details come from the third.
                    client.Name = csvReader.GetField<string>(0);
                    // The name parts are joined in the order columns 1, 3, 2, and the outer spaces
                    // are trimmed when parts are empty.
                    client.ContactName = (csvReader.GetField<string>(1) + " " + csvReader.GetField<string>(3) + " " + csvReader.GetField<string>(2)).Trim();
                    // Each extra address part adds a leading space that TrimEnd removes when the
                    // part is empty, so "1 High St", "", "Town" gives "1 High St Town" with no
                    // double space.
                    client.Address =
                        csvReader.GetField<string>(4) +
                        $" {csvReader.GetField<string>(5)}".TrimEnd() +
                        $" {csvReader.GetField<string>(6)}".TrimEnd() +
                        $" {csvReader.GetField<string>(7)}".TrimEnd() +
                        $" {csvReader.GetField<string>(8)}".TrimEnd() +
                        $" {csvReader.GetField<string>(9)}".TrimEnd();
                        ;
                    client.Phone = csvReader.GetField<string>(10);
                    client.Mobile = csvReader.GetField<string>(11);
                    client.Email = csvReader.GetField<string>(12);

                    // Then there should be an empty line
                    row++;
                    csvReader.Read();


                    // Columns 40–46 of this fourth record supply the descriptions for the optional
                    // tests. TryGetField leaves an entry null where the record has no such column,
                    // and that test is then skipped on every row.
                    var optionals = new string[48];
                    for (int i = 0; i < optionals.Length; i++)
                        csvReader.TryGetField(i, out optionals[i]);


                    // Then the headers
                    row++;
                    // Every record from here to the end is parsed as a test row.
                    while (csvReader.Read())
                    {
                        // Hierarchy fields
                        var site = csvReader.GetField<string>(5);
                        var locationName = csvReader.GetField<string>(6);
                        var jobNumber = csvReader.GetField<string>(1);
                        var assetNumber = csvReader.GetField<string>(2);

                        var test = new Test
                        {
                            Date = DateTime.ParseExact(csvReader.GetField<string>(3), "dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture),
                            Person = csvReader.GetField<string>(8),
                            Notes = (csvReader.GetField<string>(9) + "\n" + csvReader.GetField<string>(18) + "\n" + csvReader.GetField<string>(19)).Trim(),
                            InstrumentSerial = csvReader.GetField<string>(12),
                            Name = csvReader.GetField<string>(20)
                        };

                        // Create hierarchy.
                        HierarchyHelper.AddTestToHierarchy(client, test, jobNumber, assetNumber, locationName, site);

                        // Get asset from test
                        var asset = test.Asset;

                        // Class
                        string classStr = csvReader.GetField<string>(7).Trim();
                        switch (classStr)
                        {
                            case "I":
                                asset.ClassId = 1;
                                break;
                            case "II":
                                asset.ClassId = 2;
                                break;
                            default:
                                throw new FriendlyException("Unknown asset class on row {0}. Asset class was \"{1}\".", row, classStr, LogLevel.Warn);
                        }

                        // Retest
                        var retestPeriod = csvReader.GetField<float>(10);
                        // Periods under one month are converted to whole weeks at four weeks per
                        // month, so 0.5 becomes 2 weeks. Larger values are truncated to whole
                        // months, so 12.7 becomes 12.
                        if (retestPeriod < 1)
                        {
                            // Less than 1 month, measured in weeks
                            asset.RetestPeriod = (int)(retestPeriod * 4);
                            asset.RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Weeks;
                        }
                        else
                        {
                            asset.RetestPeriod = (int)retestPeriod;
                            asset.RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
                        }

                        // Visual Retest
                        var visualRetestPeriod = csvReader.GetField<float>(11);
                        if (visualRetestPeriod < 1)
                        {
                            // Less than 1 month, measured in weeks
                            asset.RetestPeriodVisual = (int)(visualRetestPeriod * 4);
                            asset.RetestPeriodVisualUnitId = (int)RetestPeriodUnitEnum.Weeks;
                        }
                        else
                        {
                            asset.RetestPeriodVisual = (int)visualRetestPeriod;
                            asset.RetestPeriodVisualUnitId = (int)RetestPeriodUnitEnum.Months;
                        }

                        // Details
                        asset.Make = (csvReader.GetField<string>(13) + " " + csvReader.GetField<string>(14)).Trim();
                        asset.SerialNumber = csvReader.GetField<string>(15);
                        var fuse = csvReader.GetField<string>(16);
                        // Blank or "NA" leaves the fuse unset. Any other value must parse as an
                        // int, or the row fails.
                        if (!string.IsNullOrWhiteSpace(fuse) && fuse != "NA")
                            asset.Fuse = csvReader.GetField<int>(16); ;

                        // Test Results
                        // Visual
                        AddSimpleTest(22, csvReader, test, "Visual Test");

                        // Polarity
                        AddSimpleTest(23, csvReader, test, "Polarity");

                        // Earth Continuity
                        AddLimitResultTest(24, csvReader, test, "Continuity", "Ohm"); // Earth Continuity

                        // Insulation
                        AddLimitResultTest(27, csvReader, test, "Insulation", "MOhm"); // insulation

                        // Leakage
                        AddLimitResultTest(30, csvReader, test, "Leakage", "mA"); // leakage

                        // RCD Rating
                        var rcdRating = csvReader.GetField(33);
                        if (!string.IsNullOrWhiteSpace(rcdRating))
                        {
                            // The rating is informational, so its status is "I" instead of pass or
                            // fail.
                            test.TestResults.Add(new TestResult
                            {
                                Description = "RCD Rating",
                                StatusId = "I",
                                Result = rcdRating,
                                Unit = "mA"
                            });
                        }

                        // RCD Delta T x1
                        AddLimitResultTest(34, csvReader, test, "RCD X1 Current", "delta T mS");

                        // RCD Delta T x5
                        AddLimitResultTest(37, csvReader, test, $"RCD X5 Current", "delta T mS");

                        // Only columns 40 to 46 are checked for optional tests.
                        for (int i = 40; i < 47; i++)
                        {
                            var optional = optionals[i];
                            if (optional == null) continue;
                            AddSimpleTest(i, csvReader, test, optional);
                        }

                        row++;
                    }
                }
                catch (Exception e)
                {
                    // Any failure is wrapped with the current record number, including
                    // FriendlyExceptions thrown above.
                    throw new FriendlyException("Error when reading line {0}.", row, e, LogLevel.Error);
                }

            }

            return new PatDataset(clients); ;
        }

        /// <summary>
        /// Skipped tests ("S") add no result; "P" and "F" add a status-only result.
        /// </summary>
        static private void AddSimpleTest(int col, CsvReader csvReader, Test test, string testDescription)
        {
            var field = GetTestStatusId(csvReader, col, testDescription);
            if (field != "S")
            {
                test.TestResults.Add(new TestResult { Description = testDescription, StatusId = field });
            }
        }
        /// <summary>
        /// Each limited test spans three columns: limit, result, then status. For example,
        /// continuity at 24 reads its limit from 24, its result from 25 and its status from 26.
        /// </summary>
        static private void AddLimitResultTest(int firstCol, CsvReader csvReader, Test test, string testDescription, string unit)
        {
            var field = GetTestStatusId(csvReader, firstCol + 2, testDescription);
            if (field != "S")
            {
                test.TestResults.Add(new TestResult
                {
                    Description = testDescription,
                    StatusId = field,
                    Limit = csvReader.GetField(firstCol),
                    Result = csvReader.GetField(firstCol + 1),
                    Unit = unit
                });
            }
        }
        /// <summary>
        /// Only "Fail", "Pass" and "Skip" are accepted, case-sensitively. The first letter is
        /// returned, so "Pass" becomes "P".
        /// </summary>
        static private string GetTestStatusId(CsvReader csvReader, int col, string testDescription)
        {
            var field = csvReader.GetField(col);
            var acceptedValues = new List<string> { "Fail", "Pass", "Skip" };
            if (!acceptedValues.Contains(field))
            {
                var acceptedValuesList = string.Join(", ", acceptedValues);
                throw new FriendlyException("Unrecognised status \"{0}\" for test \"{1}\" in column {2}. Must be one of: {3}.", new object[] { field, testDescription, col, acceptedValuesList }, null, LogLevel.Error);
            }
            return field.Substring(0, 1);
        }
    }
}
