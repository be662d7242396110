/*
 * Builds workbooks in memory with the FileSamples helpers, parses each one through the format its
 * fingerprint string names, and checks the result through the Summary, Paths and Asset helpers, so
 * any change in how a format reads shows up as a changed string. Rows are object arrays written
 * from cell A1, and a null leaves a cell empty. Xlsx cells keep whatever type they are given,
 * while the Xls helper writes only string, double and DateTime cells. Each test covers one format,
 * and several check more than one case within it.
 */
using System;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using Xunit;
using ZenlaLix.Connect.Tests.Misc;
using static ZenlaLix.Connect.Tests.Files.FileSamples;

namespace ZenlaLix.Connect.Tests.Files
{
    /// <summary>
    /// The Excel export formats, one workbook each, built here.
    /// </summary>
    public sealed class ExcelFormatTests : InvariantCultureTests
    {
        /// <summary>
        /// Returns its params array as the row itself, so rows can be written inline; Row() gives
        /// an empty row.
        /// </summary>
        private static object[] Row(params object[] cells) => cells;

        /// <summary>
        /// Runs once for each workbook kind. The suffix after the colon in the fingerprint picks
        /// the reader, and the same rows are written either as a one-sheet BIFF2 file or as an xlsx
        /// sheet named Sheet1.
        /// </summary>
        [Theory]
        [InlineData("Xlsx")]
        [InlineData("Xls")]
        public void DraveNexExcel_ConvertsTheSheetAndReadsItsOtherHeaderNames(string kind)
        {
            // Uses the export's other header names. Every cell is a string, double, DateTime or
            // null, which are the only kinds Xls writes, and null cells get no record at all
            // rather than an empty one.
            var rows = new[]
            {
                Row("product_category", "product_subcategory", "zblank1", "zblank2", "Client Asset ID", "Last Tested Date", "Last Tested Result", "Interval", "Last Tested Comment", "Tested By", "Cal Cert", "Ohms", "Test Voltage", "Wet_Stick_Tested"),
                Row("Gloves", "Class 0", "EN 60903", null, "G1", new DateTime(2024, 3, 1, 14, 5, 0), "Pass", 6.0, "ok, dry", "Tom", null, 1.5, null, "Yes"),
            };

            var data = Parse("DraveNexCsvFormat:" + kind, kind == "Xls" ? Xls(rows) : Xlsx(("Sheet1", rows)));

            var test = Asset(data, "G1").Tests.Single();
            Assert.Equal("2024-03-01 14:05 Gloves: Test sub category: Class 0=:I; Overall result=:P; PED=1.5 Ohm:I; Wet test completed=Yes:I", Summary(test));
            // EN 60903, the only value under the zblank headers, ends up as the Standard, and the
            // comma inside 'ok, dry' is kept whole in Notes.
            Assert.Equal(("EN 60903", null, "ok, dry", "Tom"), (test.Standard, test.ProcedureRef, test.Notes, test.Person));
        }

