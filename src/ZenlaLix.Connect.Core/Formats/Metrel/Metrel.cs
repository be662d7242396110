using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenlaLix.Connect.Core.Models;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Formats.Metrel
{
    /// <summary>
    /// The records of Metrel's instrument data (rawInstrumentData_N.txt in a .padfx, or the tester's serial download) and their mapping to the hierarchy.
    /// </summary>
    public static class Metrel
    {
        public enum TextStreamType
        {
            /// <summary>A text file from a .padfx zip.</summary>
            FromCompressed,
            /// <summary>The tester's answers to MWH, MNU and MR1;n on its serial port.</summary>
            FromSerial,
        }

        /// <summary>
        /// How the text splits: records end with "SER"; a record's lines hold ';'-separated groups (A;... D;... F;...);
        /// the first record may be the header "I", one "NN;value" line each.
        /// </summary>
        public class TextParseSettings
        {
            /// <summary>
            /// Serial downloads end lines with a bare CR and zipped files with CRLF. Every
            /// separator below is built from NewLine, so an unknown stream type has to be rejected
            /// here.
            /// </summary>
            public TextParseSettings(TextStreamType streamType)
            {
                switch (streamType)
                {
                    case TextStreamType.FromCompressed:
                        NewLine = "\r\n";
                        break;
                    case TextStreamType.FromSerial:
                        NewLine = "\r";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(streamType));
                }

                // The newline is part of the separator, so each split piece starts at its own
                // first line. That is how "A;" and "I\r\n" can be tested with StartsWith.
                RecordSeparator = "SER" + NewLine;
                HeaderSeparator = NewLine;
                HeaderStartString = "I" + NewLine;
            }

            public string RecordSeparator { get; }
            public string HeaderStartString { get; }
            public string HeaderSeparator { get; }
            public string NewLine { get; }
        }

        /// <summary>
        /// One test record: its "A" line, "D" line and the groups after them.
        /// </summary>
        public class MetrelTest
        {
            public DateTime Date { get; set; }
            public string AssetId { get; set; }
            public string AssetDescription { get; set; }
            public string Location { get; set; }
            public int? ClassId { get; set; }
            public int? RetestPeriod { get; set; }
            public string OverallResult { get; set; }
            public string User { get; set; }
            public string TestInstrumentType { get; set; }
            public string TestInstrumentSerialNumber { get; set; }
            public List<TestDetail> TestDetails { get; set; }
            public List<string> Attachments { get; set; }

            public override string ToString() => AssetId;
        }

        public static class Mapper
        {
            private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
            private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

            /// <summary>
            /// One client and site (the instrument has neither), a location per test location, an asset per asset id.
            /// </summary>
            public static IList<Client> Map(IList<MetrelTest> metrelTests, IList<MetrelBaseFormat.Attachment> attachments)
            {
                var site = new Site();
                foreach (var locationTests in metrelTests.GroupBy(t => t.Location))
                {
                    // A blank location becomes a location with no name.
                    var location = new Location { Name = string.IsNullOrEmpty(locationTests.Key) ? null : locationTests.Key };
                    foreach (var assetTests in locationTests.GroupBy(t => t.AssetId))
                    {
                        var asset = new Asset { AssetId = assetTests.Key };
                        // Tests run oldest first. The newest test's description, class and retest
                        // period are the ones the asset keeps.
                        foreach (var metrelTest in assetTests.OrderBy(t => t.Date))
                            AddTest(asset, metrelTest, attachments);
                        location.Assets.Add(asset);
                    }

                    site.Locations.Add(location);
                }

                var client = new Client();
                client.Sites.Add(site);
                return new List<Client> { client };
            }

            private static void AddTest(Asset asset, MetrelTest metrelTest, IList<MetrelBaseFormat.Attachment> attachments)
            {
                asset.Description = metrelTest.AssetDescription;
                // A test without a class leaves the class from an earlier test in place.
                asset.ClassId = metrelTest.ClassId ?? asset.ClassId;
                if (metrelTest.RetestPeriod != null)
                {
                    asset.RetestPeriod = metrelTest.RetestPeriod;
                    // The instrument's retest period is already in months; ReadTestRecord derives
                    // it from the next inspection date.
                    asset.RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
                }

                var test = new Test
                {
                    Date = metrelTest.Date,
                    Person = metrelTest.User,
                    InstrumentType = metrelTest.TestInstrumentType,
                    InstrumentSerial = metrelTest.TestInstrumentSerialNumber,
                };

                foreach (var testDetail in metrelTest.TestDetails)
                    test.TestResults.Add(new TestResult
                    {
                        Description = testDetail.TestType,
                        Result = testDetail.Result,
                        Unit = testDetail.Unit,
                        StatusId = testDetail.Status.Id,
                        Limit = testDetail.Limit,
                    });

                // The instrument's own verdict; one it could not give is shown for checking.
                var overallKnown = metrelTest.OverallResult == TestStatus.Pass.Id || metrelTest.OverallResult == TestStatus.Fail.Id;
                // "P" and "F" become the row's status. Any other text, such as "Unknown - Check",
                // becomes the result of an Information row.
                test.TestResults.Add(new TestResult
                {
                    Description = "Overall",
                    StatusId = overallKnown ? metrelTest.OverallResult : TestStatus.Information.Id,
                    Result = overallKnown ? null : metrelTest.OverallResult,
                });

                // Attachments stays null when the record had no "AT" group.
                foreach (var fileName in metrelTest.Attachments ?? new List<string>())
                {
                    // Only the last path segment of the zip entry is compared, so a file in any
                    // folder of the zip matches. The first match wins.
                    var attachment = attachments.FirstOrDefault(a => Path.GetFileName(a.FileName) == fileName);
                    if (attachment == null)
                    {
                        logger.Warn("Couldn't find attachment {0}", fileName);
                        continue;
                    }

                    var bytes = attachment.Stream.ToArray();
                    // Only the first attachment with an image extension becomes the test image;
                    // the check ignores case. Later images and all other files go to Files.
                    if (test.Image == null && ImageExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
                        test.Image = bytes;
                    else
                        test.Files.Add(Dal.File.Create(fileName, bytes));
                }

                asset.Tests.Add(test);
            }
        }
    }
}
