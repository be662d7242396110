/*
 * Builds Access-style databases from SQL statements with FileSamples.AccessDatabase, parses them
 * with the PatGuardFormat and MeggerPowersuiteFormat readers through Parse, and compares the
 * resulting client, site, location and asset paths and the Summary strings of assets and tests.
 * PatGuardDatabase varies its key column names and photo tables by identity, and a theory runs the
 * same expectations over all three identities. The Megger Powersuite sample covers the contact
 * tree, asset types mapped to test types, and result tables kept per test type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Xunit;
using ZenlaLix.Connect.Core.Formats;
using static ZenlaLix.Connect.Tests.Files.FileSamples;

namespace ZenlaLix.Connect.Tests.Files
{
    /// <summary>
    /// The Access database formats, read through the OleDb stand-in from SQLite files holding the Access tables.
    /// </summary>
    public class AccessFormatTests
    {
        /// <summary>
        /// These are the same bytes as the ImageData blobs inserted into the Photo table, so the
        /// image assertions can compare against them directly.
        /// </summary>
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 1 }, Jpg = { 0xFF, 0xD8, 0xFF, 2 };

        /// <summary>A PATGuard database; its identity decides how tests point at their assets and records at their tests, and whether photos are kept.
        /// Only dates and Yes/No fields need their types: SQLite gives the rest back as stored.</summary>
        private static byte[] PatGuardDatabase(PatGuardFormatIdentity identity)
        {
            // Only the key column names linking tests to assets and records to tests differ by
            // identity, so the same expected hierarchy holds for each identity.
            var old = identity == PatGuardFormatIdentity.Old;
            string assetRef = old ? "[Asset Id]" : "Asset", testRef = old ? "[Test Id]" : "[Asset Test]";
            // Clients and Sites share these contact columns; the inserts leave every unlisted
            // column NULL.
            const string contact = "[Address 1], [Address 2], [Address 3], [Address 4], Postcode, Contact, Telephone, Fax, Email, Notes";
            var sql = new List<string>
            {
                $"CREATE TABLE Clients ([Client Id], [Client Name], {contact})",
                "INSERT INTO Clients ([Client Id], [Client Name], [Address 1], Postcode) VALUES (1, 'Acme', '1 High St', 'AB1 2CD')",
                $"CREATE TABLE Sites ([Site Id], [Client ID], [Site Name], {contact})",
                "INSERT INTO Sites ([Site Id], [Client ID], [Site Name]) VALUES (10, 1, 'Head Office')",
                "CREATE TABLE Locations (Id, Site, [Location Name], Description, Notes)",
                "INSERT INTO Locations VALUES (20, 10, 'Kitchen', 'Ground floor', NULL)",
                "CREATE TABLE [Asset Groups] ([Group ID], Description, [Default Test Period Scale], [Default Test Period], [Intermediate Test Period Scale], [Intermediate Test Period])",
                "INSERT INTO [Asset Groups] VALUES (1, 'Office', 1, 24, 1, 6)",
                "CREATE TABLE Assets ([Asset Key], [Asset ID], Description, [Group], [Test Period Scale], [Test Period], [Visual Period Scale], [Visual Period], Notes, Make, Model, Class, [Serial Number], Recycle DATETIME, Location, Site)",
                // Years, then the group's intermediate period; the group's period, then units; a recycled asset.
                "INSERT INTO Assets VALUES (100, 'A1', 'Kettle', 1, 2, 1, 1, 0, 'Spare', 'Swan', 'K1', 'Class I', 'S1', NULL, 20, 10), (101, 'A2', 'Drill', 1, 1, 0, 0, 3, NULL, NULL, NULL, 'Class II', NULL, NULL, NULL, 10), "
                    + "(102, 'A3', 'Radio', 1, 1, 12, 1, 12, NULL, NULL, NULL, NULL, NULL, '2023-01-01', 20, 10)",
                "CREATE TABLE [Test Programs] (Asset, [Program Name], Program)",
                "INSERT INTO [Test Programs] VALUES (100, 'Kettle program', x'0102')",
                $"CREATE TABLE [Asset Tests] ([Test ID], {assetRef}, [Test Date] DATETIME, Comments, [Test Instrument Type], [Test Instrument Serial No], [SSS Bar Code], [SSS Bar Code Ex], User, Full BIT, Visual BIT)",
                // The last tests an asset the database no longer has.
                "INSERT INTO [Asset Tests] VALUES (1000, 100, '2024-03-01 09:30:00', 'ok', 'Apollo 600', ' 12A345 ', NULL, NULL, 'Tom', -1, 0), (1001, 101, '2024-03-02 10:00:00', NULL, NULL, NULL, NULL, NULL, 'Tom', 0, -1), "
                    + "(1002, 999, '2024-03-03 11:00:00', NULL, NULL, NULL, NULL, NULL, NULL, -1, 0)",
                $"CREATE TABLE [Asset Test Records] ({testRef}, [Test Type], Value, Unit, [Passed Test])",
                // Reading stops at the first record without a test.
                "INSERT INTO [Asset Test Records] VALUES (1000, 'Earth', '0.05', 'Ohm', 1), (1000, 'Insulation', '>299', 'MOhm', 1), (1001, 'Visual', ' ', '', 0), (1002, 'Leakage', '0.2', 'mA', 3), (NULL, 'Earth', '9', 'Ohm', 1)",
            };
            // Photo tables exist only for identities with images; without them the theory expects
            // no site, asset or test images and no files.
            if (identity.HasImages)
                sql.AddRange(new[]
                {
                    "CREATE TABLE Photo (PhotoId, ImageData, Description, [Default] BIT)",
                    "INSERT INTO Photo VALUES (1, x'89504E4701', NULL, -1), (2, x'FFD8FF02', NULL, -1), (3, x'89504E4701', NULL, 0), (4, x'FFD8FF02', 'meter.jpg', 0), (5, x'FFD8FF02', NULL, -1)",
                    "CREATE TABLE SitePhoto (SiteId, PhotoId)", "INSERT INTO SitePhoto VALUES (10, 1)",
                    "CREATE TABLE LocationPhoto (LocationId, PhotoId)", "INSERT INTO LocationPhoto VALUES (20, 5)",
                    "CREATE TABLE AssetPhoto (AssetId, PhotoId)", "INSERT INTO AssetPhoto VALUES (100, 2), (100, 3)",
                    "CREATE TABLE TestPhoto (TestId, PhotoId)", "INSERT INTO TestPhoto VALUES (1000, 4)",
                });
            return AccessDatabase(sql.ToArray());
        }

        /// <summary>
        /// Each name must match the Name of exactly one identity in the array the theory searches,
        /// or Single throws.
        /// </summary>
        public static IEnumerable<object[]> Identities => new[] { new object[] { "Old1" }, new object[] { "Old2" }, new object[] { "New" } };

        [Theory]
        [MemberData(nameof(Identities))]
        public void PatGuard_ReadsEachIdentityIntoTheHierarchy(string identityName)
        {
            var identity = new[] { PatGuardFormatIdentity.Old, PatGuardFormatIdentity.Intermediary, PatGuardFormatIdentity.New }.Single(i => i.Name == identityName);

            var data = Parse("PatGuardFormat", PatGuardDatabase(identity));

            // Test 1002 points at asset 999, which is missing, so that asset appears with an empty
            // client, site and location; the recycled A3 is absent, and A2 has no location, which
            // leaves that segment empty.
            Assert.Equal(new[] { "///999", "Acme/Head Office/Kitchen/A1", "Acme/Head Office//A2" }, Paths(data));
            var kettle = Asset(data, "A1");
            Assert.Equal("Kettle|Swan|S1|1|12 months / 6 months|Spare", Summary(kettle));
            // The drill's test period is 0, so the group's default of 24 at scale 1 is used; its
            // visual period 3 at scale 0 prints as 3 UNIT, and Class II becomes 2.
            Assert.Equal("Drill|||2|24 months / 3 UNIT|", Summary(Asset(data, "A2")));
            // TestSequence holds the Program blob from the kettle's Test Programs row.
            Assert.Equal(new byte[] { 1, 2 }, kettle.TestSequence);
            var test = kettle.Tests.Single();
            // Full is -1, so the test takes the program name; Passed Test 1 gives P for each
            // record, in the order they were inserted.
            Assert.Equal("2024-03-01 09:30 Kettle program: Earth=0.05 Ohm:P; Insulation=>299 MOhm:P", Summary(test));
            // The instrument serial is trimmed of the spaces stored around it.
            Assert.Equal((true, "12A345", "Tom"), (test.OverwriteExistingName, test.InstrumentSerial, test.Person));
            // With Visual -1 and Full 0 the test is named Visual; the blank value is trimmed to
            // empty, and Passed Test 0 gives F.
            Assert.Equal("2024-03-02 10:00 Visual: Visual=:F", Summary(Asset(data, "A2").Tests.Single()));
            // Passed Test 3 gives I, and a full test with no program is named Full.
            Assert.Equal("2024-03-03 11:00 Full: Leakage=0.2 mA:I", Summary(Asset(data, "999").Tests.Single()));

            var site = data.Clients[1].Sites.Single();
            if (identity.HasImages)
            {
                // SitePhoto links photo 1 to the site. The kettle's image is its Default photo 2,
                // while its non-default photo 3, which has no description, becomes the file
                // image0.png. Test photo 4 keeps its description as the filename, and the location
                // gets photo 5.
                Assert.Equal(Png, site.Image);
                Assert.Equal(Jpg, kettle.Image);
                Assert.Equal(new[] { "image0.png" }, kettle.Files.Select(f => f.Filename));
                Assert.Equal(new[] { "meter.jpg" }, test.Files.Select(f => f.Filename));
                Assert.Equal(Jpg, site.Locations.First().Image);
            }
            else
                Assert.True(site.Image == null && kettle.Image == null && !kettle.Files.Any() && !test.Files.Any());
        }

        [Fact]
        public void MeggerPowersuite_ReadsContactsAssetsAndEachTestTypesResults()
        {
            // This column list is shared by both result tables; each CREATE appends its own result
            // columns and the closing parenthesis.
            var results = "(ResultNumber, AssetNumber, TestNumber, TestDate DATETIME, TestTime DATETIME, TestInterval, TestIntervalUnit, UserIdentity";
            var file = AccessDatabase(
                "CREATE TABLE Contacts (ContactNumber, ContactParent, ContactType, ContactName, ContactAddress1, ContactAddress2, ContactAddress3, ContactAddress4, ContactPostcode, ContactTelephoneWork, ContactTelephoneHome, ContactTelephoneMobile, ContactFax, ContactEmail, ContactNotes)",
                "INSERT INTO Contacts (ContactNumber, ContactParent, ContactType, ContactName, ContactAddress1, ContactPostcode, ContactTelephoneWork) VALUES (1, 0, 'Client', 'Acme', '1 High St', 'AB1', '0123'), (2, 1, 'Location', 'Head Office', NULL, NULL, NULL), (3, 2, 'LOCATION', 'Floor 2', NULL, NULL, '0456'), (4, 1, 'SUPPLIER', 'Parts Ltd', NULL, NULL, NULL)",
                "CREATE TABLE AssetTypes (AssetTypeNumber, AssetTypeDescription, TestType1, TestType2, TestType3, TestType4, TestType5, TestType6, TestType7, TestType8, TestType9, TestType10)",
                "INSERT INTO AssetTypes VALUES (1, 'Appliance', 1, 2, 3, 0, 0, 0, 0, 0, 0, 0)",
                "CREATE TABLE TestTypes (TestTypeNumber, TestTypeDescription, ExtendedDescriptionTable, ResultsTable, DefaultTestInterval, TestIntervalUnit)",
                "INSERT INTO TestTypes VALUES (1, 'PAT', 'PATDescription', 'PAT Results', '12', 'M'), (2, 'Visual', NULL, '', NULL, NULL), (3, 'RCD', 'PATRCDDescription', 'RCDResults', '1', 'Y')",
                "CREATE TABLE Assets (AssetNumber, ContactNumber, AssetRoom, AssetIdentity, AssetDescription, AssetManufacturer, AssetSerialNumber, Notes, AssetTypeNumber)",
                // One under a named site, one under the client itself, one of a deleted contact, one of an unknown type.
                "INSERT INTO Assets VALUES (1, 3, 'Kitchen', 'A1', 'Kettle', 'Swan', 'S1', NULL, 1), (2, 1, NULL, 'A2', 'Drill', NULL, NULL, 'Red', 1), (3, 9, 'Hall', 'A3', NULL, NULL, NULL, NULL, 1), (4, 1, NULL, 'A4', NULL, NULL, NULL, NULL, 7)",
                "CREATE TABLE PATDescription (AssetNumber, Class, FuseRating, Voltage)",
                "INSERT INTO PATDescription VALUES (1, 1, '13', '230'), (2, 2, NULL, NULL)",
                "CREATE TABLE PATRCDDescription (AssetNumber, RCDRating)",
                "INSERT INTO PATRCDDescription VALUES (2, '30mA')",
                $"CREATE TABLE [PAT Results] {results}, EarthBondResult, EarthBondTestCurrent, EarthBondPFSFlag, InsulationResult1, InsulationPFSFlag1, Polarity, Notes)",
                // Newest first; a second test of the same kind at the same time is left out; one without a date is not a test.
                "INSERT INTO [PAT Results] VALUES (2, 1, 1, '2024-03-01 00:00:00', '1899-12-30 09:30:00', '12', 'M', 'Tom', '0.05', '25A', 'P', '>299', 'P', 'OK', 'x'), (1, 1, 2, '2024-03-01 00:00:00', '1899-12-30 09:30:00', '6', 'M', 'Ann', '9', NULL, 'F', NULL, NULL, NULL, NULL), (3, 1, 3, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL), (4, 2, 1, '2024-02-01 00:00:00', NULL, '2', 'W', NULL, '0.1', NULL, 'S', NULL, NULL, NULL, NULL)",
                $"CREATE TABLE RCDResults {results}, TripTimeResult, TripTimeDescription, TripTimePFSFlag)",
                // The drill's: one in days, one with no interval of its own, which takes its test type's (1 year).
                "INSERT INTO RCDResults VALUES (1, 1, 1, '2024-03-02 00:00:00', NULL, '1', 'Y', 'Tom', '21', 'x1', 'Fail'), (2, 2, 1, '2024-02-02 00:00:00', NULL, NULL, NULL, NULL, '25', NULL, 'P'), (3, 2, 2, '2024-02-03 00:00:00', NULL, '10', NULL, NULL, NULL, NULL, NULL)");

            var data = Parse("MeggerPowersuiteFormat", file);

            // Contact types match regardless of case, and the nested location contacts join into
            // one site, Head Office / Floor 2, with AssetRoom as the location. A2 sits straight
            // under the client, the supplier contact yields no client, asset 3 of missing contact
            // 9 is dropped, and A4 of unknown type 7 stays.
            Assert.Equal(new[] { "Acme/Head Office / Floor 2/Kitchen/A1", "Acme///A2", "Acme///A4" }, Paths(data));
            // The four address lines and the postcode are joined with CRLF, keeping the three
            // empty lines; the second site carries Floor 2's work telephone.
            Assert.Equal(("1 High St\r\n\r\n\r\n\r\nAB1", "0456"), (data.Clients[0].Address, data.Clients[0].Sites.ElementAt(1).Telephone));
            var kettle = Asset(data, "A1");
            // Class and Voltage come from PATDescription, which is the PAT test type's
            // ExtendedDescriptionTable; the fuse rating does not reach the summary.
            Assert.Equal("Kettle|Swan|S1|1|12 months|Voltage: 230V", Summary(kettle));
            // The time comes from TestTime with its 1899-12-30 date part dropped, giving 09:30.
            // Flags P and F carry through, and Polarity, which has no flag column, shows I. The
            // RCD test adds TripTimeDescription to its result name.
            Assert.Equal(new[] { "2024-03-01 09:30 PAT: Earth bond=0.05:P; Insulation=>299:P; Polarity=OK:I", "2024-03-02 00:00 RCD: Trip time (x1)=21:F" }, kettle.Tests.Select(Summary));
            // EarthBondTestCurrent goes into the first result's Output.
            Assert.Equal(("25A", "Tom"), (kettle.Tests.First().TestResults.First().Output, kettle.Tests.First().Person));
            var drill = Asset(data, "A2");
            // The drill's interval of 10 days matches its latest-dated test, and its notes are
            // followed by the RCD rating from PATRCDDescription.
            Assert.Equal("Drill|||2|10 days|Red\r\nRCD Rating: 30mA", Summary(drill));
            // The order is not by date alone: the PAT test comes before the RCD tests, which run
            // newest first, and the RCD result with no values shows an empty result list.
            Assert.Equal(new[] { "2024-02-01 00:00 PAT: Earth bond=0.1:S", "2024-02-03 00:00 RCD: ", "2024-02-02 00:00 RCD: Trip time=25:P" }, drill.Tests.Select(Summary));
            // Asset type 7 has no AssetTypes row, so no result table is linked to A4.
            Assert.Empty(Asset(data, "A4").Tests);
        }
    }
}