        [Fact]
        public void ExcelSimple_ReadsThePatExportSheetWithItsResultGroups()
        {
            // The first sheet is not named PAT Export and must be passed over. The A2 row stops
            // after its Visual Period cell, so its later columns are simply absent, and its test
            // date is a bare number rather than a DateTime.
            var file = Xlsx(
                ("Notes", new[] { Row("Not this sheet") }),
                ("PAT Export", new[]
                {
                    Row("Client Name", "Site Name", "Location", "Asset Id", "Description", "Asset Class", "Asset Type", "Last Full Test Date", "Last Full Test Result", "Test Period", "Visual Period",
                        "Earth Value", "Earth Unit", "Earth Result", "User Test Name", "User Value", "User Unit", "User Result", "Asset Make", "Model", "Asset Serial", "Tested By", "End of Life", "Old Asset Id"),
                    Row("Acme", "Head Office", "Kitchen", "A1", "Kettle", "Class I", "Appliance", new DateTime(2024, 3, 1), "Passed", "12 Months", "6 Months",
                        0.05, "Ohm", "Pass", "Flash", 2.1, "mA", "Fail", "Swan", "K1", "S1", "Tom", 45000.0, "OLD-1"),
                    Row("Acme", "Head Office", "Store", "A2", null, null, null, 45352.0, "Failed", null, "No Re-Test"),
                }));

            var data = Parse("ExcelSimpleFormat", file);

            // Each path is client/site/location/asset id, in the order of the rows.
            Assert.Equal(new[] { "Acme/Head Office/Kitchen/A1", "Acme/Head Office/Store/A2" }, Paths(data));
            // The cast reaches members that only the imported asset type has, such as
            // EndOfLifeDate.
            var kettle = (Dal.ImportAsset)Asset(data, "A1");
            // ClassId stays empty while the Asset Class text goes to AssetClass.Description. The
            // numeric End of Life cell, 45000.0, is expected back as a DateTime.
            Assert.Equal(("Kettle|Swan|S1||12 months / 6 months|", "K1", "Class I", "Appliance", new DateTime(2023, 3, 15)), (Summary(kettle), kettle.Model, kettle.AssetClass.Description, kettle.CustomerAssetType.Name, kettle.EndOfLifeDate));
            // The test has no name, so its summary starts with ' : '. The Earth value, unit and
            // result columns form one result. The User group takes its description from the User
            // Test Name cell, and its 'Fail' maps to F.
            Assert.Equal(("2024-03-01 00:00 : Earth=0.05 Ohm:P; Flash=2.1 mA:F", "Tom"), (Summary(kettle.Tests.Single()), kettle.Tests.Single().Person));
            // The Old Asset Id cell records a rename from that id to the row's own asset id.
            Assert.Equal(("OLD-1", "A1"), (data.AssetIdChanges.Single().OldAssetId, data.AssetIdChanges.Single().NewAssetId));
            var store = Asset(data, "A2");
            // With no Description, A2 falls back to its asset id. Its numeric date cell reads as
            // the same day as the kettle's, and 'Failed' under Last Full Test Result becomes a
            // Full result with status F.
            Assert.Equal(("A2", "2024-03-01 00:00 : Full=:F"), (store.Description, Summary(store.Tests.Single())));
        }

        [Fact]
        public void ExcelSimple_KeepsAFailedVisualBeforeItsDate_AndReadsAResultGroupWithoutAValue()
        {
            var date = new DateTime(2024, 3, 1);
            // The header's second cell is empty, and each row fills a different column group. A1
            // has its visual result in the column before its date, A2 uses the inspection-only
            // pair, and A3 has an Earth group with a unit and a result but no value.
            var file = Xlsx(("PAT Export", new[]
            {
                Row("Asset Id", null, "Last Visual Only Result", "Last Formal Visual Test Date", "Last Formal Visual Inspection Only Result", "Last Formal Visual Inspection Date", "Earth Value", "Earth Unit", "Earth Result"),
                Row("A1", null, "Failed", date),
                Row("A2", null, null, null, "Failed", date),
                Row("A3", null, null, date, null, null, null, "Ohm", "Fail"),
            }));

            var data = Parse("ExcelSimpleFormat", file);

            // Each asset yields exactly one test on the same date. A3's empty value still prints
            // its unit, giving 'Earth= Ohm:F'.
            Assert.Equal(new[] { "2024-03-01 00:00 : Visual=:F", "2024-03-01 00:00 : Visual=:F", "2024-03-01 00:00 : Earth= Ohm:F" },
                new[] { "A1", "A2", "A3" }.Select(id => Summary(Asset(data, id).Tests.Single())));
        }

