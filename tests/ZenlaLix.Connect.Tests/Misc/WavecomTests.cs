/*
 * Tests the Wavecom readers: the tab-separated SmartPAT download parsed through its fingerprint,
 * and the CSV export in its two layouts. Each Fact parses a fixture and checks the asset tree, the
 * asset and test fields and the flattened results. Each Theory edits one piece of a fixture and
 * expects a specific error message. For the CSV format that error is a FriendlyException naming
 * the line, with the cause in its inner exception.
 */
using System;
using System.Linq;
using Xunit;
using ZenlaLix.Dal.Exceptions;
using static ZenlaLix.Connect.Tests.Misc.MiscSamples;

namespace ZenlaLix.Connect.Tests.Misc
{
    public sealed class WavecomTests : InvariantCultureTests
    {
        private const string Fingerprint = "WavecomFormat:SmartPAT";

        // Tab-separated download: serial, sites (16 slots), users (6 slots), then one DLS row an asset with its tests.
        private static readonly string[] Download =
        {
            "GSN\t7001234", "O\tACME", "ESL\t1",
            "GSL\tHead Office\tWarehouse" + string.Concat(Enumerable.Repeat("\t$", 14)),
            "GUL\tJB\tAnn\t$\t$\t$\t$", "GFV\t2.1",
            "DLS 0\t1\tA001\tKitchen\tKettle\tAcme\tK2\tSN1\t0\tChipped\t12\t0\t0\t05/03/2024 09:15:30 0 1 0 0"
                + "#TNT_EARTH 125 150#TNT_INSULATION 200 100 500V#TNT_POLARITY 2 0#TNT_POWER_TEST 2301 1250 1000#TNT_RCD_TRIP_TM_30 350 30",
            "DLS 1\t2\tB002\tStore\tLadder\t\t\t\t0\t\t6\t0\t0\t06/03/2024 10:00:00 0 0 0 1",
            "DLS 1\t3\t$\t\t\t\t\t\t0\t\t0\t0\t0",
            "end",
        };

        [Fact]
        public void Wavecom_ParsesTheDownloadOfItsInstrumentType()
        {
            var data = ParseWithFingerprint(Fingerprint, Text(Download));

            // The download has no client name, so each path starts with a slash. DLS 0 rows go to
            // the first GSL site and DLS 1 rows to the second, and the third DLS row, whose asset
            // id is $, adds no asset.
            Assert.Equal(new[] { "/Head Office/Kitchen/A001", "/Warehouse/Store/B002" }, Paths(data));
            var kettle = Assets(data).First();
            // Make joins the make and model fields with a space.
            Assert.Equal(("Kettle", "Acme K2", "SN1", "Chipped", 12), (kettle.Description, kettle.Make, kettle.SerialNumber, kettle.Notes, kettle.RetestPeriod.Value));
            var test = kettle.Tests.Single();
            // InstrumentSerial comes from the GSN row, and the person is a name from the GUL user
            // list.
            Assert.Equal((new DateTime(2024, 3, 5, 9, 15, 30), "SmartPAT", "7001234", "JB"), (test.Date, test.InstrumentType, test.InstrumentSerial, test.Person));
            // Test values are scaled integers. Earth 125 and limit 150 become 1.25 and 1.5, and
            // power 2301, 1250 and 1000 become 230.1 V, 1.25 A and 1 PF. The RCD entry splits into
            // a trip time of 35 mS from 350 and a trip current of 30 mA, while insulation 200 and
            // 100 are shown unscaled.
            Assert.Equal(new[] { "Visual P", "Earth P 1.25 Ohm 1.5", "Insulation 500V P 200 KOhm 100", "Polarity P",
                "Power Measurement Voltage I 230.1 V", "Power Measurement Current I 1.25 A", "Power Measurement Factor I 1 PF",
                "RCD Trip Time P 35 mS 300", "RCD Trip Current I 30 mA" }, Results(test));
            var ladder = Assets(data).Last();
            // With both make and model empty, Make is an empty string rather than a lone space.
            Assert.Equal(("", "Ann"), (ladder.Make, ladder.Tests.Single().Person));
            Assert.Equal(new[] { "Visual F" }, Results(ladder.Tests.Single()));
        }

        [Theory]
        [InlineData("GFV\t2.1", "GFX\t2.1", "Unknown row type: \"GFX\".")]
        [InlineData("#TNT_POLARITY 2 0", "#TNT_FLASH 2 0", "Unknown test type.")]
        [InlineData("GSL\tHead Office", "GSL\t?", "The device returned an empty data set, possibly because it was not initialised with the correct O code.")]
        public void Wavecom_RejectsWhatItCannotRead(string part, string replacement, string message)
        {
            // A line that starts with the part is replaced whole, so the GSL row loses every site
            // name. Otherwise the part is replaced inside the line, as for the test code in the
            // DLS row.
            var lines = Download.Select(l => l.StartsWith(part) ? replacement : l.Replace(part, replacement)).ToArray();

            Assert.Equal(message, Assert.ThrowsAny<Exception>(() => ParseWithFingerprint(Fingerprint, Text(lines))).Message);
        }

