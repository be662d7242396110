/*
 * Parses one small sample per CSV export format through Parse, choosing the format and its options
 * by fingerprint, and checks the resulting paths, asset summaries and test summaries. Lines joins
 * rows with CRLF, and SimplyPatsRow builds fixed-width rows by field index. The SimplyPats test
 * also calls ParseStream directly so it can count progress callbacks. The class derives from
 * InvariantCultureTests.
 */
using System;
using System.Linq;
using Xunit;
using ZenlaLix.Connect.Tests.Misc;
using static ZenlaLix.Connect.Tests.Files.FileSamples;

namespace ZenlaLix.Connect.Tests.Files
{
    /// <summary>
    /// The CSV export formats, one sample each.
    /// </summary>
    public sealed class CsvFormatTests : InvariantCultureTests
    {
        /// <summary>
        /// Rows are joined with CRLF, with no trailing line break.
        /// </summary>
        private static string Lines(params string[] lines) => string.Join("\r\n", lines);

        [Fact]
        public void Trio_ReadsTheRowsAfterItsTwoHeaderLines()
        {
            // The second row uses a two-digit year with dashes and asset number 0, and its N/A
            // retest leaves no interval.
            var data = Parse("TrioFormat", Lines(
                "TRIO PAT export",
                "Customer,Site,Location,User,No,Date,Time,Description,Asset,Visual,Tag,Current,Type,Result,Insulation,Leakage,Earth,-,Trip 0,Trip 180,Notes,Instrument,Serial,Retest,Next",
                "Acme,Head Office,Kitchen,Tom,1,01/03/2024,9:30,Kettle,A1,P,T1,0,0,P,299,0.2,0.05,0,0,0,ok,TRIO,SN1,12,01/03/2025",
                "Acme,Head Office,Kitchen,Tom,2,02-03-24,10:05,Wall RCD,0,N,T2,0,13,F,0,0,0,0,25,310,,TRIO,SN1,N/A,N/A"));

            // The asset numbered 0 is keyed by its description instead.
            Assert.Equal(new[] { "Acme/Head Office/Kitchen/A1", "Acme/Head Office/Kitchen/Wall RCD" }, Paths(data));
            var kettle = Asset(data, "A1");
            Assert.Equal("Kettle||||12 months|", Summary(kettle));
            var test = kettle.Tests.Single();
            // Type 0 names the test Earthed Appliance; the overall Result feeds Electrical Test,
            // the visual P passes, and the measured values carry units and I.
            Assert.Equal("2024-03-01 09:30 Earthed Appliance: Electrical Test=:P; Visual=P:P; Insulation Resistance=299 MOhm:I; Leakage Current=0.2 mA:I; Earth Resistance=0.05 Ohm:I", Summary(test));
            // The third result, insulation, carries a 1 MOhm limit.
            Assert.Equal(("T1", "SN1", "1 MOhm"), (test.TestTag, test.InstrumentSerial, test.TestResults.ElementAt(2).Limit));
            var rcd = Asset(data, "Wall RCD");
            Assert.Equal("Wall RCD|||||", Summary(rcd));
            // Type 13 names the test 30mA Fixed RCD, and the Trip 0 and Trip 180 columns become
            // trip times in milliseconds.
            Assert.Equal("2024-03-02 10:05 30mA Fixed RCD: Electrical Test=:F; Trip time RCD 0°=25 ms:I; Trip time RCD 180°=310 ms:I", Summary(rcd.Tests.Single()));
        }

        [Fact]
        public void Vip_ReadsAssetsAndTheirFourChecks()
        {
            // VIP rows have no header and no client, so every path starts empty; the ladder row
            // has no asset id and has class *.
            var data = Parse("VipFormat", Lines(
                "Head Office,Kitchen,A1,Kettle,Swan,K1,S1,1,230,13,3000,01/03/2024,PASS,Tom,EARTH,0.05,INSULATION >,299,P-N FUSE OK,Y,VISUAL CHECK OK,N",
                "Head Office,Store,,Ladder,,,,*,,,,,,,,,,,,,,"));

            Assert.Equal(new[] { "/Head Office/Kitchen/A1", "/Head Office/Store/Ladder" }, Paths(data));
            var kettle = Asset(data, "A1");
            // Make and model are joined with a space, and voltage, fuse and wattage go into the
            // notes with their units.
            Assert.Equal("Kettle|Swan K1|S1|1||230V, 13A, 3000W", Summary(kettle));
            // PASS gives the overall test P, and the Y and N after FUSE OK and VISUAL CHECK OK
            // become Pass and F.
            Assert.Equal(("2024-03-01 00:00 : Test=:P; Earth=0.05:I; Insulation=299:I; Fuse=Pass:I; Visual=:F", "Tom"), (Summary(kettle.Tests.Single()), kettle.Tests.Single().Person));
            // Class * leaves no class id, no date means no test is made, and the notes are empty
            // rather than null.
            Assert.True(Asset(data, "Ladder").ClassId == null && !Asset(data, "Ladder").Tests.Any() && Asset(data, "Ladder").Notes == "");
        }

