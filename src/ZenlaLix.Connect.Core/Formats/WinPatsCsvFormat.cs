/*
 * Reads a comma-separated export with a header row into a PatDataset, one test per data row. Each
 * row's columns are fetched by header name, and rows whose lead columns are blank are skipped. The
 * customer, site, location, barcode and description go to HierarchyHelper with a new Test. The
 * asset's make, retest interval, serial number and notes are then set through test.Asset. Any
 * failure in a row is rethrown as a FriendlyException carrying the data row number.
 */
using CsvHelper;
using CsvHelper.Configuration;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Helpers;
using ZenlaLix.Dal.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenlaLix.Connect.Core.Formats
{
    public class WinPatsCsvFormat : IFileFormat, IFormat
    {
        #region IFileFormat implementation

        public string Fingerprint => "WinPatsCsvFormat";

        public string FileExtension => "csf";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            // Accepts only its own fingerprint; anything else throws.
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException("fingerprint");
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            var clients = new List<Client>();
            using (var csv = new CsvReader(new StreamReader(stream), CultureInfo.InvariantCulture))
            {
                int row = 0;
                csv.Configuration.HasHeaderRecord = true;
                // The header must be read before GetField can look up columns by name. Every
                // column requested below must be present in it, or GetField throws.
                csv.Read();
                csv.ReadHeader();
                while (csv.Read())
                {
                    // Data rows are counted from 1, and the count rises before the blank-row
                    // check, so skipped rows still count toward the number in error messages.
                    row++;
                    try
                    {

                        var custName = csv.GetField("Customer");
                        var siteName = csv.GetField("Site");
                        var locName = csv.GetField("Location");
                        var subLocName = csv.GetField("SubLocation");
                        var eqCategoryName = csv.GetField("Equipment Category");
                        var qrCodeId = csv.GetField("Barcode");
                        var mfr = csv.GetField("Make");
                        var model = csv.GetField("Model");
                        var desc = csv.GetField("Description");
                        var assetNo = csv.GetField("Asset No");
                        var serialNo = csv.GetField("Serial No");
                        var status = csv.GetField("Current Status");
                        var testDate = csv.GetField("Last Test Date");
                        var frequency = csv.GetField("Frequency");
                        var testDue = csv.GetField("Test Due");
                        var testSeq = csv.GetField("Test Sequence");
                        var comments = csv.GetField("Comments");
                        var user = csv.GetField("User");

                        if (string.IsNullOrWhiteSpace(custName) && string.IsNullOrWhiteSpace(siteName) && string.IsNullOrWhiteSpace(locName) && string.IsNullOrWhiteSpace(assetNo)) // if lead columns are blank, assume it's a blank row
                            continue;
                        // combine desc and equip category?
                        string assDesc = string.IsNullOrWhiteSpace(eqCategoryName) ? desc : desc + " [" + eqCategoryName + "]";
                        // now add the asset and add to the dataset, same as all places
                        var test = new Test();
                        // The asset fields below are written through test.Asset, which is read
                        // only after this call.
                        HierarchyHelper.AddTestToHierarchy(clients, test, qrCodeId, assDesc, locName, siteName, custName);
                        var asset = test.Asset;
                        // Make and model are joined by a space; trimming drops that space when
                        // either part is empty.
                        asset.Make = (mfr + " " + model).Trim();

                        // the test
                        test.Date = DateTime.ParseExact(testDate, "d/M/yyyy", CultureInfo.InvariantCulture);
                        // The test date above must be day first, with one or two digits for day
                        // and month and a four-digit year.
                        ParseFrequency(frequency, out var retestUnit, out var retestPeriod);
                        asset.RetestPeriod = retestPeriod;
                        asset.RetestPeriodUnitId = retestUnit;
                        test.TestResults.Add(new TestResult
                        {
                            Description = testSeq,
                            StatusId = TestStatus.Parse(status)
                        });
                        // The literal text null, in any letter case, means no value here and in
                        // the serial and asset number columns.
                        test.Notes = comments.ToLowerInvariant() == "null" ? null : comments;
                        test.Person = user;


                        // Asset
                        asset.SerialNumber = serialNo.ToLowerInvariant() == "null" ? null : serialNo;
                        // Only the exact text NA suppresses the sublocation note; this check is
                        // case-sensitive, unlike the null checks.
                        string sublocNote = subLocName == "NA" ? "" : "Sublocation: " + subLocName + ".";
                        string assetIdNote = assetNo.ToLowerInvariant() == "null" ? "" : "Asset No: " + assetNo ;
                        // When both notes exist they are joined by a line break, so "Sublocation:
                        // Bay 2." and "Asset No: 17" become two lines. Otherwise the non-empty one
                        // is used alone.
                        asset.Notes = string.IsNullOrWhiteSpace(sublocNote) || string.IsNullOrWhiteSpace(assetIdNote) ? sublocNote + assetIdNote : (sublocNote + "\r\n" + assetIdNote).Trim();
                    }
                    catch (Exception ex)
                    {
                        // Every exception from the row, including those from ParseFrequency, is
                        // wrapped with the row number.
                        throw new FriendlyException("Error when reading line {0}.", row, ex, LogLevel.Info);
                    }
                }
            }
            return new PatDataset(clients);
        }


        #endregion
        
        /// <summary>
        /// The first run of digits is the quantity, and the first character left after removing all
        /// digits is the unit. "2Y" gives 24 months, "6m" gives 6 months and "4W" gives 4 weeks. A
        /// value with no digits makes int.Parse throw, and digits alone make First throw. A space
        /// before the unit, as in "12 M", selects the default case and throws.
        /// </summary>
        private static void ParseFrequency(string frequency, out int retestPeriodUnitId, out int retestPeriod)
        {
            // Frequency
            int quantity = int.Parse(Regex.Match(frequency, @"\d+").Value);
            string unitLetter = Regex.Replace(frequency, @"\d+", "").First().ToString();
            switch (unitLetter.ToLowerInvariant())
            {
                case "y":
                    retestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
                    retestPeriod = 12 * quantity;
                    break;
                case "m":
                    retestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
                    retestPeriod = quantity;
                    break;
                case "w":
                    retestPeriodUnitId = (int)RetestPeriodUnitEnum.Weeks;
                    retestPeriod = quantity;
                    break;
                default:
                    throw new FriendlyException("Unrecognised retest interval unit. Value was \"{0}\".", unitLetter, LogLevel.Warn);
            }
        }
    }
}