        [Fact]
        public void ExcelSimple_KeepsAVisualPeriodWithoutATestPeriod_AndReadsASheetOfOnlyItsHeader()
        {
            var data = Parse("ExcelSimpleFormat", Xlsx(("PAT Export", new[] { Row("Asset Id", "Visual Period"), Row("A1", "6 Months") })));

            // The description falls back to A1, and make, serial and class are empty. Retest turns
            // the null full period and unit into ' ', and Trim leaves '', before it appends ' / 6
            // months'.
            Assert.Equal("A1|||| / 6 months|", Summary(Asset(data, "A1")));
            // A sheet holding only its header row gives a dataset with no clients rather than an
            // error.
            Assert.Empty(Parse("ExcelSimpleFormat", Xlsx(("PAT Export", new[] { Row("Asset Id") }))).Clients);
        }

        [Fact]
        public void ExcelTemplate_ReadsEachLevelFromItsOwnSheet()
        {
            // Each level has its own sheet and names its parents through name columns. Tests join
            // their asset by client, site, location and asset id, and results join their test by
            // TestId. The Assets sheet also has a row with no client name and an empty row between
            // its two assets.
            var file = Xlsx(
                ("Clients", new[] { Row("Name", "Phone"), Row("Acme", "0123") }),
                ("Sites", new[] { Row("ClientName", "Name", "Postcode"), Row("Acme", "Head Office", "AB1 2CD") }),
                ("Locations", new[] { Row("ClientName", "SiteName", "Name"), Row("Acme", "Head Office", "Kitchen") }),
                ("Assets", new[] { Row("ClientName", "SiteName", "LocationName", "AssetId", "Description", "RetestPeriod", "Class", "AssetType"), Row(null, "Annex", "Hall", "A2"), Row(), Row("Acme", "Head Office", "Kitchen", "A1", "Kettle", 12.0, "Class I", "Appliance") }),
                ("Tests", new[] { Row("ClientName", "SiteName", "LocationName", "AssetId", "Id", "Date", "Name", "Person"), Row("Acme", "Head Office", "Kitchen", "A1", "T1", new DateTime(2024, 3, 1, 9, 30, 0), "Full", "Tom") }),
                ("TestResults", new[] { Row("TestId", "Description", "Result", "Unit", "StatusId"), Row("T1", "Earth", "0.05", "Ohm", "P"), Row("T1", "Visual", null, null, "P") }));

            // The built bytes are reopened so a style can be set. The package is then saved again,
            // so Parse sees a header cell that carries formatting but no text.
            using var package = new ExcelPackage(new MemoryStream(file));
            package.Workbook.Worksheets["Clients"].Cells["C1"].Style.Font.Bold = true; // a header cell with a format and no value

            var data = Parse("ExcelTemplateFormat", package.GetAsByteArray());

            // The A2 row's missing client name leaves the first part of its path empty, and the
            // blank row between the assets adds nothing.
            Assert.Equal(new[] { "Acme/Head Office/Kitchen/A1", "/Annex/Hall/A2" }, Paths(data));
            Assert.Equal(("0123", "AB1 2CD"), (data.Clients[0].Phone, data.Clients[0].Sites.Single().Postcode));
            var kettle = Asset(data, "A1");
            // The numeric RetestPeriod 12.0 is read as 12 months. Class and AssetType fill
            // AssetClass and CustomerAssetType, leaving ClassId empty.
            Assert.Equal(("Kettle||||12 months|", "Class I", "Appliance"), (Summary(kettle), kettle.AssetClass.Description, kettle.CustomerAssetType.Name));
            // Both TestResults rows carry TestId T1, so both attach to the one test in sheet
            // order. The Visual row, with no value or unit, prints as 'Visual=:P'.
            Assert.Equal(("2024-03-01 09:30 Full: Earth=0.05 Ohm:P; Visual=:P", "Tom"), (Summary(kettle.Tests.Single()), kettle.Tests.Single().Person));
            // Two client rows with the same name are refused. The FriendlyException wraps an inner
            // exception, and the next line checks that inner message.
            var duplicate = Assert.Throws<Dal.Exceptions.FriendlyException>(() => Parse("ExcelTemplateFormat", Xlsx(("Clients", new[] { Row("Name"), Row("Acme"), Row("Acme") }))));
            Assert.Equal("There is already a Client with this id in one of the preceding rows.", duplicate.InnerException.Message);
        }

