/*
 * Turns a zipped instrument export into a PatDataset. ParseStream buffers the input, and
 * TryExtract sorts the zip entries into raw text streams (names matching rawInstrumentData_N.txt)
 * and other files kept as attachments. Each text stream is split into records: an optional first
 * header record supplies the device name and user, and each record starting with "A;" becomes a
 * MetrelTest through ReadTestRecord, whose "F" groups are expanded by TestDetailFromFGroup. All
 * tests and attachments are then passed to Mapper.Map. Subclasses can override ParseStream,
 * TryExtract and StreamType, and can set DeviceNameDefault.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;
using static ZenlaLix.Connect.Core.Formats.Metrel.Metrel;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using TestStatus = ZenlaLix.Dal.TestStatus;

namespace ZenlaLix.Connect.Core.Formats.Metrel
{
    public abstract class MetrelBaseFormat
    {
        /// <summary>
        /// Matches a low surrogate with no high surrogate before it, a high surrogate with no low
        /// surrogate after it, C0 controls except tab, LF and CR, DEL and the C1 range, U+FEFF,
        /// U+FFFE and U+FFFF.
        /// </summary>
        private static readonly Regex _invalidXMLChars = new Regex(
            @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]" +
            @"|[\uD800-\uDBFF](?![\uDC00-\uDFFF])" +
            @"|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]");


        /// <summary>
        /// Throws FriendlyException both when the input is not a zip (TryExtract returns null) and
        /// when it is a zip with no matching text entries (empty list). Any parse exception from a
        /// text stream propagates unchanged.
        /// </summary>
        public virtual PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // The input is buffered so that the zip check and ZipInputStream can both read it from
            // position 0, whatever kind of stream the caller passes.
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Position = 0;

            IList<Attachment> attachments;
            var textStreams = TryExtract(memoryStream, out attachments);
            if (textStreams == null || textStreams.Count <= 0)
                throw new FriendlyException(
                    "Padfx file contains no readable data",
                    LogLevel.Error);

            var tests = new List<MetrelTest>();
            // One settings object, built from the overridable StreamType, supplies the separators
            // for every text stream in the archive.
            TextParseSettings settings = new TextParseSettings(StreamType);
            foreach (var textStream in textStreams)
                tests.AddRange(ParseTextStream(textStream, settings, streamParseProgressEvent));
            var clients = Mapper.Map(tests, attachments);
            return new PatDataset(clients);
        }

        /// <summary>
        /// Tests from every stream share one running recordNum only within this call, so progress
        /// restarts at 1 for each text stream. currentRecord counts only "A;" records, but
        /// totalRecords counts every split record, header included, so the last event can report
        /// fewer than the total.
        /// </summary>
        private List<MetrelTest> ParseTextStream(Stream textStream, TextParseSettings textParseSettings,
            EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            var allTests = new List<MetrelTest>(); //can be empty

            textStream.Position = 0;
            string fileText;
            // Disposing the StreamReader also closes textStream, so the extracted stream cannot be
            // reread afterwards.
            using (var reader = new StreamReader(textStream)) fileText = reader.ReadToEnd();
            var records = fileText.Split(new[] {textParseSettings.RecordSeparator}, StringSplitOptions.None).ToList();

            // Split always returns at least one element, so records[0] exists even for empty text.
            // Without a header line, headers stays null.
            var headers = records[0].StartsWith(textParseSettings.HeaderStartString)
                ? ParseHeader(textParseSettings.HeaderSeparator, records[0])
                : null;

            // If a header is present but lacks key "02" or "03", the indexer throws
            // KeyNotFoundException and the whole parse fails.
            var deviceName = headers == null
                ? DeviceNameDefault
                : headers["02"] + " " + headers["03"];
            string userName = null;
            // userName stays null when there is no header or the header has no "13" key.
            headers?.TryGetValue("13", out userName);

            var recordNum = 0;
            foreach (var record in records)
            {
                if (!record.StartsWith("A;")) continue;
                // ReadTestRecord increments recordNum through ref before building the test, so the
                // first test reports 1.
                MetrelTest test = ReadTestRecord(record, textParseSettings.NewLine, ref recordNum);
                test.TestInstrumentType = deviceName;
                test.User = userName;
                allTests.Add(test);
                streamParseProgressEvent?.Invoke(this,
                    new StreamParseProgressEventArgs
                    {
                        currentRecord = recordNum,
                        totalRecords = records.Count,
                    });
            }
            return allTests;
        }

        /// <summary>
        /// Returns null for non-zip input and for any exception while reading entries. In the
        /// exception case, attachments keeps whatever entries were added before the failure.
        /// </summary>
        protected virtual IList<MemoryStream> TryExtract(MemoryStream memoryStream, out IList<Attachment> attachments)
        {
            var textStreams = new List<MemoryStream>();
            attachments = new List<Attachment>();
            if (!memoryStream.IsZip())
                return null;
            try
            {
                // Entries are read in sequence. ReadStreamFromEntry must consume the current entry
                // before GetNextEntry is called again, because it copies the data of whichever
                // entry is current.
                var zipInputStream = new ZipInputStream(memoryStream);
                ZipEntry entry;
                while ((entry = zipInputStream.GetNextEntry()) != null)
                    if (entry.IsFile)
                    {
                        // The pattern is unanchored, so it also matches names such as
                        // "folder/rawInstrumentData_3.txt" or "rawInstrumentData_3.txt.bak".
                        if (Regex.IsMatch(entry.Name, @"rawInstrumentData_[0-9]+\.txt"))
                            textStreams.Add(ReadStreamFromEntry(zipInputStream));
                        else
                        {
                            attachments.Add(new Attachment
                            {
                                FileName = entry.Name,
                                Stream = ReadStreamFromEntry(zipInputStream)
                            });
                        }
                    }

                return textStreams;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Copies the current entry's bytes in 4096-byte chunks and rewinds the copy so readers
        /// start at the beginning.
        /// </summary>
        private static MemoryStream ReadStreamFromEntry(ZipInputStream zipInputStream)
        {
            var memoryStream = new MemoryStream();
            StreamUtils.Copy(zipInputStream, memoryStream, new byte[4096]);
            memoryStream.Position = 0; //reset stream after ZipInputStream.Copy has moved it to the end.
            return memoryStream;
        }

        /// <summary>
        /// Each part gives a two-character key and the value from index 3 on, so the character at
        /// index 2 is skipped; for example "02=Alpha" becomes key "02", value "Alpha". A leading
        /// "I" token is dropped. A duplicate key makes Add throw, and a part shorter than three
        /// characters makes Substring throw.
        /// </summary>
        private static Dictionary<string, string> ParseHeader(string headerSeparator, string record)
        {
            var headerDict = new Dictionary<string, string>();
            var headerParts = record.Split(new[] {headerSeparator}, StringSplitOptions.RemoveEmptyEntries);
            if (headerParts[0] == "I") headerParts = headerParts.Skip(1).ToArray();
            foreach (var headerPart in headerParts)
                headerDict.Add(headerPart.Substring(0, 2), headerPart.Substring(3));
            return headerDict;
        }

        /// <summary>
        ///     Parses a test record Complete get details from file into test element
        /// </summary>
        private MetrelTest ReadTestRecord(string record, string separator, ref int recNumber)
        {
            // The record is split on the NewLine setting into groups. Group 0 is the ";" header
            // with serial [1], class [3], result [4], asset id [5], description [6] and location
            // [7]. Group 1 is the date, and later groups are tagged by their first field.
            recNumber++;
            var recordParts = record.Split(new[] {separator}, StringSplitOptions.RemoveEmptyEntries);
            var test = new MetrelTest
            {
                TestDetails = new List<TestDetail>(),
            };
            var header = recordParts[0].Split(';');

            // The cleaned serial is cut to its first eight characters, so "12345678901" becomes
            // "12345678".
            var serialNumber = RemoveInvalidXMLChars(header[1], "�");
            test.TestInstrumentSerialNumber =
                serialNumber.Substring(0, Math.Min(8, serialNumber.Length));
            // Class "0" leaves ClassId unset, "2" gives 2, and any other value gives 1.
            if (header[3] != "0")
                test.ClassId = header[3] == "2" ? 2 : 1;
            // "0" maps to "P", "2" to "F", and anything else to "Unknown - Check".
            test.OverallResult = header[4] == "0" ? "P" : header[4] == "2" ? "F" : "Unknown - Check";
            test.AssetId = header[5].Trim();
            test.AssetDescription = header[6];
            test.Location = header[7].Trim();
            // A location of exactly five characters starting with "!", such as "!1234", is
            // cleared.
            if (test.Location.StartsWith("!") && test.Location.Length == 5) test.Location = ""; //Barcode fix
            var testDate = recordParts[1].Split(';');
            // Date fields are day [1], month [2], year [3], hour [4] and minute [5]; seconds are
            // always 0. Non-numeric or out-of-range parts throw.
            test.Date = new DateTime(int.Parse(testDate[3]), int.Parse(testDate[2]), int.Parse(testDate[1]),
                int.Parse(testDate[4]), int.Parse(testDate[5]), 0);

            // Groups with tags other than "F", "R" and "AT" are ignored.
            for (var i = 2; i < recordParts.Length; i++)
            {
                var testRecord = recordParts[i].Split(';');

                switch (testRecord[0])
                {
                    case "F":
                        test.TestDetails.AddRange(TestDetailFromFGroup(testRecord));
                        break;
                    case "R": //Inspection frequency
                        int nextInspDay;
                        // A non-numeric day skips the retest period entirely. Math.Round rounds
                        // halves to even: 365 days gives 12.17 → 12, 45 days gives 1.5 → 2, and 15
                        // days gives 0.5 → 0.
                        if (int.TryParse(testRecord[1], out nextInspDay))
                        {
                            var nextInspDate = new DateTime(int.Parse(testRecord[3]), int.Parse(testRecord[2]),
                                nextInspDay);
                            var daysDiff = (nextInspDate - test.Date).Days;
                            var monthsDiff =
                                ((double) daysDiff / 30); //Metrel doesn't account for day correctly, always 30 days
                            test.RetestPeriod = (int)Math.Round(monthsDiff);
                        }

                        break;
                    case "AT":
                        if (test.Attachments == null) test.Attachments = new List<string>();
                        // The final field is excluded, so "AT;a.jpg;b.jpg;" splits into four parts
                        // and adds only "a.jpg" and "b.jpg".
                        for (var j = 1; j < testRecord.Length - 1; j++) test.Attachments.Add(testRecord[j]);

                        break;
                    default:
                        break;
                }
            }

            return test;
        }

        /// <summary>
        /// Maps codes 0 to 3 onto statuses; any other code throws ArgumentException, which aborts
        /// the whole parse.
        /// </summary>
        protected static TestStatus TestStatusFromCode(int code)
        {
            switch (code)
            {
                case 0:
                    return TestStatus.Pass;
                case 1:
                    return TestStatus.Skip;
                case 2:
                    return TestStatus.Fail;
                case 3:
                    return TestStatus.Information; //in Metrel this is marked as 'Information' but its status is 'Pass'
                default:
                    throw new ArgumentException("Unknown test status code.");
            }
        }

        /// <summary>
        /// fGroup[1] is the test number and fGroup[3] the status code. Skipped tests return an
        /// empty list, and an unknown test number throws ArgumentException.
        /// </summary>
        private IList<TestDetail> TestDetailFromFGroup(string[] fGroup)
        {
            //Returns internal object
            IList<TestDetail> testDetails = new List<TestDetail>();
            var testNumber = int.Parse(fGroup[1]);
            var testStatusCode = int.Parse(fGroup[3]);

            var testStatus = TestStatusFromCode(testStatusCode);

            if (testStatus.Id == TestStatus.Skip.Id) //Test is skipped, no need to add
                return testDetails;

            string prospectiveCurrent, measurement, testCurrent, operatorEntry, operatorEntryName;
            int rcdDelay;
            string[] delayParts;
            string rcdDelayMultiplierTestType;

            switch (testNumber)
            {
                case 4: //RCD & RCD+ + RP
                    //0 for 5ms x1 for RCD+ polarity,0,180 for RCD- polarity,AUTO for RCD
                    //2 for 30ms RCD	4 for 40ms RCD			  5  for 50ms RCD
                    rcdDelay = 300;
                    // Every RCD detail gets the same fixed "<300ms" second measurement, whatever
                    // the trip times.
                    measurement = "<" + rcdDelay + "ms";

                    // fGroup[6] picks the polarity mode and fGroup[9] holds comma-separated trip
                    // times, one per polarity.
                    rcdDelayMultiplierTestType = fGroup[6];
                    delayParts = fGroup[9].Split(',');

                    // With mode "0,180" and times "18,22", the loop adds RCDPlus 18 and RCDMinus
                    // 22. With "AUTO", every non-empty time becomes an RCD detail. Modes other
                    // than "0", "180", "0,180" and "AUTO" add nothing.
                    for (var i = 0; i < delayParts.Length; i++) //multiple tests in one row
                        if (delayParts[i] != "")
                        {
                            if (i == 0 && (rcdDelayMultiplierTestType == "0" || rcdDelayMultiplierTestType == "0,180"))
                                testDetails.Add(new TestDetail(TestType.RCDPlus, testStatus,
                                    new Measurement(delayParts[i]), new Measurement(measurement)));
                            if (i == 0 && rcdDelayMultiplierTestType == "180")
                                testDetails.Add(new TestDetail(TestType.RCDMinus, testStatus,
                                    new Measurement(delayParts[i]), new Measurement(measurement)));
                            if (i == 1 && rcdDelayMultiplierTestType == "0,180")
                                testDetails.Add(new TestDetail(TestType.RCDMinus, testStatus,
                                    new Measurement(delayParts[i]), new Measurement(measurement)));
                            if (rcdDelayMultiplierTestType == "AUTO")
                                testDetails.Add(new TestDetail(TestType.RCD, testStatus,
                                    new Measurement(delayParts[i]), new Measurement(measurement)));
                        }

                    operatorEntryName = fGroup[10];
                    break;
                case 5: //Insulation
                    prospectiveCurrent = fGroup[4];
                    testCurrent = fGroup[5];
                    measurement = fGroup[7];
                    operatorEntry = fGroup[9];

                    // Adds the fGroup[7] reading against fGroup[5], both suffixed "Ohm", plus an
                    // Information detail carrying fGroup[4] with a "V" suffix.
                    testDetails.Add(new TestDetail(TestType.Insulation, testStatus,
                        new Measurement($"{measurement}Ohm"), new Measurement($"{testCurrent}Ohm")));
                    testDetails.Add(new TestDetail(TestType.InsulationVoltage, TestStatus.Information, 
                                    new Measurement($"{prospectiveCurrent}V")));
                    break;
                case 8: //Clamp current
                    testCurrent = fGroup[4];
                    measurement = fGroup[6];
                    operatorEntry = fGroup[7];
                    testDetails.Add(new TestDetail(TestType.ClampCurrent, testStatus,
                                    new Measurement($"{measurement}A"), new Measurement($"{testCurrent}A")));
                    break;
                case 9: //Subleakage
                    prospectiveCurrent = fGroup[4];
                    testCurrent = fGroup[5];
                    measurement = fGroup[8];
                    operatorEntry = fGroup[9];
                    // Adds the fGroup[8] reading against fGroup[5] in amps, plus fGroup[4] in
                    // volts as Information.
                    testDetails.Add(new TestDetail(TestType.SubLeakage, testStatus,
                        new Measurement($"{measurement}A"), new Measurement($"{testCurrent}A")));
                    testDetails.Add(new TestDetail(TestType.SubLeakageVoltage, TestStatus.Information, new Measurement($"{prospectiveCurrent}V")));
                    break;
                case 10: //Continuity
                    prospectiveCurrent = fGroup[4];
                    testCurrent = fGroup[5];
                    measurement = fGroup[7];
                    operatorEntry = fGroup[8];
                    // Adds the fGroup[7] reading against fGroup[5] in ohms, plus fGroup[4] in amps
                    // as Information.
                    testDetails.Add(new TestDetail(TestType.Continuity, testStatus,
                        new Measurement($"{measurement}Ohm"), new Measurement($"{testCurrent}Ohm")));
                    testDetails.Add(new TestDetail(TestType.ContinuityCurrent, TestStatus.Information, new Measurement($"{prospectiveCurrent}A")));
                    break;
                case 11: //Polarity
                    operatorEntry = fGroup[5];
                    testDetails.Add(new TestDetail(TestType.Polarity, testStatus));
                    break;
                case 12: //Visual Inspection
                    operatorEntry = fGroup[4];
                    testDetails.Add(new TestDetail(TestType.Visual, testStatus));
                    break;
                case 13: //Functional
                    operatorEntry = fGroup[4];
                    testDetails.Add(new TestDetail(TestType.Functional, testStatus));
                    break;
                case 15: //Differential leakage
                    measurement = fGroup[4];
                    prospectiveCurrent = fGroup[6];
                    testCurrent = fGroup[7];
                    operatorEntry = fGroup[8];
                    // The first measurement comes from fGroup[6] and the second from fGroup[4].
                    // fGroup[7] is reported with "VA" as Information.
                    testDetails.Add(new TestDetail(TestType.DiffLeakage, testStatus,
                                    new Measurement($"{prospectiveCurrent}A"), new Measurement($"{measurement}A")));
                    testDetails.Add(new TestDetail(TestType.DiffLeakageVoltage, TestStatus.Information, new Measurement($"{testCurrent}VA")));
                    break;
                case 16: //Touch leakage
                    measurement = fGroup[4];
                    prospectiveCurrent = fGroup[6];
                    testCurrent = fGroup[7];
                    operatorEntry = fGroup[8];
                    // Uses the same field layout as case 15: fGroup[6] first, fGroup[4] second,
                    // and fGroup[7] as VA Information.
                    testDetails.Add(new TestDetail(TestType.TouchLeakage, testStatus,
                        new Measurement($"{prospectiveCurrent}A"), new Measurement($"{measurement}A")));
                    testDetails.Add(new TestDetail(TestType.TouchLeakageVoltage, TestStatus.Information, new Measurement($"{testCurrent}VA")));
                    break;
                case 17: //Load
                    prospectiveCurrent = fGroup[4];
                    operatorEntry = fGroup[5];
                    testCurrent = fGroup[6];
                    operatorEntryName = fGroup[7];
                    // Two LoadPower details share the test type: fGroup[5] in VA and fGroup[6] in
                    // A. fGroup[4] becomes the timer duration in seconds.
                    testDetails.Add(new TestDetail(TestType.LoadPower, testStatus,
                        value: operatorEntry, unit: "VA"));
                    testDetails.Add(new TestDetail(TestType.LoadPower, testStatus,
                        value: testCurrent, unit: "A"));
                    testDetails.Add(new TestDetail(TestType.LoadPowerDuration, TestStatus.Information,
                        value: prospectiveCurrent, unit: "s")); //load test timer duration
                    break;
                default:
                    throw new ArgumentException($"Unknown test type code {testNumber}.");
            }

            return testDetails;
        }

        /// <summary>
        /// Null or empty input gives "". Otherwise each match is replaced with replaceWith, and the
        /// default empty string deletes the matches.
        /// </summary>
        public static string RemoveInvalidXMLChars(string text, string replaceWith = "")
        {
            return string.IsNullOrEmpty(text) ? "" : _invalidXMLChars.Replace(text, replaceWith);
        }


        /// <summary>
        /// Holds one non-text zip entry, under its full entry name, with a stream rewound to 0.
        /// </summary>
        public class Attachment
        {
            public string FileName;
            public MemoryStream Stream;
        }

        /// <summary>
        /// Used as the device name only when the first record is not a header; it stays null unless
        /// a subclass sets it.
        /// </summary>
        protected string DeviceNameDefault { get; set; }
        /// <summary>
        /// Feeds TextParseSettings, which supplies the record, header and line separators used by
        /// ParseTextStream.
        /// </summary>
        protected virtual TextStreamType StreamType => TextStreamType.FromCompressed;
    }
}