        [Fact]
        public void Safety1stXpressCsv_ReadsAssetsWithTheirLastTest()
        {
            var data = Parse("Safety1stXpressCsvFormat", Lines(
                "Site,Location,Asset Number,Description,Make & Model,Serial Number,Asset Type,Asset Status,Category,Last Test,Last Date,Last Result,Next Test,Next Date,Reference,LinkedTo,Class",
                "Head Office,Kitchen,A1,Kettle,Swan K1,S1,Appliance,In Use,Kitchen,Full Test,2024-03-01,fail,Full Test,2024-09-01,R1,A0,II",
                "Head Office,Kitchen,A2,Lamp,,,,,,Visual,2024-03-01,,Visual,2025-03-01,,,I"));

            Assert.Equal(new[] { "/Head Office/Kitchen/A1", "/Head Office/Kitchen/A2" }, Paths(data));
            // An empty Last Result leaves the result blank, and the test takes its name from Last
            // Test.
            Assert.Equal("2024-03-01 00:00 Visual: Visual=:", Summary(Asset(data, "A2").Tests.Single()));
            var kettle = Asset(data, "A1");
            // Class II gives 2, and the 6 months is the span from Last Date 2024-03-01 to Next
            // Date 2024-09-01; status, category, reference and link fill the notes on separate
            // CRLF lines.
            Assert.Equal("Kettle|Swan K1|S1|2|6 months|In Use\r\nKitchen\r\nReference: R1\r\nLinked to: A0", Summary(kettle));
            // The lower-case fail still gives F.
            Assert.Equal("2024-03-01 00:00 Full Test: Full Test=:F", Summary(kettle.Tests.Single()));
        }

        /// <summary>
        /// This format reads no stream, so parsing anything throws NotImplementedException.
        /// </summary>
        [Fact]
        public void Safety1stXpress_IsAOnceOffImporterThatReadsNoStream()
            => Assert.Throws<NotImplementedException>(() => Parse("Safety1stXpressFormat", "Site"));

        [Fact]
        public void WinPatsCsv_ReadsCustomersAssetsAndFrequencies()
        {
            // The empty row is skipped, the literal null counts as missing, the NA sub-location is
            // omitted, and day-first dates such as 12/3/2024 read as 12 March.
            var data = Parse("WinPatsCsvFormat", Lines(
                "Customer,Site,Location,SubLocation,Equipment Category,Barcode,Make,Model,Description,Asset No,Serial No,Current Status,Last Test Date,Frequency,Test Due,Test Sequence,Comments,User",
                "Acme,Head Office,Kitchen,Shelf,Appliance,QR1,Swan,K1,Kettle,A1,S1,Pass,1/3/2024,1Y,1/3/2025,Full,null,Tom",
                ",,,,,,,,,,,,,,,,,",
                "Acme,Head Office,Kitchen,NA,,QR2,,,Drill,null,null,Fail,12/3/2024,2w,,Visual,cracked,Ann"));

            Assert.Equal(new[] { "Acme/Head Office/Kitchen/QR1", "Acme/Head Office/Kitchen/QR2" }, Paths(data));
            var kettle = Asset(data, "QR1");
            // Barcode keys the asset and the category is bracketed after the description; 1Y
            // becomes 12 months, and the sub-location and asset number go into the notes.
            Assert.Equal("Kettle [Appliance]|Swan K1|S1||12 months|Sublocation: Shelf.\r\nAsset No: A1", Summary(kettle));
            Assert.Equal(("2024-03-01 00:00 : Full=:P", null, "Tom"), (Summary(kettle.Tests.Single()), kettle.Tests.Single().Notes, kettle.Tests.Single().Person));
            var drill = Asset(data, "QR2");
            Assert.Equal(("Drill||||2 weeks|", "2024-03-12 00:00 : Visual=:F", "cracked"), (Summary(drill), Summary(drill.Tests.Single()), drill.Tests.Single().Notes));
        }

