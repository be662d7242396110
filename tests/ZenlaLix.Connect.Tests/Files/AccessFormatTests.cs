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
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 1 }, Jpg = { 0xFF, 0xD8, 0xFF, 2 };

        /// <summary>A PATGuard database; its identity decides how tests point at their assets and records at their tests, and whether photos are kept.</summary>
        private static byte[] PatGuardDatabase(PatGuardFormatIdentity identity)
        {
            var old = identity == PatGuardFormatIdentity.Old;
            string assetRef = old ? "[Asset Id]" : "Asset", testRef = old ? "[Test Id]" : "[Asset Test]";
            var sql = new List<string>
            {
                "CREATE TABLE Clients ([Client Id] INTEGER, [Client Name] TEXT, [Address 1] TEXT, [Address 2] TEXT, [Address 3] TEXT, [Address 4] TEXT, Postcode TEXT, Contact TEXT, Telephone TEXT, Fax TEXT, Email TEXT, Notes MEMO)",
                "INSERT INTO Clients ([Client Id], [Client Name], [Address 1], Postcode) VALUES (1, 'Acme', '1 High St', 'AB1 2CD')",
                "CREATE TABLE Sites ([Site Id] INTEGER, [Client ID] INTEGER, [Site Name] TEXT, [Address 1] TEXT, [Address 2] TEXT, [Address 3] TEXT, [Address 4] TEXT, Contact TEXT, Telephone TEXT, Fax TEXT, Email TEXT, Postcode TEXT, Notes MEMO)",
                "INSERT INTO Sites ([Site Id], [Client ID], [Site Name]) VALUES (10, 1, 'Head Office')",
                "CREATE TABLE Locations (Id INTEGER, Site INTEGER, [Location Name] TEXT, Description TEXT, Notes MEMO)",
                "INSERT INTO Locations VALUES (20, 10, 'Kitchen', 'Ground floor', NULL)",
                "CREATE TABLE [Asset Groups] ([Group ID] INTEGER, Description TEXT, [Default Test Period Scale] INTEGER, [Default Test Period] INTEGER, [Intermediate Test Period Scale] INTEGER, [Intermediate Test Period] INTEGER)",
                "INSERT INTO [Asset Groups] VALUES (1, 'Office', 1, 24, 1, 6)",
                "CREATE TABLE Assets ([Asset Key] COUNTER, [Asset ID] TEXT, Description TEXT, [Group] INTEGER, [Test Period Scale] INTEGER, [Test Period] INTEGER, [Visual Period Scale] INTEGER, [Visual Period] INTEGER, Notes MEMO, Make TEXT, Model TEXT, Class TEXT, [Serial Number] TEXT, Recycle DATETIME, Location INTEGER, Site INTEGER)",
                // Years, then the group's intermediate period; the group's period, then units; a recycled asset.
                "INSERT INTO Assets VALUES (100, 'A1', 'Kettle', 1, 2, 1, 1, 0, 'Spare', 'Swan', 'K1', 'Class I', 'S1', NULL, 20, 10)",
                "INSERT INTO Assets VALUES (101, 'A2', 'Drill', 1, 1, 0, 0, 3, NULL, NULL, NULL, 'Class II', NULL, NULL, NULL, 10)",
                "INSERT INTO Assets VALUES (102, 'A3', 'Radio', 1, 1, 12, 1, 12, NULL, NULL, NULL, NULL, NULL, '2023-01-01', 20, 10)",
                "CREATE TABLE [Test Programs] (Asset INTEGER, [Program Name] TEXT, Program LONGBINARY)",
                "INSERT INTO [Test Programs] VALUES (100, 'Kettle program', x'0102')",
                $"CREATE TABLE [Asset Tests] ([Test ID] INTEGER, {assetRef} INTEGER, [Test Date] DATETIME, Comments MEMO, [Test Instrument Type] TEXT, [Test Instrument Serial No] TEXT, [SSS Bar Code] TEXT, [SSS Bar Code Ex] TEXT, User TEXT, Full BIT, Visual BIT)",
                "INSERT INTO [Asset Tests] VALUES (1000, 100, '2024-03-01 09:30:00', 'ok', 'Apollo 600', ' 12A345 ', NULL, NULL, 'Tom', -1, 0)",
                "INSERT INTO [Asset Tests] VALUES (1001, 101, '2024-03-02 10:00:00', NULL, NULL, NULL, NULL, NULL, 'Tom', 0, -1)",
                // A test of an asset the database no longer has.
                "INSERT INTO [Asset Tests] VALUES (1002, 999, '2024-03-03 11:00:00', NULL, NULL, NULL, NULL, NULL, NULL, -1, 0)",
                $"CREATE TABLE [Asset Test Records] ({testRef} INTEGER, [Test Type] TEXT, Value TEXT, Unit TEXT, [Passed Test] INTEGER)",
                "INSERT INTO [Asset Test Records] VALUES (1000, 'Earth', '0.05', 'Ohm', 1)",
                "INSERT INTO [Asset Test Records] VALUES (1000, 'Insulation', '>299', 'MOhm', 1)",
                "INSERT INTO [Asset Test Records] VALUES (1001, 'Visual', ' ', '', 0)",
                "INSERT INTO [Asset Test Records] VALUES (1002, 'Leakage', '0.2', 'mA', 3)",
                // Reading stops at the first record without a test.
                "INSERT INTO [Asset Test Records] VALUES (NULL, 'Earth', '9', 'Ohm', 1)",
            };
            if (identity.HasImages)
                sql.AddRange(new[]
                {
                    "CREATE TABLE Photo (PhotoId INTEGER, ImageData LONGBINARY, Description TEXT, [Default] BIT)",
                    "INSERT INTO Photo VALUES (1, x'89504E4701', NULL, -1), (2, x'FFD8FF02', NULL, -1), (3, x'89504E4701', NULL, 0), (4, x'FFD8FF02', 'meter.jpg', 0), (5, x'FFD8FF02', NULL, -1)",
                    "CREATE TABLE SitePhoto (SiteId INTEGER, PhotoId INTEGER)",
                    "INSERT INTO SitePhoto VALUES (10, 1)",
                    "CREATE TABLE LocationPhoto (LocationId INTEGER, PhotoId INTEGER)",
                    "INSERT INTO LocationPhoto VALUES (20, 5)",
                    "CREATE TABLE AssetPhoto (AssetId INTEGER, PhotoId INTEGER)",
                    "INSERT INTO AssetPhoto VALUES (100, 2), (100, 3)",
                    "CREATE TABLE TestPhoto (TestId INTEGER, PhotoId INTEGER)",
                    "INSERT INTO TestPhoto VALUES (1000, 4)",
                });
            return AccessDatabase(sql.ToArray());
        }

        public static IEnumerable<object[]> Identities => new[] { new object[] { "Old1" }, new object[] { "Old2" }, new object[] { "New" } };

        [Theory]
        [MemberData(nameof(Identities))]
        public void PatGuard_ReadsEachIdentityIntoTheHierarchy(string identityName)
        {
            var identity = new[] { PatGuardFormatIdentity.Old, PatGuardFormatIdentity.Intermediary, PatGuardFormatIdentity.New }.Single(i => i.Name == identityName);

            var data = Parse("PatGuardFormat", PatGuardDatabase(identity));

            Assert.Equal(new[] { "///999", "Acme/Head Office/Kitchen/A1", "Acme/Head Office//A2" }, Paths(data));
            Assert.Equal("1 High St\r\n\r\n\r\nAB1 2CD\r\n", data.Clients[1].Address);
            var kettle = Asset(data, "A1");
            Assert.Equal(("Kettle", "Swan", 1, "S1"), (kettle.Description, kettle.Make, kettle.ClassId, kettle.SerialNumber));
            Assert.Equal("12 months / 6 months", Retest(kettle));
            Assert.Equal("24 months / 3 UNIT", Retest(Asset(data, "A2")));
            Assert.Equal(new byte[] { 1, 2 }, kettle.TestSequence);

            var test = kettle.Tests.Single();
            Assert.Equal((new DateTime(2024, 3, 1, 9, 30, 0), "Kettle program", true, "12A345", "Tom"), (test.Date, test.Name, test.OverwriteExistingName, test.InstrumentSerial, test.Person));
            Assert.Equal(new[] { "Earth=0.05 Ohm:P", "Insulation=>299 MOhm:P" }, Results(test));
            Assert.Equal(new[] { "Visual=:F" }, Results(Asset(data, "A2").Tests.Single()));
            Assert.Equal("Visual", Asset(data, "A2").Tests.Single().Name);
            Assert.Equal(new[] { "Leakage=0.2 mA:I" }, Results(Asset(data, "999").Tests.Single()));

            var site = data.Clients[1].Sites.Single();
            if (identity.HasImages)
            {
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
            var contact = "CREATE TABLE Contacts (ContactNumber INTEGER, ContactParent INTEGER, ContactType TEXT, ContactName TEXT, ContactAddress1 TEXT, ContactAddress2 TEXT, ContactAddress3 TEXT, ContactAddress4 TEXT, ContactPostcode TEXT, ContactTelephoneWork TEXT, ContactTelephoneHome TEXT, ContactTelephoneMobile TEXT, ContactFax TEXT, ContactEmail TEXT, ContactNotes MEMO)";
            var results = "(ResultNumber INTEGER, AssetNumber INTEGER, TestNumber INTEGER, TestDate DATETIME, TestTime DATETIME, TestInterval TEXT, TestIntervalUnit TEXT, UserIdentity TEXT";
            var file = AccessDatabase(
                contact,
                "INSERT INTO Contacts (ContactNumber, ContactParent, ContactType, ContactName, ContactAddress1, ContactPostcode, ContactTelephoneWork) VALUES (1, 0, 'Client', 'Acme', '1 High St', 'AB1', '0123'), (2, 1, 'Location', 'Head Office', NULL, NULL, NULL), (3, 2, 'LOCATION', 'Floor 2', NULL, NULL, '0456'), (4, 1, 'SUPPLIER', 'Parts Ltd', NULL, NULL, NULL)",
                "CREATE TABLE AssetTypes (AssetTypeNumber INTEGER, AssetTypeDescription TEXT, TestType1 INTEGER, TestType2 INTEGER, TestType3 INTEGER, TestType4 INTEGER, TestType5 INTEGER, TestType6 INTEGER, TestType7 INTEGER, TestType8 INTEGER, TestType9 INTEGER, TestType10 INTEGER)",
                "INSERT INTO AssetTypes VALUES (1, 'Appliance', 1, 2, 3, 0, 0, 0, 0, 0, 0, 0)",
                "CREATE TABLE TestTypes (TestTypeNumber INTEGER, TestTypeDescription TEXT, ExtendedDescriptionTable TEXT, ResultsTable TEXT, DefaultTestInterval TEXT, TestIntervalUnit TEXT)",
                "INSERT INTO TestTypes VALUES (1, 'PAT', 'PATDescription', 'PAT Results', '12', 'M'), (2, 'Visual', NULL, '', NULL, NULL), (3, 'RCD', 'PATRCDDescription', 'RCDResults', '1', 'Y')",
                "CREATE TABLE Assets (AssetNumber INTEGER, ContactNumber INTEGER, AssetRoom TEXT, AssetIdentity TEXT, AssetDescription TEXT, AssetManufacturer TEXT, AssetSerialNumber TEXT, Notes MEMO, AssetTypeNumber INTEGER)",
                // One under a named site, one under the client itself, one of a deleted contact, one of an unknown type.
                "INSERT INTO Assets VALUES (1, 3, 'Kitchen', 'A1', 'Kettle', 'Swan', 'S1', NULL, 1), (2, 1, NULL, 'A2', 'Drill', NULL, NULL, 'Red', 1), (3, 9, 'Hall', 'A3', NULL, NULL, NULL, NULL, 1), (4, 1, NULL, 'A4', NULL, NULL, NULL, NULL, 7)",
                "CREATE TABLE PATDescription (AssetNumber INTEGER, Class INTEGER, FuseRating TEXT, Voltage TEXT)",
                "INSERT INTO PATDescription VALUES (1, 1, '13', '230'), (2, 2, NULL, NULL)",
                "CREATE TABLE PATRCDDescription (AssetNumber INTEGER, RCDRating TEXT)",
                "INSERT INTO PATRCDDescription VALUES (2, '30mA')",
                $"CREATE TABLE [PAT Results] {results}, EarthBondResult TEXT, EarthBondTestCurrent TEXT, EarthBondPFSFlag TEXT, InsulationResult1 TEXT, InsulationPFSFlag1 TEXT, Polarity TEXT, Notes MEMO)",
                // Newest first; a second test of the same kind at the same time is left out; one without a date is not a test.
                "INSERT INTO [PAT Results] VALUES (2, 1, 1, '2024-03-01 00:00:00', '1899-12-30 09:30:00', '12', 'M', 'Tom', '0.05', '25A', 'P', '>299', 'P', 'OK', 'x'), (1, 1, 2, '2024-03-01 00:00:00', '1899-12-30 09:30:00', '6', 'M', 'Ann', '9', NULL, 'F', NULL, NULL, NULL, NULL), (3, 1, 3, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL), (4, 2, 1, '2024-02-01 00:00:00', NULL, '2', 'W', NULL, '0.1', NULL, 'S', NULL, NULL, NULL, NULL)",
                $"CREATE TABLE RCDResults {results}, TripTimeResult TEXT, TripTimeDescription TEXT, TripTimePFSFlag TEXT)",
                "INSERT INTO RCDResults VALUES (1, 1, 1, '2024-03-02 00:00:00', NULL, '1', 'Y', 'Tom', '21', 'x1', 'Fail')");

            var data = Parse("MeggerPowersuiteFormat", file);

            Assert.Equal(new[] { "Acme/Head Office / Floor 2/Kitchen/A1", "Acme///A2", "Acme///A4" }, Paths(data));
            Assert.Equal(("1 High St\r\n\r\n\r\n\r\nAB1", "0123"), (data.Clients[0].Address, data.Clients[0].Phone));
            Assert.Equal("0456", data.Clients[0].Sites.First(s => s.Name != null && s.Name.EndsWith("Floor 2")).Telephone);
            var kettle = Asset(data, "A1");
            Assert.Equal(("Kettle", "Swan", 1, 13.0, "Voltage: 230V"), (kettle.Description, kettle.Make, kettle.ClassId, kettle.Fuse, kettle.Notes));
            Assert.Equal("12 months", Retest(kettle));
            Assert.Equal(new[] { "PAT 2024-03-01 09:30 Tom", "RCD 2024-03-02 00:00 Tom" }, kettle.Tests.Select(t => $"{t.Name} {t.Date:yyyy-MM-dd HH:mm} {t.Person}"));
            Assert.Equal(new[] { "Earth bond=0.05:P", "Insulation=>299:P", "Polarity=OK:I" }, Results(kettle.Tests.First()));
            Assert.Equal("25A", kettle.Tests.First().TestResults.First().Output);
            Assert.Equal(new[] { "Trip time (x1)=21:F" }, Results(kettle.Tests.Last()));

            var drill = Asset(data, "A2");
            Assert.Equal((2, "Red\r\nRCD Rating: 30mA", "2 weeks"), (drill.ClassId, drill.Notes, Retest(drill)));
            Assert.Equal(new[] { "Earth bond=0.1:S" }, Results(drill.Tests.Single()));
            Assert.Empty(Asset(data, "A4").Tests);
        }
    }
}