        [Fact]
        public void SonelExcel_ReadsTheHierarchyFromEachRowsLocalisation()
        {
            // The full header set of this export. Values places each given cell under its header
            // and leaves every other column null.
            string[] headers =
            {
                "Test date", "Localization", "ID", "Client ID", "Name", "Client name", "Serial number", "Manufacturer", "Model", "Class", "Cycle", "Year of manufacture",
                "Description", "Description 1", "Description 2", "Description 3", "Testing device", "Inspector", "Visual test", "Verdict",
                "Voltage", "Current", "Power", "RISO", "ISUB", "IT", "P", "RPE", "IPE", "IDELTA", "HV", "IClamp", "IEC", "IEC_Complete", "RCD", "RCDIEC", "UP", "UR", "RISO_LNPE", "RISO_LNS", "RISO_PES", "IL", "IP",
            };
            // FirstOrDefault returns a default tuple when a header is not given, so its Value is
            // null and that cell is left empty.
            object[] Values(params (string Header, string Value)[] cells) => headers.Select(h => (object)cells.FirstOrDefault(c => c.Header == h).Value).ToArray();
            // A title row comes first, so the header is the sheet's second row.
            var file = Xlsx(("PAT Export", new[]
            {
                Row("Sonel PAT export"),
                headers.Cast<object>().ToArray(),
                Values(("Test date", "01/03/2024"), ("Localization", "ACME/Head Office/Kitchen/Shelf/A1"), ("ID", "A1"), ("Client ID", "ACME"), ("Name", "Kettle"), ("Client name", "Acme"),
                    ("Manufacturer", "Swan"), ("Class", "1"), ("Cycle", "12"), ("Year of manufacture", "2019"), ("Description 1", "white"), ("Testing device", "PAT-820"), ("Inspector", "Tom"),
                    ("Visual test", "Positive"), ("Verdict", "Positive"), ("RPE", "0.05"), ("RISO", ">299")),
                Values(("Test date", "02/03/2024"), ("Localization", "ACME/A2"), ("ID", "A2"), ("Client ID", "ACME"), ("Name", "Drill"), ("Client name", "Acme"),
                    ("Testing device", "PAT-820"), ("Inspector", "Tom"), ("Visual test", "negative"), ("Verdict", "NEGATIVE")),
            }));

            var data = Parse("SonelExcelFormat", file);

            // Localization is split on '/'. The client name comes from the Client name column
            // rather than from the path's first part, the last part is the asset, and extra middle
            // parts join into one location with ' / '. A path holding only client and asset gets
            // Default for both site and location.
            Assert.Equal(new[] { "Acme/Head Office/Kitchen / Shelf/A1", "Acme/Default/Default/A2" }, Paths(data));
            var kettle = Asset(data, "A1");
            // Class '1' and Cycle '12' become the class and a 12-month retest. Notes joins the
            // year of manufacture and Description 1 with a blank line between them.
            Assert.Equal("Kettle|Swan||1|12 months|Year of manufacture: 2019\r\n\r\nwhite", Summary(kettle));
            var test = kettle.Tests.Single();
            Assert.Equal(("2024-03-01 00:00 : Visual=:P; Overall result=:P; RISO=>299:I; RPE=0.05:I", "PAT-820", "Tom"), (Summary(test), test.InstrumentType, test.Person));
            // Matching 'negative' ignores case, so both spellings give F. A test with no readings
            // holds only these two results.
            Assert.Equal("2024-03-02 00:00 : Visual=:F; Overall result=:F", Summary(Asset(data, "A2").Tests.Single()));
        }