        [Fact]
        public void DraveNexCsv_ReadsEachRowAsAnAssetsTest()
        {
            // The rows carry no client, site or location columns, so the asset sits under empty
            // path segments.
            var data = Parse("DraveNexCsvFormat:Csv", Lines(
                "Test Category,Sub Category,Standard,Procedure Reference,Asset Number,Tested,Result,Interval,Comments,Technician,Calibration Certificate,Ohms (PED),Test Voltage,Wet Test Complete",
                "Gloves,Class 0,EN 60903,P1,G1,1/3/24,Pass,6,ok,Tom,C123,1.5,1000,Yes"));

            Assert.Equal(new[] { "///G1" }, Paths(data));
            var test = Asset(data, "G1").Tests.Single();
            // Each extra column becomes a named result with its unit, Result gives the overall P,
            // and the short date 1/3/24 reads as 1 March 2024.
            Assert.Equal("2024-03-01 00:00 Gloves: Test sub category: Class 0=:I; Overall result=:P; Calibration certificate=C123:I; PED=1.5 Ohm:I; Test voltage=1000 V:I; Wet test completed=Yes:I", Summary(test));
            Assert.Equal(("EN 60903", "P1", "ok", "Tom"), (test.Standard, test.ProcedureRef, test.Notes, test.Person));
        }

        /// <summary>
        /// Fills a 77-field row by index; unset slots stay null, which string.Join writes as empty
        /// fields.
        /// </summary>
        private static string SimplyPatsRow(params (int Index, string Value)[] fields)
        {
            var row = new string[77];
            foreach (var (index, value) in fields) row[index] = value;
            return string.Join(",", row);
        }

        [Fact]
        public void SimplyPats_ReadsTheVersion4ExportAndShiftsItsHierarchyUpWhenAsked()
        {
            // A title line and a column-name row come before the data rows; dates are wrapped in
            // #, and each value sits at the field index the format reads it from.
            var file = Lines(
                "SimplyPats export",
                SimplyPatsRow((0, "Description"), (1, "Id")),
                SimplyPatsRow((0, "Kettle"), (1, "A1"), (2, "#2024-03-01 09:30:00#"), (3, "12"), (4, "Tom"), (5, "PAT123"), (6, "Head Office"), (7, "Kitchen"), (8, "TC1"),
                    (10, "P"), (11, "y"), (12, "0.05"), (13, "0.1"), (14, "25A"), (15, "P"), (16, "299"), (17, "1"), (18, "500"), (19, "P"), (20, "0.9"), (23, "S"),
                    (50, "Shelf 2"), (51, "S1"), (52, "I"), (53, "13"), (65, "6"), (68, "N")),
                SimplyPatsRow((0, "Drill"), (1, "A2"), (2, "#2024-03-02#"), (3, "24"), (6, "Annex"), (7, "Kitchen"), (10, "F"), (50, "Bin"), (52, "II"), (53, "NA"), (65, "0")));

            var progress = 0;
            // ParseStream is called directly so a progress handler can be passed; here it fires
            // twice, matching the two data rows.
            var data = Core.DevicesAndFormatsManager.GetFormatFromFingerprint("SimplyPatsFormat:ShiftUpFromField:").ParseStream(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(file)), (s, e) => progress++);

            Assert.Equal(2, progress);

            Assert.Equal(new[] { "/Head Office/Kitchen/A1", "/Annex/Kitchen/A2" }, Paths(data));
            var kettle = Asset(data, "A1");
            // Field 3 (12) and field 65 (6) give 12 months / 6 months, and fuse field 53 gives 13.
            Assert.Equal(("Kettle||S1|1|12 months / 6 months|", 13.0), (Summary(kettle), kettle.Fuse));
            var test = kettle.Tests.Single();
            Assert.Equal("2024-03-01 09:30 : Visual=:P; Polarity=:P; Continuity=0.05 Ohm:P; Continuity Current=25 A:I; Insulation=299 MOhm:P; Insulation Voltage=500 V:I; Visual Socket=:F", Summary(test));
            // Without ShiftUpNotes, field 50 becomes the test's notes.
            Assert.Equal(("PAT123", "TC1", "Tom", "Shelf 2"), (test.InstrumentSerial, test.TestCode1, test.Person, test.Notes));
            var drill = Asset(data, "A2");
            // The drill's NA fuse reads as 0, and its visual period of 0 shows as 0 months.
            Assert.Equal(("Drill|||2|24 months / 0 months|", 0.0, "2024-03-02 00:00 : Visual=:F"), (Summary(drill), drill.Fuse, Summary(drill.Tests.Single())));

            // With ShiftUpNotes after ShiftUpFromField, the site becomes the client, the location
            // becomes the site, and field 50 becomes the location.
            var shifted = Parse("SimplyPatsFormat:ShiftUpFromField:ShiftUpNotes", file);

            Assert.Equal(new[] { "Head Office/Kitchen/Shelf 2/A1", "Annex/Kitchen/Bin/A2" }, Paths(shifted));
        }