        // First layout: each line names its own site, location and fields ("Site:", name, "Location:", name, field names, values).
        private static readonly string[] LabelledCsv =
        {
            "Report,Site:,Head Office,Location:,Kitchen,Barcode,Description,Status,Next Due,Freq,Make,A001,Kettle,P,5/3/2025 00:00,1 y,Acme",
            "Report,Site:,Head Office,Location:,Kitchen,Barcode,Description,Status,Next Due,Last Test,Freq,A002,Lamp,F,1/6/2024,2024-03-01,6 m",
        };

        // Second layout: one header line.
        private static readonly string[] TabularCsv =
        {
            "Customer,Site,Location,Sub Location,Equipment Category,Barcode,Make,Model,Description,Old Barcode,Asset No,Serial No,Current Status,Last Test Date,Last Test Time,Frequency,Test Due,Test Sequence,Comments,User",
            "Acme,Head Office,Kitchen,Shelf,Kettles,A001,Acme,K2,Kettle,,N1,SN1,Pass,05/03/2024,09:15 AM,12M,05/03/2025,Class I,Chipped,JB",
            "Acme,Head Office,Store,,Tools,B002,,,Drill,,,,Not Tested,06/03/2024,02:30 PM,1Y,,,,Ann",
        };

        [Fact]
        public void WavecomCsv_ReadsBothLayouts()
        {
            var labelled = ParseWithFingerprint("WavecomCsvFormat", Text(LabelledCsv));

            // The labelled layout has no client column, so both paths start with a slash.
            Assert.Equal(new[] { "/Head Office/Kitchen/A001", "/Head Office/Kitchen/A002" }, Paths(labelled));
            var kettle = Assets(labelled).First();
            // Freq 1 y becomes 12 with unit id 1. With no Last Test column, the kettle's test date
            // lands one year before its Next Due of 5/3/2025, read day first.
            Assert.Equal(("Kettle", "Acme", 12, 1, new DateTime(2024, 3, 5)), (kettle.Description, kettle.Make, kettle.RetestPeriod.Value, kettle.RetestPeriodUnitId.Value, kettle.Tests.Single().Date));
            Assert.Equal(new[] { "Manual P" }, Results(kettle.Tests.Single()));
            var lamp = Assets(labelled).Last();
            // The lamp's Freq 6 m gives 6, and its date is taken from Last Test.
            Assert.Equal((6, new DateTime(2024, 3, 1)), (lamp.RetestPeriod.Value, lamp.Tests.Single().Date));

            var tabular = ParseWithFingerprint("WavecomCsvFormat", Text(TabularCsv));

            // Sub Location is joined to Location with a slash, so the location name here is
            // Kitchen/Shelf.
            Assert.Equal(new[] { "Acme/Head Office/Kitchen/Shelf/A001", "Acme/Head Office/Store/B002" }, Paths(tabular));
            kettle = Assets(tabular).First();
            var test = kettle.Tests.Single();
            // Make joins Make and Model, Equipment Category becomes the customer asset type, and
            // Asset No lands in the asset notes.
            Assert.Equal(("Kettle", "Acme K2", "Kettles", "SN1", "N1", 12, 1), (kettle.Description, kettle.Make, kettle.CustomerAssetType.Name, kettle.SerialNumber, kettle.Notes, kettle.RetestPeriod.Value, kettle.RetestPeriodUnitId.Value));
            // The date and time columns combine into one value. Comments become the test notes and
            // Test Sequence the procedure reference.
            Assert.Equal((new DateTime(2024, 3, 5, 9, 15, 0), "JB", "Chipped", "Class I"), (test.Date, test.Person, test.Notes, test.ProcedureRef));
            Assert.Equal(new[] { "Manual P" }, Results(test));
            var drill = Assets(tabular).Last();
            // 02:30 PM is read as 14:30, and 1Y gives the same 12 as 12M.
            Assert.Equal((new DateTime(2024, 3, 6, 14, 30, 0), 12), (drill.Tests.Single().Date, drill.RetestPeriod.Value));
            // Current Status Pass becomes a single Manual P result, and Not Tested becomes Not
            // Tested with status I.
            Assert.Equal(new[] { "Not Tested I" }, Results(drill.Tests.Single()));
        }

        [Theory]
        [InlineData(true, "Barcode,", "Code,", "Missing mandatory field \"Barcode\".")]
        [InlineData(true, "1 y", "1 q", "Unhandled retest interval unit \"q\".")]
        [InlineData(true, "Next Due,Freq,Make", "Next Due,Make,X", "Must specify either \"Freq\" or \"Last Test\" field.")]
        [InlineData(false, "1Y", "1 Year", "Unrecognised retest interval unit. Value was \" \".")]
        public void WavecomCsv_ReportsTheLineItCannotRead(bool labelled, string part, string replacement, string inner)
        {
            // Replace touches every line containing the part. Barcode is replaced in both labelled
            // lines, while the Freq and 1 y cases change only the first.
            var lines = (labelled ? LabelledCsv : TabularCsv).Select(l => l.Replace(part, replacement)).ToArray();

            var ex = Assert.Throws<FriendlyException>(() => ParseWithFingerprint("WavecomCsvFormat", Text(lines)));
            // The outer message names the line: 1 for the first labelled line, and 2 for the drill
            // row, which is the second row under the tabular header.
            Assert.Equal((labelled ? "Error when reading line 1." : "Error when reading line 2.", inner), (ex.Message, ex.InnerException.Message));
        }
    }
}