        /// <summary>
        /// Both cases share the owner tree client &gt; Head Office &gt; Kitchen. When in-house, the
        /// top owner becomes the site under an empty client and the Head Office level is dropped;
        /// otherwise the top owner is the client. The drill is owned by the top owner itself, so
        /// its site and location levels stay empty.
        /// </summary>
        [Theory]
        [InlineData(false, "Acme/Head Office/Kitchen/A1", "Acme///[No id] 00000000-0000-0000-0000-000000000012")]
        [InlineData(true, "/Acme/Kitchen/A1", "/Acme//[No id] 00000000-0000-0000-0000-000000000012")]
        public void FastTag_BuildsTheHierarchyFromTheOwnerTree(bool inHouse, string kettlePath, string drillPath)
        {
            Guid acme = new Guid("00000000-0000-0000-0000-000000000001"), office = new Guid("00000000-0000-0000-0000-000000000002"), kitchen = new Guid("00000000-0000-0000-0000-000000000003");
            Guid kettleId = new Guid("00000000-0000-0000-0000-000000000011"), drillId = new Guid("00000000-0000-0000-0000-000000000012");
            // Owners rows are read by column position: id first, parent id at index 7, name at 12,
            // postcode at 16 and phone last. The root owner's parent is Guid.Empty.
            object[] Owner(Guid id, Guid parent, string name, string postcode = null)
                => new object[] { id.ToString(), "Owner", null, null, null, null, null, parent.ToString(), null, null, null, null, name, "1 High St", null, null, postcode, null, null, "0123" };
            // Items rows put the type at index 1, the identifier at 3, the owner at 5, the
            // description at 10 followed by make, model and serial, the tag at 18 and the interval
            // at 23.
            object[] Item(Guid id, string type, string identifier, Guid owner, string description, double? tag, string interval)
                => new object[] { id.ToString(), type, null, identifier, null, owner.ToString(), acme.ToString(), null, null, null, description, "Swan", "K1", "S1", null, null, null, null, tag, new DateTime(2025, 3, 1), "Passed", null, null, interval };
            // Every sheet's header row holds only 'Id', so the format must find its columns by
            // position and not by header.
            var file = Xlsx(
                ("Owners", new[] { Row("Id"), Owner(acme, Guid.Empty, "Acme"), Owner(office, acme, "Head Office", "AB1 2CD"), Owner(kitchen, office, "Kitchen") }),
                ("Items", new[] { Row("Id"), Item(kettleId, "Appliance Class I", "A1", kitchen, "Kettle", 123, "12 Months"), Item(drillId, "Tool Class II", null, acme, "Drill", null, null) }),
                ("Tests", new[]
                {
                    Row("Id"),
                    Row("1", null, kettleId.ToString(), new DateTime(2024, 3, 1, 9, 30, 0), "TAG1", "Passed", null, null, true, true, "SN1", null, null, "Tom", null, "Apollo"),
                    Row("2", null, drillId.ToString(), null, null, "Failed", null, "Cord worn", true, false, null, null, null, null, null, null, null, null, new DateTime(2024, 3, 2)),
                }));

            var data = Parse("FastTagFormat:IsInHouse:" + inHouse, file);

            Assert.Equal(new[] { kettlePath, drillPath }, Paths(data));
            var kettle = Asset(data, "A1");
            // The description joins the item's description and type, and make joins make and
            // model. Class 1 comes from 'Class I' in the type, and the tag number becomes a note.
            Assert.Equal("Kettle Appliance Class I|Swan K1|S1|1|12 months|Current tag number: 123", Summary(kettle));
            var test = kettle.Tests.Single();
            // Status 'Passed' and the two true flags give the three results, all of them P.
            Assert.Equal("2024-03-01 09:30 : Test Status=Passed:P; Visual Test=:P; Electrical Test=:P", Summary(test));
            Assert.Equal(("TAG1", "SN1", "Tom", "Apollo"), (test.TestTag, test.InstrumentSerial, test.Person, test.InstrumentType));
            // The drill has no identifier, so its asset id is '[No id] ' followed by its item
            // Guid.
            var drill = Asset(data, "[No id] " + drillId);
            Assert.Equal("Drill Tool Class II|Swan K1|S1|2||", Summary(drill));
            Assert.Equal("2024-03-02 00:00 : Test Status=Failed:F; Visual Test=:P; Electrical Test=:F; Cord worn=:I", Summary(drill.Tests.Single()));
        }
    }
}
