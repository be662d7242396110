/*
 * Checks the KewTech and Fluke text download parsers end to end. Each fixture is an array of
 * instrument lines that MiscSamples turns into a CRLF stream and hands to the format of a named
 * device. The resulting client/site/location/asset tree, the test fields and the flattened results
 * are then compared with expected values. The Theory tests swap one fixture line for a bad one and
 * expect the parser's exact exception message. The invariant-culture base class restores any
 * culture a test changes when the instance is disposed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using static ZenlaLix.Connect.Tests.Misc.MiscSamples;

namespace ZenlaLix.Connect.Tests.Misc
{
    public sealed class KewTechFlukeTests : InvariantCultureTests
    {
        // KT download: value in columns 5-12, unit in 13-16, status in 17.
        private static readonly string[] KewTech =
        {
            "TEST NUMBER 0001", "DATE 12-Mar-19", "APP NO A001", "DESCRIPTION KETTLE", "LOCN KITCHEN", "SITE HEAD OFFICE",
            "FREQUENCY 12", "TEST MODE CLASS I", "USER JB",
            "VISUAL CHECK     P",
            "EARTH CURRENT 25 A",
            "EARTH   1.500 OhmP",
            "INS     >99.9MOhmP",
            "LKGE    0.000 mA S",
            "LEAD CONTINUITY  P",
            "TEXT CHIPPED",
            "",
            "TEST NUMBER 0002", "DATE 13-Mar-2019", "APP NO A001", "LOCN KITCHEN", "SITE HEAD OFFICE",
            "LOAD    2.300 kVAF",
            "T.LEAK  0.000 mA P",
            "END OF DATA",
        };

        [Fact]
        public void KewTech_ParsesTheDownloadIntoSiteLocationAssetAndTests()
        {
            // The second record repeats APP NO A001, so both tests end up on the single asset
            // checked below.
            var data = ParseWithDevice("KEWTECH_KT77", Text(KewTech));

            Assert.Equal(new[] { "/HEAD OFFICE/KITCHEN/A001" }, Paths(data));
            var asset = Assets(data).Single();
            // FREQUENCY 12 gives a retest period of 12 with unit id 1.
            Assert.Equal(("KETTLE", 12, 1), (asset.Description, asset.RetestPeriod.Value, asset.RetestPeriodUnitId.Value));
            var first = asset.Tests.First();
            Assert.Equal((new DateTime(2019, 3, 12), "CLASS I", "CHIPPED", "JB"), (first.Date, first.TestCode1, first.Notes, first.Person));
            // The expected list has no entry for the LKGE row, whose status is S. The LEAD
            // CONTINUITY row appears as Polarity.
            Assert.Equal(new[] { "Visual P", "Earth Current I 25 A", "Earth P 1.5 Ohm", "Insulation P >99.9 MOhm", "Polarity P" }, Results(first));
            var second = asset.Tests.Last();
            // The second date uses a four-digit year (13-Mar-2019) where the first used two
            // digits, so both forms are read.
            Assert.Equal(new DateTime(2019, 3, 13), second.Date);
            Assert.Equal(new[] { "Load F 2.3 kVA", "Touch Leakage P 0 mA" }, Results(second));

            // Under de-DE the comma is the decimal separator, yet parsing again must still give
            // the same results. Values such as 1.500 therefore have to read the same in either
            // culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(Results(first), Results(Assets(ParseWithDevice("KEWTECH_KT77", Text(KewTech))).Single().Tests.First()));
        }

        [Theory]
        [InlineData("LKGE    0.000 mA S", "BOND 1.0", "Line 13 could not be parsed. Text: \"BOND 1.0\"")]
        [InlineData("END OF DATA", "~", "Missing END OF DATA row.")]
        [InlineData("DATE 13-Mar-2019", "DATE 13/03/19", "Unrecognised date format in field testDate.")]
        public void KewTech_RejectsWhatItCannotRead(string line, string replacement, string message)
        {
            // Only array elements equal to the whole line are replaced. The LKGE row sits at
            // zero-based index 13, the number the expected message reports.
            var lines = KewTech.Select(l => l == line ? replacement : l).ToArray();

            // These cases go through the KEWTECH_KT75 device rather than KT77. ThrowsAny also
            // accepts exception types derived from Exception.
            var ex = Assert.ThrowsAny<Exception>(() => ParseWithDevice("KEWTECH_KT75", Text(lines)));
            Assert.Equal(message, ex.Message);
        }

        private static readonly string[] Fluke =
        {
            "MODEL 6500", "SN 12345678", "",
            "TEST NUMBER 1", "DATE 12-Mar-19", "APP NO A001", "TEST MODE CLASS I", "SITE HEAD OFFICE",
            "SITE1     ACME LTD", "SITE2      LONDON", "USER JB",
            "VISUAL CHECK P",
            "BOND RANGE 200mA", "EARTH 0.05 Ohm P", "LIMIT 0.10",
            "INS 500V", "INS 1 >299 MOhm P", "LIMIT 1.0",
            "LKGE 0.25 mA F", "LIMIT 0.20",
            "RCD 30 mA 180 DEG", "RCD 18 ms P", "LIMIT 300",
            "DES1  KETTLE", "DES2  ", "DES3  ", "LOC1  KITCHEN", "LOC2  ", "TEXT1 CHIPPED", "TEXT2 ", "",
            "TEST NUMBER 2", "DATE 13-Mar-19", "APP NO B002", "TEST MODE CLASS II", "SITE HEAD OFFICE",
            "SITE1     ACME LTD", "SITE2      LONDON", "USER JB",
            "VISUAL CHECK F", "",
            "END OF DATA",
        };

        [Fact]
        public void Fluke_ParsesTheFlkFileIntoClientSiteLocationAssetAndTests()
        {
            var data = ParseWithDevice("FLUKE", Text(Fluke));

            // The client name joins SITE1 and SITE2 with a space. The second record has no LOC1
            // line, so its asset goes under Unknown Location.
            Assert.Equal(new[] { "ACME LTD LONDON/HEAD OFFICE/KITCHEN/A001", "ACME LTD LONDON/HEAD OFFICE/Unknown Location/B002" }, Paths(data));
            var test = Assets(data).First().Tests.Single();
            // InstrumentType prefixes the MODEL header value with Fluke, and InstrumentSerial
            // comes from the SN header line.
            Assert.Equal(("KETTLE", new DateTime(2019, 3, 12), "CLASS I", "JB", "CHIPPED", "Fluke 6500", "12345678"),
                (test.Asset.Description, test.Date, test.Name, test.Person, test.Notes, test.InstrumentType, test.InstrumentSerial));
            // Each result draws on neighbouring rows. The value row gives status, value and unit,
            // and the following LIMIT row gives the limit. The preceding range or voltage row
            // (BOND RANGE 200mA, INS 500V) becomes the output, and 180 DEG from the RCD line ends
            // up in the description.
            Assert.Equal(new[] { "Visual check P", "Earth Bond P 0.05 Ohm 0.10 200mA", "Insulation P >299 MOhm 1.0 500V",
                "Leakage F 0.25 mA 0.20", "RCD Trip Time 180° P 18 ms 300" }, Results(test));
            Assert.Equal(new[] { "Visual check F" }, Results(Assets(data).Last().Tests.Single()));
            // The same lines joined without the trailing CRLF that Text adds must give the same
            // paths, so a last line with no terminator is still read.
            Assert.Equal(Paths(data), Paths(ParseWithDevice("FLUKE", new MemoryStream(System.Text.Encoding.ASCII.GetBytes(string.Join("\r\n", Fluke))))));
        }

        [Theory]
        [InlineData("END OF DATA", "", typeof(Exception), "Data not terminated correctly. Was the download interrupted?")]
        [InlineData("TEXT2 ", "TEXT2 \r\nPAT 1", typeof(InvalidDataException), "Unrecognised line: \"PAT 1\"")]
        [InlineData("APP NO B002", "APP B002", typeof(InvalidDataException), "Line did not start with expected identifier \"APP NO\".")]
        public void Fluke_RejectsWhatItCannotRead(string line, string replacement, Type exceptionType, string message)
        {
            // Replacing TEXT2 with a two-line string inserts an extra PAT 1 line. Replacing END OF
            // DATA with an empty string leaves the download without its terminator.
            var lines = Fluke.Select(l => l == line ? replacement : l).ToArray();

            // Assert.Throws with a Type demands that exact type, so typeof(Exception) fails if the
            // parser throws a subclass.
            var ex = Assert.Throws(exceptionType, () => ParseWithDevice("FLUKE", Text(lines)));
            Assert.Equal(message, ex.Message);
        }
    }
}
