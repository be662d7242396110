/*
 * Tests the byte-stream formats of the Europa family and the PrimeTest 300. Records are built in
 * the layout the parsers read: a fixed head, then asset id, a six-byte date, site, location,
 * person, test codes and serial. After those come result fields each led by a code byte, comments
 * after 0xFB and 0xFF at the end. Each test parses records through a device's single format and
 * checks the asset, test and result strings that come out. The PrimeTest 300 test instead wraps
 * .sss records in escaped STX/ETX frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaLix.Connect.Core.Devices.Seaward;
using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using static ZenlaLix.Connect.Tests.Seaward.SeawardSamples;

namespace ZenlaLix.Connect.Tests.Seaward
{
    public class SeawardStreamTests
    {
        /// <summary>A 3-byte result as the stream records hold it: comparison and status, then the value high byte first.</summary>
        private static byte[] StreamValue(float value, int comparison, int status) => Value(value, comparison, status).Reverse().ToArray();

        /// <summary>
        /// The last field, E1 with its three bytes, is what gives the period 12 in decades and
        /// visual period 12 asserted in the theory.
        /// </summary>
        private static readonly byte[] Fields = Bytes(
            (byte)0xF0,                                                     // visual pass
            (byte)0xF2, (byte)0x00, StreamValue(0.08f, 1, 1),               // earth at 4 A
            (byte)0xF3, StreamValue(99.9f, 2, 1),                           // insulation
            (byte)0xF6, StreamValue(0.21f, 0, 1), new byte[] { 1, 1 },      // leakage and load
            (byte)0xF9,                                                     // polarity pass
            (byte)0xE1, (byte)0x00, (byte)0x01, (byte)12);                  // retest period

        /// <summary>
        /// Comments are 21-character text fields; the six-byte date has no seconds, so parsed test
        /// times end in :00.
        /// </summary>
        private static byte[] StreamRecord(string assetId, byte[] fields, params string[] comments) => Bytes(
            new byte[] { 0x00, 0x80, 0, 0, 0x12, 0x34, 0x11 }, Text(assetId, 16), Date6, Text("Main", 16), Text("Office", 16), Text("Jo", 11),
            TestCode1, Text(TestCode2, 11), (byte)0xFE, Text("SN123", 11), new byte[] { 1, 2, 3 }, fields, (byte)0xFB,
            comments.Select(c => Text(c, 21)).ToArray(), (byte)0xFF);

        /// <summary>
        /// Concatenates the records into one stream, so several records can be parsed in one call.
        /// </summary>
        private static PatDataset Parse(IFormat format, params byte[][] records) => format.ParseStream(new MemoryStream(records.SelectMany(r => r).ToArray()));

        private static Asset Single(PatDataset data) => data.Clients.Single().Sites.Single().Locations.Single().Assets.Single();

        private static string[] Results(Asset asset) => asset.Tests.Single().TestResults.Select(r => $"{r.Description} {r.StatusId} {r.Result}{r.Unit}").ToArray();

        /// <summary>
        /// Each device paired with the prefix its format fingerprint must start with.
        /// </summary>
        public static IEnumerable<object[]> StreamDevices() => new[]
        {
            new object[] { new EuropaPlus(), "EuropaPlusFormat" },
            new object[] { new ClareSafeCheck8(), "ClareSC8Format" },
            new object[] { new ClareSHTML(), "ClareStmlFormat" },
            new object[] { new SupernovaElite(), "SupernovaEliteFormat" },
        };

        [Theory]
        [MemberData(nameof(StreamDevices))]
        public void EuropaFamily_StreamParsesIntoAssetsResultsAndRetestPeriods(IDevice device, string formatName)
        {
            var format = device.Formats.Single();

            // Empty comments are dropped and the rest joined with CRLF, so "Cord", "worn", "", ""
            // become the two-line note asserted below.
            var asset = Single(Parse(format, StreamRecord("A1", Fields, "Cord", "worn", "", "")));

            Assert.StartsWith(formatName + ":", format.Fingerprint);
            var test = asset.Tests.Single();
            Assert.Equal(("A1", new DateTime(2024, 3, 5, 14, 30, 0), "Jo", "SN123", "Cord\r\nworn"), (asset.AssetId, test.Date, test.Person, test.InstrumentSerial, test.Notes));
            Assert.Equal((12, (int?)RetestPeriodUnitEnum.Decades, 12), (asset.RetestPeriod, asset.RetestPeriodUnitId, asset.RetestPeriodVisual));
            // Assert.Subset checks that every parsed result is one of these seven strings; a
            // device may leave some out.
            Assert.Subset(new HashSet<string>(Results(asset)), new HashSet<string>
            {
                "Visual P ", "Earth Current I 4A", "Earth P <0.08Ohm", "Insulation P >99.9MOhm", "Class I Leakage P 0.21mA", "Polarity P ", "Leakage Voltage I 230V",
            });
            // Earth is the one result checked for a limit, and Earth Current must appear exactly
            // once.
            Assert.Equal("1mOhm", test.TestResults.First(r => r.Description == "Earth").Limit);
            Assert.Single(test.TestResults, r => r.Description == "Earth Current");
        }

        [Fact]
        public void SupernovaXE_MapsCommentsToMakeModelDescriptionAndNotes_AndCoverGuardsToCordAndPlug()
        {
            // The four comments go, in order, to make, model, notes and description; the lone
            // field 0xDF gives three visual results on the XE.
            var asset = Single(Parse(new SupernovaXE().Formats.Single(), StreamRecord("A1", new byte[] { 0xDF }, "Acme", "K2", "Scorched", "Kettle")));

            Assert.Equal(("Acme", "K2", "Kettle", "Scorched"), (asset.Make, asset.Model, asset.Description, asset.Tests.Single().Notes));
            Assert.Equal(new[] { "Visual (Cover/Guards) P ", "Visual (Flexible Cord) P ", "Visual (Plugs) P " }, Results(asset));
            // With no retest field the period stays null, the unit is Today and the visual unit
            // stays null.
            Assert.Equal((null, (int?)RetestPeriodUnitEnum.Today, null), (asset.RetestPeriod, asset.RetestPeriodUnitId, asset.RetestPeriodVisualUnitId));
            // The same 0xDF field on a EuropaPlus yields only the cover/guards result.
            Assert.Equal(new[] { "Visual (Cover/Guards) P " }, Results(Single(Parse(new EuropaPlus().Formats.Single(), StreamRecord("A1", new byte[] { 0xDF }, "", "", "", "")))));
        }

        [Fact]
        public void MergeLeakageClassIAndII_NamesLeakageAndRejectsClassII()
        {
            var merging = new SeawardStreamFormat(new SeawardBaseFormatSettings(true, false));
            var classII = StreamRecord("A2", Bytes((byte)0xF7, StreamValue(0.1f, 1, 1)), "", "", "", "");

            Assert.Contains("Leakage P 0.21mA", Results(Single(Parse(merging, StreamRecord("A1", Fields, "", "", "", "")))));
            Assert.Contains("Class II Leakage P <0.1mA", Results(Single(Parse(new EuropaPlus().Formats.Single(), classII))));
            // Assert.Throws matches the exact type, so the parser must throw System.Exception
            // itself, not a subclass.
            Assert.Throws<Exception>(() => Parse(merging, classII));
        }

        /// <summary>An STX/ETX frame of the PrimeTest 300: record number, length, 0x84, the core record, footer; 02, 03 and 7F escaped with 7F.</summary>
        private static byte[] Frame(byte number, byte[] core)
        {
            // The length counts the core plus the 0x84 byte. Each 02 or 03 in the body becomes 7F
            // followed by the byte or'd with F0, so 02 becomes 7F F2 and 03 becomes 7F F3; 7F
            // becomes 7F 7F.
            var body = Bytes(number, (byte)(core.Length + 1), (byte)((core.Length + 1) >> 8), (byte)0x84, core, (byte)0xC4);
            var escaped = body.SelectMany(b => b == 0x02 || b == 0x03 || b == 0x7F ? new[] { (byte)0x7F, (byte)(b == 0x7F ? 0x7F : b | 0xF0) } : new[] { b });
            return Bytes((byte)0x02, escaped.ToArray(), (byte)0x03);
        }

        [Fact]
        public void PrimeTest300_FramedStreamParsesIntoAssetsResultsAndRetestPeriods()
        {
            // Comments "Chuck loose" plus three empty lines, retest bytes 0x01, 3, then a test
            // code and result bytes that parse into visual, touch current and IEC lead polarity.
            var test = Bytes(TestHead(0x01, "P1", "Drill", "Yard", "Shed", Date7, "Chuck loose\n\n\n", 0x01, 3, "Class II"),
                Text("T-01", 16), new byte[] { 0, 0 }, (byte)0x01, (byte)0x01, (byte)0x40, Value(0.1f, 1, 1), (byte)0x91, (byte)0x01, (byte)0xFF, new byte[3]);
            // Skip(1) drops the leading 'T' of each .sss record; the rest goes into the frame as
            // its core, in frames numbered 4 to 6.
            var stream = Bytes(Frame(4, SssHeader("PrimeTest 300", "PT9").Skip(1).ToArray()), Frame(5, SssRecord(test).Skip(1).ToArray()), Frame(6, SssEnd.Skip(1).ToArray()));

            var asset = Single(new PrimeTest350().Formats.Single().ParseStream(new MemoryStream(stream)));

            var parsed = asset.Tests.Single();
            // The instrument type gains a "Seaward " prefix and the empty comment lines are
            // trimmed from the notes.
            Assert.Equal(("P1", "Drill", "Chuck loose", "Seaward PrimeTest 300", "PT9"), (asset.AssetId, asset.Description, parsed.Notes, parsed.InstrumentType, parsed.InstrumentSerial));
            Assert.Equal((0, (int?)RetestPeriodUnitEnum.Years, 3, (int?)RetestPeriodUnitEnum.Months), (asset.RetestPeriod, asset.RetestPeriodUnitId, asset.RetestPeriodVisual, asset.RetestPeriodVisualUnitId));
            Assert.Equal(new[] { "Visual P ", "Touch Current P <0.1mA", "IEC Lead Polarity P " }, Results(asset));
        }
    }
}
