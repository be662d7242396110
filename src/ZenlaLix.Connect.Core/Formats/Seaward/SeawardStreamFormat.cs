/*
 * Turns Seaward STREAM bytes into a PatDataset. The whole input is read into memory and cut into
 * records wherever a 0x00 byte is followed by 0xFF. Each record is read in a fixed order: a 7-byte
 * header, fixed-width text fields, a run of one-byte field codes ending at 0xFB that add
 * TestDetail entries, then four comment fields. The parsed tests are passed to Mapper.Map. The
 * inherited _settings decide how leakage and cover-guard results are recorded, and Fingerprint and
 * ConfigureFromFingerprint save and restore those settings as text.
 */
namespace ZenlaLix.Connect.Core.Formats.Seaward
{
    using Connect.Core.Extensions;
    using Connect.Core.Helpers;
    using Connect.Core.Interfaces;
    using Connect.Core.Models;
    using Connect.Core.Models.Seaward;
    using Dal;
    using Formats.Seaward.Shared;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Handler for Seaward STREAM (*.xls) records, supporting the <seealso cref="IFormat"/> interface allowing for conversion into native objects.
    /// </summary>
    /// <seealso cref="Shared.SeawardFormatBase" />
    public class SeawardStreamFormat : SeawardFormatBase, IFormat
    {
        /// <summary>
        /// Gets the fingerprint.
        /// </summary>
        public string Fingerprint => $"{FormatName}:{_settings.Descriptor}";

        /// <summary>
        /// Gets the name of the format.
        /// </summary>
        public string FormatName { get; private set; } = "SeawardStreamFormat";

        /// <inheritdoc/>
        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public SeawardStreamFormat() 
            : base(new SeawardBaseFormatSettings(mergeLeakageClassIAndIITests: false, visualCoverGuardsImpliesCordAndPlug: false))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SeawardStreamFormat"/> class.
        /// </summary>
        /// <param name="settings">The Seaward format settings to use during parsing.</param>
        public SeawardStreamFormat(SeawardBaseFormatSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SeawardStreamFormat"/> class.
        /// </summary>
        /// <param name="settings">The settings to use during parsing.</param>
        /// <param name="formatName">Specify a specific name for the format - only designed to be used by developers.</param>
        public SeawardStreamFormat(SeawardBaseFormatSettings settings, string formatName)
            : this(settings)
        {
            // A null name throws at once, because FormatName is used both to build Fingerprint and
            // as the prefix that ConfigureFromFingerprint matches.
            FormatName = formatName ?? throw new ArgumentNullException(nameof(formatName));
        }

        /// <summary>
        /// Configures from fingerprint.
        /// </summary>
        /// <param name="fingerprint">The fingerprint.</param>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            // FormatName goes into the pattern unescaped and the match is not anchored. The greedy
            // Descriptor group takes everything after the first "FormatName:".
            var regex = $"{FormatName}:(?<Descriptor>.+)";
            var match = Regex.Match(fingerprint, regex);
            if (!match.Success)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));

            // The descriptor is applied to _settings before the round-trip check below. If that
            // check throws, the settings have already been changed.
            _settings.ConfigureFromDescriptor(match.Groups["Descriptor"].Value);

            // Rebuilding Fingerprint from the new settings and comparing it to the input rejects
            // descriptors that the settings parse but would not write back the same way, or text
            // before the prefix.
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// Parses a stream of data in a proprietary format to a native dataset.
        /// </summary>
        /// <param name="stream">A stream of Seaward 'STREAM' format data from a Freedom or PrimeTest machine.</param>
        /// <param name="streamParseProgressEvent">Optional event handler for reporting stream parse progresss.</param>
        /// <returns>
        /// A native dataset containing a 'parsed' representation of the source data.
        /// </returns>
        public virtual PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // make a byte array, and copy the whole stream over.
            var rawRecords = CommonStream.ReadToEnd(stream);

            // Bytes after the last 0x00 0xFF pair are not part of any record.
            var records = GetRecords(rawRecords);

