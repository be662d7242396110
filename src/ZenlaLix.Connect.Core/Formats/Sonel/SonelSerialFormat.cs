/*
 * Reads a tester's memory dump into a PatDataset. The dump is a fixed-length device identification
 * header followed by equal-sized memory records, and each record becomes one asset with one test.
 * ParseStream checks the total length, turns the header bytes into a string, then cuts the rest
 * into records and passes each to ReadTestRecord. ReadTestRecord decodes fixed byte offsets and
 * looks the codes up in the tables of the Structures namespace. Both lengths must be set before
 * parsing, either through the constructor or through ConfigureFromFingerprint, which reads back
 * the text that Fingerprint writes. Every asset ends up under one placeholder client, site and
 * location.
 */
using ZenlaLix.Connect.Core.Formats.Sonel.Structures;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZenlaLix.Connect.Core.Formats.Sonel
{
    /// <summary>
    /// Behaviour depends only on the two lengths. The parameterless constructor leaves both at
    /// zero, so ConfigureFromFingerprint has to run before ParseStream; with zero lengths the
    /// length check in ParseStream divides by zero.
    /// </summary>
    public class SonelSerialFormat : IFormat
    {
        /// <summary>
        /// Number of leading stream bytes that hold the device identification; each byte becomes
        /// one character of the InstrumentType set on every test.
        /// </summary>
        public byte DeviceIdentificationLength { get; private set; }

        /// <summary>
        /// Byte length of memory block containing test result
        /// </summary>
        public int MemoryResultLength { get; private set; }

        /// <summary>
        /// Fingerprint for this technique instance
        /// </summary>
        public string Fingerprint =>
            $"{nameof(SonelSerialFormat)}:{nameof(DeviceIdentificationLength)}:{DeviceIdentificationLength}, {nameof(MemoryResultLength)}:{MemoryResultLength}";

        /// <summary>
        /// Parameterless constructor required for dynamic instantiation.
        /// </summary>
        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public SonelSerialFormat() { }

        public SonelSerialFormat(byte deviceIdentificationLength, int memoryResultLength)
        {
            DeviceIdentificationLength = deviceIdentificationLength;
            MemoryResultLength = memoryResultLength;
        }

        /// <summary>
        /// Restores both lengths from text produced by Fingerprint. For example,
        /// "SonelSerialFormat:DeviceIdentificationLength:20, MemoryResultLength:262" sets 20 and
        /// 262, and any text that does not fit throws ArgumentOutOfRangeException.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            // The group names reuse the property names, so the expected text and the group lookups
            // below stay in step with the properties.
            const string allowedValuesPattern =
                nameof(SonelSerialFormat) + @":" +
                nameof(DeviceIdentificationLength) + @":(?<" + nameof(DeviceIdentificationLength) + @">\d+), " +
                nameof(MemoryResultLength) + @":(?<" + nameof(MemoryResultLength) + @">\d+)";
            // The pattern has no anchors, so it can match inside a longer string; the exact
            // comparison at the end rejects such input.
            var allowedValuesMatch = Regex.Match(fingerprint, allowedValuesPattern);
            if (!allowedValuesMatch.Success) throw new ArgumentOutOfRangeException(nameof(fingerprint));

            // \d+ also admits numbers a byte cannot hold, such as 300, so this parse can still
            // fail and throw.
            if (!byte.TryParse(allowedValuesMatch.Groups[nameof(DeviceIdentificationLength)].Value, out byte deviceIdentificationLength)) throw new ArgumentOutOfRangeException(nameof(fingerprint));
            if (!int.TryParse(allowedValuesMatch.Groups[nameof(MemoryResultLength)].Value, out int memoryResultLength)) throw new ArgumentOutOfRangeException(nameof(fingerprint));

            DeviceIdentificationLength = deviceIdentificationLength;
            MemoryResultLength = memoryResultLength;

            // Rebuilding the text and comparing rejects surrounding text and non-canonical
            // numbers; for example, "020" parses to 20 but is rebuilt as "20", so it is refused.
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// Reads from position 0 whatever the caller's current position is; the stream must support
        /// Length and Position.
        /// </summary>
        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // Everything after the header must be whole records. With a 20-byte header and
            // 262-byte records, a 544-byte stream passes (524 = 2 × 262) and gives two assets,
            // while 545 bytes throws.
            if ((stream.Length - DeviceIdentificationLength) % MemoryResultLength != 0)
                throw new ArgumentException("Unexpected stream length.");

            // The dump carries no client, site or location data, so one placeholder chain of
            // client, site and location receives every asset.
            var dummyLocation = new Location();
            var dummySite = new Site();
            var dummyClient = new Client();
            var clients = new List<Client>() { dummyClient };
            dummyClient.Sites.Add(dummySite);
            dummySite.Locations.Add(dummyLocation);

            stream.Position = 0;
            var identificationString = new byte[DeviceIdentificationLength];
            stream.Read(identificationString, 0, DeviceIdentificationLength);
            var deviceIdentificationStringBuilder = new StringBuilder(DeviceIdentificationLength);
            // Each byte is cast straight to a char, so bytes map one for one to code points 0 to
            // 255 with no text encoding applied.
            for (int i = 0; i < DeviceIdentificationLength; i++) deviceIdentificationStringBuilder.Append((char)identificationString[i]);
            var deviceIdentificationString = deviceIdentificationStringBuilder.ToString();

            // The length check above means each pass through the loop starts on a record boundary
            // with a whole record left to read.
            while (stream.Position != stream.Length)
            {
                var record = new byte[MemoryResultLength];
                stream.Read(record, 0, MemoryResultLength);
                var newAsset = ReadTestRecord(record);
                // Every test gets the same header string as its instrument type.
                newAsset.LatestTest.InstrumentType = deviceIdentificationString;
                dummyLocation.Assets.Add(newAsset);
            }

            return new PatDataset(clients);

        }

        /// <summary>
        /// Converts a byte array to one or more test results and the appropriate assets and tests.
        /// </summary>
        /// <param name="record">memory record (block) containing exactly one asset, one test (with embedded results)</param>
        private Asset ReadTestRecord(byte[] record)
        {
            // Offsets read below: the result mask at 4, the measurement count at 8, the test type
            // at 9, ten 20-byte measurement slots from 18, then seconds, minutes, hours, day,
            // month and years past 2000 at 252 to 257, the retest period at 258 to 259, the bank
            // at 260 and the cell at 261; the record therefore needs at least 262 bytes.
            var asset = new Asset();

            ulong ulResult = BitConverter.ToUInt64(record, 0);
            ulong ulResultMask = BitConverter.ToUInt64(record, 4);
            // Number of leading slots that hold measurements; the slots after these are checked to
            // be empty near the end.
            byte ucCounter = record[8];
            byte ucTestType = record[9];

            float fResultParam1 = BitConverter.ToSingle(record, 10);
            float fResultParam2 = BitConverter.ToSingle(record, 14);

            //1. Read record for various tests - up to 10
            var measurements = new byte[ucCounter][];
            for (int i = 0; i < ucCounter; i++)
            {
                // Slot i starts at 18 + 20 × i, so slot 0 covers bytes 18 to 37 and slot 2 starts
                // at 58.
                measurements[i] = record.Skip(18 + i * 20).Take(20).ToArray();
            }

            //2. Read datetime

            var date = new DateTime(2000 + record[257], record[256], record[255], record[254], record[253], record[252]);

            //3. read retest timer
            ushort retestPeriod = BitConverter.ToUInt16(record, 258);

            //4. read bank and cell
            byte bank = record[260];
            byte cell = record[261];

            //Read flags for final results
            var resultFlags = FlagFieldStructure.MaskToList(ulResultMask, UlResult.GetValues());
            // PASS and FAIL both have the description "Test", so exactly one of bits 28 and 29
            // must be set or Single throws; this overall status is compared with the test's
            // OverallResult before returning.
            var testResult = resultFlags.Single(r => r.Description == "Test");

            //could be 0 or 1 - absent or present
            var testResultLimit = resultFlags.SingleOrDefault(r => r.Description == "Test result - limit");

            var isAutotest = resultFlags.SingleOrDefault(r => r.Name == "AUTOTEST");

            // Bank and cell are the only identity in the record; for example, bank 2, cell 7 gives
            // "Bank 2, cell 7".
            asset.AssetId = $"Bank {bank}, cell {cell}";
            // The stored retest period is taken as a count of months.
            asset.RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
            asset.RetestPeriod = retestPeriod;

            // The name is the description of the UcTestType whose value equals byte 9, so 3 gives
            // "Class II"; an unknown code makes Single throw.
            var test = new Test()
            {
                Date = date,
                Name = UcTestType.GetValues().Single(t => t.Value == ucTestType).Description
            };
            asset.Tests.Add(test);

            // Each counted slot adds one TestResult; its status comes from the matching pass or
            // fail flag in the mask, not from the slot bytes.
            for (int i = 0; i < ucCounter; i++)
            {
                var measurement = measurements[i];
                // Byte 0 of the slot picks the measurement type; a code outside 0 to 14 makes
                // Single throw.
                var measureType = UcMeasureType.GetValues().Single(t => t.Value == measurement[0]);
                byte measureTypeMode = measurement[1];

                TestResult testMeasurement = null;

                switch (measureType.Name)
                {
                    case "NONE":
                        // A slot inside the counted range must not be empty.
                        throw new ArgumentException("Empty test result.");
                    case "VISUAL": // Visual examination
                        testMeasurement = new TestResult()
                        {
                            Description = measureType.Description,
                            StatusId = GetResult(resultFlags, "EYE").ResultStatusId
                        };
                        break;
                    case "RPE_200MA":
                    case "RPE_10A": // Earth continuity
                        // Slots with a numeric reading hold a 32-bit limit at byte 4 and a 32-bit
                        // float reading at byte 8.
                        uint rpeParam = BitConverter.ToUInt32(measurement, 4);
                        float rpeResult = BitConverter.ToSingle(measurement, 8);

                        // The reading is multiplied by 1000 to match the mOhm unit, so 0.15
                        // becomes "150"; the limit is written as stored.
                        testMeasurement = new TestResult()
                        {
                            Description = measureType.Description,
                            Limit = $"{rpeParam} mOhm",
                            Unit = "mOhm",
                            Result = (rpeResult * 1000).ToString(),
                            StatusId = GetResult(resultFlags, "RPE").ResultStatusId
                        };
                        break;
                    case "RISO_250V":
                    case "RISO_500V": // Insulation resistance
                        uint risoParam = BitConverter.ToUInt32(measurement, 4);
                        float risoResult = BitConverter.ToSingle(measurement, 8);

                        // The reading is divided by 1000 for the KOhm unit, so 250000 becomes
                        // "250".
                        testMeasurement = new TestResult()
                        {
                            Description = measureType.Description,
                            Limit = $"{risoParam} KOhm",
                            Unit = "KOhm",
                            Result = (risoResult / 1000).ToString(),
                            StatusId = GetResult(resultFlags, "RISO").ResultStatusId
                        };
                        break;
                    case "ISUB":
                        uint isubParam = BitConverter.ToUInt32(measurement, 4);
                        float isubResult = BitConverter.ToSingle(measurement, 8);
                        // Current readings here and for IDELTA and IT are multiplied by one
                        // million for μA, so 0.00025 becomes "250"; ToString follows the current
                        // culture's number format.
                        testMeasurement = new TestResult()
                        {
                            Description = measureType.Description,
                            Limit = $"{isubParam} μA",
                            Unit = "μA",
                            Result = (isubResult * 1000000).ToString(),
                            StatusId = GetResult(resultFlags, "ISUB").ResultStatusId
                        };
                        break;
                    case "IDELTA":
                        uint idParam = BitConverter.ToUInt32(measurement, 4);
                        float idResult = BitConverter.ToSingle(measurement, 8);
                        testMeasurement = new TestResult()
                        {
                            Description = measureType.Description,
                            Limit = $"{idParam} μA",
                            Unit = "μA",
                            Result = (idResult * 1000000).ToString(),
                            StatusId = GetResult(resultFlags, "IDELTA").ResultStatusId
                        };
                        break;
                    case "IT":
                        uint itParam = BitConverter.ToUInt32(measurement, 4);
                        float itResult = BitConverter.ToSingle(measurement, 8);

                        testMeasurement = new TestResult()
                        {
                            Description = measureType.Description,
                            Limit = $"{itParam} μA",
                            Unit = "μA",
                            Result = (itResult * 1000000).ToString(),
                            StatusId = GetResult(resultFlags, "IT").ResultStatusId
                        };
                        break;
                    case "IEC":
                        // IEC and PRCD entries carry only a status, with no limit or reading.
                        testMeasurement = new TestResult()
                        {
                            Description = measureType.Description,
                            StatusId = GetResult(resultFlags, "IEC").ResultStatusId
                        };
                        break;
                    case "PRCD_10MA":
                    case "PRCD_30MA":
                        testMeasurement = new TestResult()
                        {
                            Description = measureType.Description,
                            StatusId = GetResult(resultFlags, "PRCD").ResultStatusId
                        };
                        break;
                    case "IPE":
                    case "RLN_VISUAL":
                    case "POWER":
                        //These values are not defined by the manufacturer - not yet seen by device.
                        throw new NotImplementedException();
                    default:
                        throw new ArgumentException("Unhandled ucMeasureType " + measureType.Name);
                }

                test.TestResults.Add(testMeasurement);

            }

            // Check that the number of measurements is reported correctly
            for (int i = ucCounter; i < 10; i++)
            {
                // Every slot after the counted ones must have type 0; a known nonzero code raises
                // the error below, and an unknown code makes Single throw first.
                var emptyMeasurement = record.Skip(18 + i * 20).Take(20).ToArray();
                var type = UcMeasureType.GetValues().Single(t => t.Value == emptyMeasurement[0]);
                if (type.Name != "NONE") throw new ArgumentException("Found test results beyond ucCounter.");
            }

            // Check that the result of the test is what we think it was
            if (testResult.ResultStatusId != test.OverallResult) throw new Exception("Overall result data disagrees with individual results.");

            return asset;
        }

        /// <summary>
        /// Finds the one set flag whose name starts with the prefix plus an underscore; for
        /// example, "RPE" matches RPE_200MA_PASS or RPE_10A_FAIL. No match, or more than one, makes
        /// Single throw.
        /// </summary>
        private static UlResult GetResult(IEnumerable<UlResult> results, string testName)
        {
            var testResult = results.Single(r => r.Name.StartsWith(testName + "_"));
            // Only plain pass and fail are accepted, so an IEC flag with status "I", such as
            // IEC_LN_INV, throws here when it is the one found.
            if (testResult.ResultStatusId != "P" && testResult.ResultStatusId != "F") throw new ArgumentException("Unhandled result type.");
            return testResult;
        }
    }
}
