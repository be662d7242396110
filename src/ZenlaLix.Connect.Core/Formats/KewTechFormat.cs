/*
 * Parses a line-oriented test download into a PatDataset holding one client keyed by an empty
 * name. Lines are read up to a "~" line or the end of the stream. Each line is then matched by its
 * leading text, and its fields are cut from fixed columns into a KewTechTestData accumulator. A
 * TEST NU line starts a new accumulator and hands the previous one to AddToHierarchy, and an END
 * OF line hands over the last one. AddToHierarchy reuses or creates site, location and asset
 * entries through dictionaries and attaches a Test with one result per recorded check. Any
 * unrecognised non-blank line, or a file without END OF, throws.
 */
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models.Kewtech;
using ZenlaLix.Dal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats
{
    public class KewTechFormat : IFormat
    {
        public string Fingerprint => "KewTechFormat";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            // Accepts only its own fingerprint; anything else throws.
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException("fingerprint");
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            var lines = new List<string>();
            // Disposing the reader also closes the caller's stream.
            using (var sr = new StreamReader(stream))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // A "~" line ends the data. Anything after it is ignored, including an END OF
                    // line, which then causes the missing-end error.
                    if (line == null || line == "~")
                    {
                        break;
                    }
                    lines.Add(line);
                }
            }
            // Lookups are keyed by site name, by site_location and by site_location_appno, so the
            // same asset number under two locations gives two assets.
            var clients = new Dictionary<string, Client>();
            var sites = new Dictionary<string, Site>();
            var locations = new Dictionary<string, Location>();
            var assets = new Dictionary<string, Asset>();

            // make a default, empty client
            var endOfDataFound = false;
            // All sites hang from this one client, which is returned even when no tests were read.
            var defaultClient = new Client();
            clients.Add("", defaultClient);

            // The first accumulator has no Number, so lines before the first TEST NU fill it, but
            // it is never flushed.
            KewTechTestData data = new KewTechTestData();
            int lineNumber = 0;
            foreach (string line in lines)
            {
                // Each prefix is cut at a fixed offset, so a matched line shorter than its offset
                // throws ArgumentOutOfRangeException.
                if (line.StartsWith("TEST NU"))
                {
                    if (data.Number != null) AddToHierarchy(clients, sites, locations, assets, data);
                    data = new KewTechTestData
                    {
                        Number = line.Substring(11).Trim(),
                    };
                }
                else if (line.StartsWith("DATE "))
                    data.Date = line.Substring(4).Trim();
                else if (line.StartsWith("APP NO "))
                    data.AppNo = line.Substring(6).Trim();
                else if (line.StartsWith("DESCRIP"))
                    data.Description = line.Substring(11).Trim();
                else if (line.StartsWith("LOCN "))
                    data.Location = line.Substring(4).Trim();
                else if (line.StartsWith("FREQUEN"))
                    data.Freq = line.Substring(9).Trim();
                else if (line.StartsWith("TEST MO"))
                    data.Mode = line.Substring(9).Trim();
                else if (line.StartsWith("VISUAL "))
                    data.VisualPass = line.Substring(17, 1);
                else if (line.StartsWith("EARTH C"))
                {
                    // EARTH C must be tested before EARTH, because it also matches that prefix.
                    // Earth current keeps its value in columns 13–16 and a one-character unit at
                    // column 17, where the other readings hold their status flag.
                    data.EarthCurrent = line.Substring(13, 4).Trim();
                    data.EarthCurrentUOM = line.Substring(17, 1);
                }
                else if (line.StartsWith("EARTH "))
                {
                    // Readings share one layout: the value ends at column 12, the unit is in
                    // columns 13–16 and the status letter is at 17, so the line needs at least 18
                    // characters. In "EARTH    0.08Ohm P" the value is 0.08, the unit Ohm and the
                    // status P.
                    data.Earth = line.Substring(5, 8).Trim();
                    data.EarthUOM = line.Substring(13, 4).Trim();
                    data.EarthPass = line.Substring(17, 1);
                }
                else if (line.StartsWith("FLASH "))
                {
                    data.Flash = line.Substring(5, 8).Trim();
                    data.FlashUOM = line.Substring(13, 4).Trim();
                    data.FlashPass = line.Substring(17, 1);
                }
                else if (line.StartsWith("LOAD "))
                {
                    // LOAD and LKGE values start at column 4, so the space after the prefix falls
                    // inside the trimmed value field.
                    data.Load = line.Substring(4, 9).Trim();
                    data.LoadUOM = line.Substring(13, 4).Trim();
                    data.LoadPass = line.Substring(17, 1);
                }
                else if (line.StartsWith("LKGE "))
                {
                    data.Lkge = line.Substring(4, 9).Trim();
                    data.LkgeUOM = line.Substring(13, 4).Trim();
                    data.LkgePass = line.Substring(17, 1);
                }
                else if (line.StartsWith("T.LEAK "))
                {
                    // The T.LEAK value field is seven characters, columns 6–12, which keeps the
                    // unit and status columns aligned.
                    data.TLeak = line.Substring(6, 7).Trim();
                    data.TLeakUOM = line.Substring(13, 4).Trim();
                    data.TLeakPass = line.Substring(17, 1);
                }
                else if (line.StartsWith("LEAD CO"))
                    data.LeadPass = line.Substring(17, 1);
                else if (line.StartsWith("TEXT "))
                    data.Text = line.Substring(4).Trim();
                else if (line.StartsWith("SITE "))
                    data.Site = line.Substring(4).Trim();
                else if (line.StartsWith("END OF "))
                {
                    if (data.Number != null) AddToHierarchy(clients, sites, locations, assets, data);
                    endOfDataFound = true;
                }
                else
                {
                    // Blank lines are skipped. INS lines take their value from columns 3–12 with
                    // the same unit and status columns. Any other line stops the parse, reporting
                    // its line index and up to 30 characters of its text.
                    if (line.Trim() != "")
                    {
                        if (line.StartsWith("INS "))
                        {
                            data.Ins = line.Substring(3, 10).Trim();
                            data.InsUOM = line.Substring(13, 4).Trim();
                            data.InsPass = line.Substring(17, 1);
                        }
                        else if (line.StartsWith("USER "))
                        {
                            data.User = line.Substring(4).Trim();
                        }
                        else
                        {
                            // don't know the column, don't read, throw exception
                            throw new System.Exception(string.Format("Line {0} could not be parsed. Text{1}: \"{2}\"", lineNumber, line.Length > 30 ? " starts" : "", line?.Substring(0, Math.Min(line.Length, 30))));
                        }
                    }
                }
                // The counter is incremented only after the error check, so the line index in that
                // error is zero-based. Progress counts lines against the number read before "~".
                lineNumber++;
                streamParseProgressEvent?.Invoke(this, new StreamParseProgressEventArgs { currentRecord = lineNumber, totalRecords = lines.Count });
            }

            // Without an END OF line, the last accumulated test is never added, so the whole file
            // is rejected.
            if (!endOfDataFound) throw new Exception("Missing END OF DATA row.");

            var list = clients.Values.ToList();
            return new PatDataset(list);
        }

        /// <summary>
        /// Reuses or creates site, location and asset entries and appends a Test to the asset. A
        /// new site forces a new location, and a new location forces a new asset. The record needs
        /// a SITE line, because a null key makes ContainsKey throw. A non-numeric FREQUEN value
        /// throws from int.Parse, while a missing one leaves the retest period null with its unit
        /// still set to months.
        /// </summary>
        private static void AddToHierarchy(Dictionary<string, Client> clients, Dictionary<string, Site> sites, Dictionary<string, Location> locations, Dictionary<string, Asset> assets, KewTechTestData data)
        {
            bool newSite = false;
            bool newLocation = false;

            if (!sites.ContainsKey(data.Site))
            {
                var site = new Site { Name = data.Site };
                sites.Add(data.Site, site);
                clients[""].Sites.Add(site);
                newSite = true;
            }

            if (newSite || !locations.ContainsKey(data.Site + "_" + data.Location))
            {
                var location = new Location { Name = data.Location };
                locations.Add(data.Site + "_" + data.Location, location);
                sites[data.Site].Locations.Add(location);
                newLocation = true;
            }

            if (newLocation || !assets.ContainsKey(data.Site + "_" + data.Location + "_" + data.AppNo))
            {
                var asset = new Asset
                {
                    AssetId = data.AppNo,
                    Description = data.Description ?? "",
                    RetestPeriod = (data.Freq != null ? int.Parse(data.Freq) : (int?)null),
                    RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months
                };
                assets.Add(data.Site + "_" + data.Location + "_" + data.AppNo, asset);
                locations[data.Site + "_" + data.Location].Assets.Add(asset);
            }

            string format;
            // Dates are told apart by length: 9 characters for dd-MMM-yy and 11 for dd-MMM-yyyy.
            // Any other length throws, and a record without a DATE line fails here with a null
            // reference.
            switch (data.Date.Length)
            {
                case 9:
                    format = "dd-MMM-yy";
                    break;
                case 11:
                    format = "dd-MMM-yyyy";
                    break;
                default:
                    throw new ArgumentException("Unrecognised date format in field testDate.");
            }
            var test = new Test { Date = DateTime.ParseExact(data.Date, format, CultureInfo.InvariantCulture), TestCode1 = data.Mode, Notes = data.Text, Person = data.User };
            assets[data.Site + "_" + data.Location + "_" + data.AppNo].Tests.Add(test);

            // A check adds a result only when its status flag was read and is not S. The earth
            // current is added as an information result just before the earth bond result, and
            // only when the earth flag is present.
            if (TestPresentAndNotSkipped(data.VisualPass)) AddTestDetailSimple(test, TestType.Visual, data.VisualPass);
            if (TestPresentAndNotSkipped(data.EarthPass))
            {
                AddTestDetailInformation(test, TestType.EarthCurrent, data.EarthCurrent, data.EarthCurrentUOM);
                AddTestDetail(test, TestType.Earth, data.EarthPass, data.Earth, data.EarthUOM);
            }
            if (TestPresentAndNotSkipped(data.InsPass)) AddTestDetail(test, TestType.Insulation, data.InsPass, data.Ins, data.InsUOM);
            if (TestPresentAndNotSkipped(data.FlashPass)) AddTestDetail(test, TestType.Flash, data.FlashPass, data.Flash, data.FlashUOM);
            if (TestPresentAndNotSkipped(data.LoadPass)) AddTestDetail(test, TestType.Load, data.LoadPass, data.Load, data.LoadUOM);
            if (TestPresentAndNotSkipped(data.LkgePass)) AddTestDetail(test, TestType.Leakage, data.LkgePass, data.Lkge, data.LkgeUOM);
            if (TestPresentAndNotSkipped(data.TLeakPass)) AddTestDetail(test, TestType.TouchLeakage, data.TLeakPass, data.TLeak, data.TLeakUOM);
            if (TestPresentAndNotSkipped(data.LeadPass)) AddTestDetailSimple(test, TestType.Polarity, data.LeadPass);
        }

        private static bool TestPresentAndNotSkipped(string statusCode) => statusCode != null && statusCode != "S";

        /// <summary>
        /// Any status other than P, including an empty one, is stored as F.
        /// </summary>
        private static void AddTestDetailSimple(Test test, TestType testType, string status)
        {
            test.TestResults.Add(new TestResult
            {
                Description = testType.ToString(),
                StatusId = status == "P" ? "P" : "F"
            });
        }

        /// <summary>
        /// Numeric results are normalised in the invariant culture. Zero becomes "0" because the
        /// "#.####" pattern prints nothing for it. Other values keep up to four decimals without
        /// trailing zeros or a leading zero, so "0.0500" becomes ".05" and "12.34567" becomes
        /// "12.3457". Text that does not parse is kept as read.
        /// </summary>
        private static void AddTestDetail(Test test, TestType testType, string status, string result, string unit)
        {
            string correctedResult = "";
            string rawResult = result;
            if (float.TryParse(rawResult, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatResult))
            {
                if (floatResult == 0)
                    correctedResult = "0";
                else
                    correctedResult = floatResult.ToString("#.####", CultureInfo.InvariantCulture);
            }
            else
                correctedResult = rawResult;
            test.TestResults.Add(new TestResult
            {
                Description = testType.ToString(),
                Result = correctedResult,
                Unit = unit,
                StatusId = status == "P" ? "P" : "F"
            });
        }

        /// <summary>
        /// Stores the reading unaltered with status I, whatever any flag says.
        /// </summary>
        private static void AddTestDetailInformation(Test test, TestType testType, string result, string unit)
        {
            string correctedResult = result;
            test.TestResults.Add(new TestResult
            {
                Description = testType.ToString(),
                Result = correctedResult,
                Unit = unit,
                StatusId = "I"
            });
        }
    }
}