            var tests = new List<SeawardTest>();
            // Counts from 1, so the last progress report has currentRecord equal to totalRecords.
            var recordNumber = 0;
            foreach(var r in records)
            {
                recordNumber++;
                var recordStream = new DataStream(r);
                // Each record gets its own DataStream, so a record that reads too few or too many
                // bytes cannot shift where the next record starts.
                var rtest = ParseRecordStream(recordStream);

                tests.Add(rtest);

                // Progress is raised once per record, after that record's test has been added.
                // Without a handler, nothing is reported.
                streamParseProgressEvent?.Invoke(this, new StreamParseProgressEventArgs
                {
                    currentRecord = recordNumber,
                    totalRecords = records.Count
                });
            }

            var clients = Mapper.Map(tests);

            return new PatDataset(clients);
        }

        private SeawardTest ParseRecordStream(DataStream stream)
        {            
            var test = new SeawardTest
            {
                TestDetails = new List<TestDetail>()
            };

            // read record header first 7 bytes - appears to be same across all record-formats.
            var headerBytes = stream.ReadBytes(7);
            // The second header byte picks the test type. 0xCA and 0xC6 mark continuity tests,
            // whose retest intervals are handled differently below.
            var headerType = headerBytes[1];

            // Some special handling for Continuity-class tests
            var isContinuityTest = (headerType == 0xCA || headerType == 0xC6);

            // Field widths are fixed and read in order. A wrong width shifts every later field,
            // including the 254 separator check.
            test.AssetId = stream.ReadTextField(16);

            // If the 6 date bytes do not parse, test.Date keeps its default.
            var date = stream.ReadBytes(6).ParseDateTimeBytes();
            if (date != null) test.Date = date.Value;

            test.Site = stream.ReadTextField(16);
            test.Location = stream.ReadTextField(16);
            // Only the serial number below is trimmed here. Site, location, person and the test
            // codes are stored as ReadTextField returns them.
            test.Person = stream.ReadTextField(11);

            test.TestCode1 = stream.ReadTextField(10);
            test.TestCode2 = stream.ReadTextField(11);

            stream.ReadExpectedByte(254); // common separator

            test.TestInstrumentSerialNumber = stream.ReadTextField(11).TrimEnd();

            // These three bytes are skipped so the field codes start in the right place.
            var unk1 = stream.ReadBytes(3); // Seaward format bytes, purpose unknown

            // This consumes the field codes up to and including 0xFB, which leaves the stream at
            // the comment fields.
            ReadTestDetailsTypeA(stream, test);

            if (isContinuityTest)
            {
                // This must run after the field codes are read, because the 0xE1 field sets the
                // intervals. For continuity tests, the full interval's number moves to the visual
                // interval and the full interval becomes 0.
                test.RetestIntervalVisual.Number = test.RetestIntervalFull.Number;
                test.RetestIntervalFull.Number = 0;
            }

            var comments = new string[4];

            // Four 21-byte comment fields, 84 bytes in all, sit between the field-code terminator
            // and the closing 255.
            comments[0] = stream.ReadTextField(21);
            comments[1] = stream.ReadTextField(21);
            comments[2] = stream.ReadTextField(21);
            comments[3] = stream.ReadTextField(21);

            ParseCommentFields(test, comments);

            // end record
            stream.ReadExpectedByte(255);

            // The earlier test codes carry the configured voltages and currents. They are added as
            // Information details only for test kinds that were actually found in this record.
            var testcode = new Testcode(test.TestCode1, test.TestCode2);


            // An earth current already added from the 0xF2 byte takes priority. The test-code
            // value is added only when none exists.
            if (test.TestDetails.Any(d => d.TestType == TestType.Earth.Name) && !test.TestDetails.Any(d => d.TestType == TestType.EarthCurrent.Name))
                test.TestDetails.Add(new TestDetail(TestType.EarthCurrent, TestStatus.Information, testcode.EarthBondCurrent.ToString(), testcode.EarthBondCurrentUnit, null));
            if (test.TestDetails.Any(d => d.TestType == TestType.Insulation.Name))
                test.TestDetails.Add(new TestDetail(TestType.InsulationVoltage, TestStatus.Information, testcode.InsulationVoltageDC.ToString(), "V", null));
            if (test.TestDetails.Any(d => d.TestType == TestType.Leakage.Name || d.TestType == TestType.ClassILeakage.Name))
                test.TestDetails.Add(new TestDetail(TestType.LeakageVoltage, TestStatus.Information, testcode.Voltage.ToString(), "V", null));

            return test;
        }

        private void ReadTestDetailsTypeA(DataStream stream, SeawardTest test)
        {
            var startPos = stream.Position;

            var newTestDetails = new List<TestDetail>();

            var testcode = new Testcode(test.TestCode1, test.TestCode2);

            // Each loop reads one field code, and each case must read exactly its own payload. An
            // unknown code only logs a warning, so any payload it has is read back as further
            // field codes.
            for (var fieldCode = stream.ReadByte(); fieldCode != 0xFB /* end of test header */; fieldCode = stream.ReadByte())
            {
                switch (fieldCode)
                {
                    case 0x7D: // visual, object is ok
                        // Single-byte codes such as this one carry no payload and add a fixed
                        // result.
                        test.TestDetails.Add(new TestDetail(TestType.VisualFlexibleCord, TestStatus.Pass));
                        break;
                    // Marks all ten visual sub-checks as failed.
                    case 0xAA:
                        test.TestDetails.Add(new TestDetail(TestType.VisualAccessories, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualConnectors, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualControls, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualCoverGuards, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualFlexibleCord, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualMaxLoadLabel, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualOutletSockets, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualPlugs, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualSafetyDevices, TestStatus.Fail));
                        test.TestDetails.Add(new TestDetail(TestType.VisualVentilation, TestStatus.Fail));
                        break;
                    case 0xDF:
                        test.TestDetails.Add(new TestDetail(TestType.VisualCoverGuards, TestStatus.Pass));
                        // The cord and plug passes are added only when the setting is on.
                        // Otherwise only the cover/guards pass is added.
                        if (_settings.VisualCoverGuardsImpliesCordAndPlug)
                        {
                            test.TestDetails.Add(new TestDetail(TestType.VisualFlexibleCord, TestStatus.Pass));
                            test.TestDetails.Add(new TestDetail(TestType.VisualPlugs, TestStatus.Pass));
                        }
                        break;
                    case 0xE0: // no visual, result unknown (?)
                        // Four payload bytes are skipped and no detail is added.
                        var unk1 = stream.ReadBytes(4);
                        break;
                    case 0xE1:
                        var visualType = stream.ReadByte();
                        // The length byte counts the payload bytes that follow. Each branch below
                        // reads exactly that many, so the next field code lines up.
                        var length = stream.ReadByte(); //Can be 0, 6 or 16 (0, 3 or 8 Ints)
                        switch (visualType)
                        {
                            case 0x00:
                                // Only the first payload byte is used as the retest interval, in
                                // decades. For length 6, one byte is used and five are skipped.
                                // For length 0, nothing is read.
                                if (length >= 1)
                                {
                                    var retestInterval = stream.ReadByte();
                                    SetIntervalsFromSingleInterval(test, retestInterval, RetestPeriodUnitEnum.Decades);
                                    if (length > 1) stream.ReadBytes(length - 1);
                                }
                                break;
                            case 0x01: // RCD trip *time* test result
                                ReadRcdTestResult(stream, test, length, testcode);
                                break;
                            default:
                                stream.ReadBytes(length);  //* Visual = Bytes 0-2 : Pass/Fail, Byte 3 : unknown, Byte 4 : Length, Byte 5 : unknown, Bytes 6-9 : Retest period
                                break;
                        }
                        break;
                    case 0xF0:
                        test.TestDetails.Add(new TestDetail(TestType.Visual, TestStatus.Pass));
                        break;
                    case 0xF1:
                        test.TestDetails.Add(new TestDetail(TestType.Visual, TestStatus.Fail));
                        break;
                    case 0xF2: // earth test.
                        // 1 byte: Max current
                        var maxCurrent = stream.ReadByte();

                        // The earth-current byte is read in every case. It is turned into a detail
                        // only if this test has no earth-current detail yet.
                        if (!test.TestDetails.Any(d => d.TestType == TestType.EarthCurrent.ToString()))
                            AddEarthCurrent(test, maxCurrent);

                        test.TestDetails.Add(Read3BytesTest(TestType.Earth, stream, "Ohm", testcode.GetFriendlyEarthBondLimit()));
                        break;
                    case 0xF3: //so far 'bottom 1 bit is live/neutral swap' - both set for nEXT PAT
                        var statusAndComparisonByte = stream.ReadByte();
                        var scaleAndUpperValueByte = stream.ReadByte();
                        var lowerValueByte = stream.ReadByte();

                        // The three bytes are read in stream order, but the lower-value byte is
                        // passed before the scale/upper byte to this Read3BytesTest overload.
                        test.TestDetails.Add(Read3BytesTest(TestType.Insulation, statusAndComparisonByte, lowerValueByte, scaleAndUpperValueByte, "MOhm", testcode.GetFriendlyInsulationLimit()));
                        break;
                    case 0xF4:
                        test.TestDetails.Add(Read3BytesTest(TestType.SubstituteLeakage, stream, "mA", testcode.GetFriendlySubstituteLeakageLimit()));
                        break;
                    case 0xF5:
                        test.TestDetails.Add(Read3BytesTest(TestType.Flash, stream, "mA", testcode.GetFriendlyFlashLimit()));
                        break;
                    case 0xF6:
                        // With merging on, the result is stored as generic Leakage, so a later
                        // 0xF7 code counts as an error (see below).
                        var testType = _settings.MergeLeakageClassIAndIITests ? TestType.Leakage : TestType.ClassILeakage;
                        test.TestDetails.Add(Read3BytesTest(testType, stream, "mA", testcode.GetFriendlyLeakageLimit()));
                        // The leakage field has two extra trailing bytes, which are skipped.
                        stream.ReadBytes(2);
                        break;
                    case 0xF7:
                        // A Class II leakage code is incompatible with merged leakage results, so
                        // parsing stops with an exception instead of producing mixed types.
                        if (_settings.MergeLeakageClassIAndIITests) throw new Exception("Encountered ClassIILeakage test while MergeLeakageClassIAndIITests is set.");
                        test.TestDetails.Add(Read3BytesTest(TestType.ClassIILeakage, stream, "mA", testcode.GetFriendlyLeakageLimit()));
                        break;
                    case 0xF8:
                        var loadTest = Read3BytesTest(TestType.Load, stream, "KVA", null);
                        // A load reading is not graded, so its status is forced to Information,
                        // whatever Read3BytesTest set.
                        loadTest.Status = TestStatus.Information;
                        test.TestDetails.Add(loadTest);
                        break;
                    case 0xF9: // Polarity
                        test.TestDetails.Add(new TestDetail(TestType.Polarity, TestStatus.Pass));
                        break;
                    case 0xFA:
                        test.TestDetails.Add(new TestDetail(TestType.Polarity, TestStatus.Fail));
                        break;
                    case 0xFC: // visual
                        stream.ReadExpectedByte(0); // always zero.

                        // pass fail details
                        var visualBytes = stream.ReadBytes(3);

                        // Three bytes become a 24-character bit string, most significant bit
                        // first. For example, 0x00 0x00 0x01 gives a string ending "00000001".
                        var bitString = "";
                        foreach (var visualByte in visualBytes)
                        {
                            bitString += Convert.ToString(visualByte, 2).PadLeft(8, '0');
                        }

                        // Each sub-check uses two bits, taken from the low end upward. With the
                        // example above, Substring(22, 2) is "01", so VisualAccessories passes.
                        // Bits 0–3 are not read.
                        VisualTestHelper(bitString.Substring(22, 2), TestType.VisualAccessories, test);
                        VisualTestHelper(bitString.Substring(20, 2), TestType.VisualConnectors, test);
                        VisualTestHelper(bitString.Substring(18, 2), TestType.VisualPlugs, test);
                        VisualTestHelper(bitString.Substring(16, 2), TestType.VisualOutletSockets, test);
                        VisualTestHelper(bitString.Substring(14, 2), TestType.VisualFlexibleCord, test);
                        VisualTestHelper(bitString.Substring(12, 2), TestType.VisualMaxLoadLabel, test);
                        VisualTestHelper(bitString.Substring(10, 2), TestType.VisualControls, test);
                        VisualTestHelper(bitString.Substring(8, 2), TestType.VisualCoverGuards, test);
                        VisualTestHelper(bitString.Substring(6, 2), TestType.VisualSafetyDevices, test);
                        VisualTestHelper(bitString.Substring(4, 2), TestType.VisualVentilation, test);
                        break;

                    default:
                        logger.Warn($"Unknown field {fieldCode.ToHex()}");
                        break;
                }
            }
        }

        private static void AddEarthCurrent(SeawardTest test, byte index)
        {
             // Maps the instrument's current-range byte to a display value and unit. For example,
             // 0x02 gives "25" "A".
             var (value, unit) = index switch
            {
                0x00 => ( "4", "A" ),
                0x01 => ( "10", "A" ),
                0x02 => ( "25", "A" ),
                0x03 => ( "100", "mA AC" ),
                0x04 => ( "+200", "mA" ),
                0x05 => ( "-200", "mA" ),
                0x06 => ( "+-200", "mA" ),
                _ => ( (string?) null, (string?) null)
            };

            // An index outside 0x00–0x06 adds no earth-current detail and raises no error.
            if (value != null)
                test.TestDetails.Add(new TestDetail(TestType.EarthCurrent, TestStatus.Information, value, unit, null));
        }

        private static UInt16 ReadBigEndianUInt16(DataStream stream)
        {
            var bytes = stream.ReadBytes(2);
            // The first byte is the high byte. For example, 0x01 0x2C gives 256 + 44 = 300.
            return (UInt16)(bytes[0] << 8 | bytes[1]);
        }

        private static void ReadRcdTestResult(DataStream stream, SeawardTest test, byte length, Testcode testcode)
        {
            //Seaward Prime (Bytes0-1), SEHWC1815 requires 3 bytes, SEHWC1820 AND SEHWC1916 require 6 bytes
            // byte 0: (0x01=pass, 0x02=fail)
            // bytes 1-2 are trip time (big endian)
            if (length >= 3)
            {
                // 1 byte: Pass/Fail
                var result = stream.ReadByte();

                // 2 bytes: Trip-Time
                var tripTime = ReadBigEndianUInt16(stream);

                // Byte 0x01 means pass and 0x02 means fail. Any other value is kept as
                // Information, not rejected.
                var status = result switch
                {
                    0x01 => TestStatus.Pass,
                    0x02 => TestStatus.Fail,
                    _ => TestStatus.Information
                };

                // A trip time of 9999 or more is shown as "No Trip". For example, payload 01 00 19
                // gives a pass with "25" ms.
                test.TestDetails.Add(new TestDetail(TestType.RCDTripTimeTypeA, status, tripTime >= 9999 ? "No Trip" : tripTime.ToString(), "ms", testcode.GetFriendlyRcdTripTimeLimit()));

                // Payload bytes after the first three are skipped. For length 6, three more are
                // skipped. A length under 3 skips the whole payload with no detail.
                if (length > 3) stream.ReadBytes(length - 3);
            }
            else stream.ReadBytes(length);
        }

        private static void VisualTestHelper(string binaryString, TestType testType, SeawardTest test)
        {
            TestDetail testDetail = null;

            // "10" means fail and "01" means pass. "00" and "11" add nothing, so an unchecked item
            // leaves no detail.
            if (binaryString == "10")
            {
                testDetail = new TestDetail(testType, TestStatus.Fail);
            }
            else if (binaryString == "01")
            {
                testDetail = new TestDetail(testType, TestStatus.Pass);
            }

            if (testDetail != null)
            {
                test.TestDetails.Add(testDetail);
            }
        }

        /// <summary>
        /// One static logger is shared by all instances and is used only to warn about unknown
        /// field codes.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private static List<byte[]> GetRecords(byte[] source)
        {
            var result = new List<byte[]>();
            var record = new List<byte>();

            // lastByte starts at 0, so a 0xFF as the very first input byte ends a one-byte record.
            var lastByte = default(byte);
            var prepreByte = default(byte);
            var currentString = default(string);

            foreach (var currentByte in source)
            {
                // prepreByte takes lastByte before lastByte is updated, so it holds the byte just
                // before currentByte.
                prepreByte = lastByte;
                lastByte = currentByte;

                currentString = string.Format("{0:X2}", currentByte);

                record.Add(currentByte);
                // The 0xFF is added before the split, so each record ends with the 255 that
                // ParseRecordStream expects. For example, AA 00 FF BB gives one record AA 00 FF,
                // and BB is dropped.
                if (prepreByte == 0 && currentByte == 255)
                {
                    result.Add(record.ToArray());
                    record = new List<byte>();
                }
             }

            return result;
        }

       
    }
}