        [Theory]
        [InlineData("SimplyPats")]
        [InlineData("KewTech")]
        public void SimplyPatsCsv_ReadsTheClientThenOneTestARow(string branding)
        {
            // The first line names the branding. It is followed by a client header and row, a
            // blank line, and a result header whose first 40 names are placeholders.
            var data = Parse("SimplyPatsCsvFormat:" + branding, Lines(
                (branding == "KewTech" ? "Kewtech" : "SimplyPats") + " App Version,2.1",
                "Company,First Name,Last Name,Middle Name,Address 1,Address 2,Town,County,Postcode,Country,Phone,Mobile,Email",
                "Acme,John,Smith,Q,1 High St,,Leeds,,LS1 1AA,UK,0123,0777,office@acme.test",
                "",
                string.Join(",", Enumerable.Range(0, 40).Select(i => "H" + i)) + ",Earth Leakage,PAT Label",
                "1,A1,Kettle,01/03/2024 09:30,,Head Office,Kitchen,I,Tom,ok,12,0.5,PAT1,Swan,K1,S1,13,,seen,,Full,,Pass,Pass,0.1,0.05,Pass,1,>299,Pass,0.75,0.2,Skip,30,300,25,Pass,40,15,Pass,Fail,Skip"));

            var client = data.Clients.Single();
            // The contact name is ordered first, middle, last; the non-empty address parts are
            // joined with spaces, and Mobile takes the mobile column.
            Assert.Equal(("Acme", "John Q Smith", "1 High St Leeds LS1 1AA UK", "0777"), (client.Name, client.ContactName, client.Address, client.Mobile));
            Assert.Equal(new[] { "Acme/Head Office/Kitchen/A1" }, Paths(data));
            var kettle = Asset(data, "A1");
            // The 12 and 0.5 after the notes give 12 months / 2 weeks, and fuse 13 is read as a
            // number.
            Assert.Equal(("Kettle|Swan K1|S1|1|12 months / 2 weeks|", 13.0), (Summary(kettle), kettle.Fuse));
            var test = kettle.Tests.Single();
            Assert.Equal("2024-03-01 09:30 Full: Visual Test=:P; Polarity=:P; Continuity=0.05 Ohm:P; Insulation=>299 MOhm:P; RCD Rating=30 mA:I; RCD X1 Current=25 delta T mS:P; RCD X5 Current=15 delta T mS:P; Earth Leakage=:F", Summary(test));
            // The two notes columns, ok and seen, are joined with a bare LF.
            Assert.Equal(("ok\nseen", "PAT1"), (test.Notes, test.InstrumentSerial));
        }

        [Fact]
        public void CsvSimple_ReadsNamedColumnsAndResultGroups()
        {
            // Header names match regardless of case. Value, Unit and Result columns sharing a
            // prefix form one result, Test, Result, Unit and Status form another, and cf_ columns
            // become custom fields.
            var data = Parse("CsvSimpleFormat", Lines(
                "Client Name,site,LOCATION NAME,Asset Id,Asset Description,Test Date,Pass/Fail,Retest (Months),Earth Continuity Value,Earth Continuity Unit,Earth Continuity Result,Test,Result,Unit,Status,cf_Colour",
                "Acme,Head Office,Kitchen,A1,Kettle,01/03/2024,Pass,12,0.05,Ohm,Pass,Differential Leakage,0.21,mA,p,Red",
                "Acme,Head Office,Kitchen,A2,,2024-03-02 10:15:00,Fail,,,,,Visual,,,F,",
                "Acme,Head Office,Store,A3"));

            // The four-field A3 row still yields an asset.
            Assert.Equal(new[] { "Acme/Head Office/Kitchen/A1", "Acme/Head Office/Kitchen/A2", "Acme/Head Office/Store/A3" }, Paths(data));
            var kettle = (Dal.ImportAsset)Asset(data, "A1");
            // The custom field key is upper-cased inside a JSON object.
            Assert.Equal(("Kettle||||12 months|", "{\"CF_COLOUR\":\"Red\"}"), (Summary(kettle), kettle.CustomFieldValues));
            // Status p reads as a pass, and the Pass/Fail column adds no result of its own.
            Assert.Equal("2024-03-01 00:00 : Earth Continuity=0.05 Ohm:P; Differential Leakage=0.21 mA:P", Summary(kettle.Tests.Single()));
            Assert.Equal("2024-03-02 10:15 : Visual=:F", Summary(Asset(data, "A2").Tests.Single()));
            // A2 has no description, so its id is used as the description.
            Assert.Equal("A2", Asset(data, "A2").Description);
        }
    }
}
