/*
 * Exercises the Seaward GAR and TAR formats from both directions. The Apollo tests build a
 * PatDataset, write it through the device's upload format into a temporary folder, and read it
 * back through the same device. They compare a flat text description of both sides. The
 * PrimeTestPro tests assemble a tar in memory from the SeawardSamples builders, a data.sss of
 * records plus image files in site/location/asset folders, and check what the parser pulls out.
 * The remaining tests cover record splitting, date bytes, the warning about unread tar entries and
 * the exceptions for foreign, cut or unknown data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;
using ZenlaLix.Connect.Core;
using ZenlaLix.Connect.Core.Devices.Seaward;
using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using static ZenlaLix.Connect.Tests.Seaward.SeawardSamples;

namespace ZenlaLix.Connect.Tests.Seaward
{
    public class SeawardGarTarTests
    {
        /// <summary>
        /// Same instant as Date7 and as the dated photo folder in TarOf, so parsed test dates can
        /// be compared with it directly.
        /// </summary>
        private static readonly DateTime Tested = new DateTime(2024, 3, 5, 14, 30, 15);

        /// <summary>
        /// Builds an asset holding one test. Make is fixed, and model and serial number are derived
        /// from the id, so "A1" gives model "M-A1" and serial "SNA1"; the round trip can then check
        /// those fields without extra setup.
        /// </summary>
        private static Asset NewAsset(string id, string description, int? period, RetestPeriodUnitEnum unit, int visual, RetestPeriodUnitEnum visualUnit, Test test) =>
            new Asset
            {
                AssetId = id, Description = description, Make = "Acme", Model = "M-" + id, SerialNumber = "SN" + id,
                RetestPeriod = period, RetestPeriodUnitId = (int)unit, RetestPeriodVisual = visual, RetestPeriodVisualUnitId = (int)visualUnit,
                Tests = { test },
            };

        /// <summary>
        /// Encodes a 2x2 bitmap with one red pixel as PNG; the round trip expects the image back as
        /// JPEG, so this only has to be a valid picture.
        /// </summary>
        private static byte[] Png()
        {
            using var bitmap = new Bitmap(2, 2);
            bitmap.SetPixel(0, 0, Color.Red);
            using var ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }

        /// <summary>
        /// Flattens every test into one line of asset and test fields so two datasets compare with
        /// a single Assert.Equal. A null TestSequence prints like an empty one, and dates use the
        /// sortable "s" format, down to the second. Images only count as present or absent, since
        /// their bytes change on writing.
        /// </summary>
        private static IEnumerable<string> Describe(PatDataset data) =>
            from site in data.Clients.SelectMany(c => c.Sites)
            from location in site.Locations
            from asset in location.Assets
            from test in asset.Tests
            select $"{site.Name}/{location.Name}/{asset.AssetId} {asset.Description} {asset.Make} {asset.Model} {asset.SerialNumber} " +
                   $"{asset.RetestPeriod}:{asset.RetestPeriodUnitId} {asset.RetestPeriodVisual}:{asset.RetestPeriodVisualUnitId} [{string.Join(",", asset.TestSequence ?? new byte[0])}] " +
                   $"{test.Date:s} {test.Person} {test.Name} {test.Notes} {test.InstrumentType} {test.InstrumentSerial} {asset.Image != null} {test.Image != null}";

        /// <summary>Writes the dataset with the device's upload format into a new folder and reads the file back through the device.</summary>
        private static PatDataset WriteAndRead(Apollo apollo, PatDataset written, out IFormat format)
        {
            // A unique folder per call keeps tests from writing over each other's upload file.
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            try
            {
                // The stream is declared inside the try block, so it is disposed before the
                // finally deletes the folder holding the file.
                using var stream = System.IO.File.OpenRead(apollo.UploadFormat.Write(written, directory, "upload"));
                // GetFormat is given the written file, so the test also checks that the device
                // recognises its own output.
                format = apollo.GetFormat(stream);
                return format.ParseStream(stream);
            }
            finally
            {
                // Recursive delete removes the written file and anything else Write put there,
                // even when parsing throws.
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void Apollo_GarWrittenByWrite_ParsesBackToTheSameDataset()
        {
            // With this comment mapping every field Describe prints must survive the round trip,
            // make, model and serial number included.
            var apollo = new Apollo(new CustomerDeviceSettings { SeawardCommentMapping = new SeawardCommentMappingSettings(0, 1, 2, null, 3, null, null) });
            var kettle = NewAsset("A1", "Kettle", 12, RetestPeriodUnitEnum.Months, 6, RetestPeriodUnitEnum.Weeks,
                new Test { Date = Tested, Person = "Jo", Name = "Class I", Notes = "Cord worn", InstrumentType = "Seaward Apollo 600", InstrumentSerial = "AP1", Image = Png() });
            kettle.Image = Png();
            kettle.TestSequence = new byte[] { 1, 2, 3 };
            // The drill covers the empty cases: no retest period, no images, no test sequence and
            // empty notes.
            var drill = NewAsset("B2", "Drill", null, RetestPeriodUnitEnum.Years, 3, RetestPeriodUnitEnum.Months,
                new Test { Date = Tested.AddDays(1), Person = "Al", Name = "Class II", Notes = "", InstrumentType = "Seaward Apollo 500", InstrumentSerial = "AP2" });
            var written = new PatDataset(new List<Client> { new Client { Sites = { new Site { Name = "Main", Locations =
            {
                new Location { Name = "Office", Assets = { kettle } },
                new Location { Name = "Yard", Assets = { drill } },
            } } } } });

            var read = WriteAndRead(apollo, written, out var format);

            // The upload must be recognised as GAR rather than TAR.
            Assert.IsType<SeawardGarFormat>(format);
            Assert.Equal(Describe(written), Describe(read));
            var readKettle = read.Clients.Single().Sites.Single().Locations.First().Assets.Single();
            // Both images were written as PNG but must come back starting with the JPEG
            // start-of-image marker FF D8.
            Assert.All(new[] { readKettle.Image, readKettle.Tests.Single().Image }, image => Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Take(2)));
        }

        [Fact]
        public void Apollo_GarKeepsNotesOfSeveralLinesApart()
        {
            // A CRLF inside one note must come back as one note with its line break, under the
            // device's default settings.
            var kettle = NewAsset("A1", "Kettle", 12, RetestPeriodUnitEnum.Months, 6, RetestPeriodUnitEnum.Weeks, new Test { Date = Tested, Notes = "Cord worn\r\nPlug cracked" });

            var read = WriteAndRead(new Apollo(), new PatDataset(new List<Client> { new Client { Sites = { new Site { Locations = { new Location { Assets = { kettle } } } } } } }), out _);

            Assert.Equal("Cord worn\r\nPlug cracked", read.Clients.Single().Sites.Single().Locations.Single().Assets.Single().Tests.Single().Notes);
        }

        /// <summary>
        /// A .sss test record with counter 1 for asset A1 in Main/Office, dated Date7, with four
        /// comment lines and retest bytes 0x02, 12; the caller supplies the result bytes, and 0xFF
        /// is appended after them.
        /// </summary>
        private static byte[] KettleRecord(byte[] details) => SssRecord(Bytes(
            TestHead(0x01, "A1", "Kettle", "Main", "Office", Date7, "Acme\nK2\nSN9\nCord worn", 0x02, 12, "Class I"),
            (byte)0x86, new byte[15], new byte[] { 0, 0 }, details, (byte)0xFF), 1);

        /// <summary>
        /// Result bytes that parse into the four results asserted in the PrimeTestPro test; the 500
        /// V value keeps only its first two bytes, with no comparison-and-status byte, and is
        /// reported with status I.
        /// </summary>
        private static readonly byte[] KettleDetails = Bytes((byte)0x01, (byte)0x01, (byte)0x11, Value(0.05f, 1, 1), (byte)0x20, Value(500, 0, 0).Take(2).ToArray(), Value(99.9f, 2, 1));

        /// <summary>
        /// Packs the records as ./data.sss beside images: A1's image.jpg becomes the asset image,
        /// the photo in the folder named after the test time becomes the test image, and Z9 has no
        /// asset to attach to.
        /// </summary>
        private static MemoryStream TarOf(params byte[][] sssRecords) => Tar(new Dictionary<string, byte[]>
        {
            ["./data.sss"] = Bytes(sssRecords),
            ["Main/Office/A1/image.jpg"] = new byte[] { 1 },
            ["Main/Office/A1/2024-03-05-14-30-15/photo.jpg"] = new byte[] { 2 },
            ["Main/Office/Z9/image.jpg"] = new byte[] { 3 },
        });

        [Fact]
        public void PrimeTestPro_Tar_ParsesRecordsImagesAndRetestPeriods()
        {
            // A record with status 0xFF, retest bytes 0x01, 0 and no result bytes; it must give
            // visual retest units, no period and no results.
            var visualOnly = SssRecord(Bytes(TestHead(0xFF, "A2", "Lamp", "Main", "Office", Date7, "", 0x01, 0, "Visual Only"), (byte)0, new byte[15], new byte[] { 0, 0 }), 2);
            // The bytes 0x54, 0x13 look like the start of a record but are not one; the test
            // expects exactly one skipped record.
            using var stream = TarOf(SssHeader("Apollo 600", "AP1"), new byte[] { 0x54, 0x13 }, KettleRecord(KettleDetails), visualOnly, SssEnd);
            var device = new PrimeTestPro();

            var format = device.GetFormat(stream);
            var data = format.ParseStream(stream);

            Assert.IsType<SeawardTarFormat>(format);
            Assert.Equal(1, data.RecordsSkippedByParser);
            var assets = data.Clients.Single().Sites.Single(s => s.Name == "Main").Locations.Single(l => l.Name == "Office").Assets.ToList();
            var kettle = assets.Single(a => a.AssetId == "A1");
            var test = kettle.Tests.Single();
            Assert.Equal(("Kettle", 12, (int?)RetestPeriodUnitEnum.Months, 6, (int?)RetestPeriodUnitEnum.Weeks), (kettle.Description, kettle.RetestPeriod, kettle.RetestPeriodUnitId, kettle.RetestPeriodVisual, kettle.RetestPeriodVisualUnitId));
            Assert.Equal((Tested, "Jo", "Class I", "Seaward Apollo 600", "AP1"), (test.Date, test.Person, test.Name, test.InstrumentType, test.InstrumentSerial));
            Assert.Equal("Acme\r\nK2\r\nSN9\r\nCord worn", test.Notes); // all four comments are notes by default
            // Comparison 1 prints as '<' and 2 as '>', as Value encodes them, so 0.05 reads
            // "<0.05" and 99.9 reads ">99.9".
            Assert.Equal(new[] { "Visual P ", "Earth Continuity P <0.05Ohm", "Insulation Voltage I 500V", "Insulation P >99.9MOhm" },
                test.TestResults.Select(r => $"{r.Description} {r.StatusId} {r.Result}{r.Unit}"));
            Assert.Equal(new byte[] { 1 }, kettle.Image);
            Assert.Equal(new byte[] { 2 }, test.Image);
            var lamp = assets.Single(a => a.AssetId == "A2");
            Assert.Equal((null, (int?)RetestPeriodUnitEnum.Visual, 0, (int?)RetestPeriodUnitEnum.Visual), (lamp.RetestPeriod, lamp.RetestPeriodUnitId, lamp.RetestPeriodVisual, lamp.RetestPeriodVisualUnitId));
            Assert.Empty(lamp.Tests.Single().TestResults);
        }

        [Fact]
        public void Tar_WarnsOfTheFilesItDoesNotRead()
        {
            // Captures every log message, at any level, in memory so the test can look for the
            // warning.
            var log = new NLog.Targets.MemoryTarget { Layout = "${message}" };
            var config = new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(log);
            NLog.LogManager.Configuration = config;
            try
            {
                using var stream = Tar(new Dictionary<string, byte[]> { ["./data.sss"] = Bytes(SssHeader("Apollo 600", "AP1"), KettleRecord(KettleDetails), SssEnd), ["notes.txt"] = new byte[] { 1 } });
                var device = new PrimeTestPro();
                device.GetFormat(stream).ParseStream(stream);
            }
            finally
            {
                // Resetting the configuration in finally stops later tests from logging into this
                // target even when parsing throws.
                NLog.LogManager.Configuration = null;
            }

            // Exactly one warning lists the unread entries: notes.txt is named, while data.sss,
            // which the parser did read, is not.
            var unhandled = Assert.Single(log.Logs, l => l.StartsWith("Device data contains files of unhandled type(s)"));
            Assert.Contains("notes.txt", unhandled);
            Assert.DoesNotContain("data.sss", unhandled);
        }

        [Fact]
        public void GetRecords_SkipsDamagedAndCutRecordsAndStopsAtTheEndOfData()
        {
            var header = SssHeader("Apollo 600", "AP1");
            var kettle = KettleRecord(KettleDetails);

            // The leading bytes 0, 0x54, 9 and the text "junk" are the two skipped pieces; the two
            // zero bytes after SssEnd are neither returned nor counted.
            var records = Sss.GetRecords(Bytes(new byte[] { 0, 0x54, 9 }, header, "junk", kettle, SssEnd, new byte[] { 0, 0 }), out int skipped);
            // Dropping the kettle's last byte leaves a record whose stated length runs past the
            // data; it is counted as skipped and only the header is returned.
            var cut = Sss.GetRecords(Bytes(header, kettle.Take(kettle.Length - 1).ToArray()), out int skippedCut);

            Assert.Equal(new[] { header, kettle, SssEnd }, records);
            Assert.Equal(2, skipped);
            Assert.Equal(new[] { header }, cut);
            Assert.Equal(1, skippedCut);
        }

        /// <summary>
        /// Bytes are hour, minute, optional second, day, month and a two-byte year, high byte
        /// first. So 0E 1E 0F gives 14:30:15, and the six-byte form has no second and reads as
        /// 14:30:00. All zeros, and day 30 in month 2, give null.
        /// </summary>
        [Theory]
        [InlineData("0E1E0F050307E8", "2024-03-05T14:30:15")]
        [InlineData("0E1E050307E8", "2024-03-05T14:30:00")]
        [InlineData("00000000000000", null)]
        [InlineData("0E1E0F1E0207E8", null)]
        public void ParseDateTimeBytes_ReadsHourMinuteSecondDayMonthYear(string hex, string expected)
        {
            // Turns the hex string into bytes, two characters per byte.
            var bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

            Assert.Equal(expected, bytes.ParseDateTimeBytes()?.ToString("s"));
        }

        [Fact]
        public void Apollo_RejectsForeignCutAndUnknownData()
        {
            var apollo = new Apollo();
            // A valid GAR holding only an end record, packed the way the Apollo's format packs it.
            var gar = SeawardGarFormat.Pack(new List<DeviceDataFile> { new DeviceDataFile { Name = "a.sss", Bytes = Bytes(SssEnd) } }).ToArray();
            using var foreign = new MemoryStream(Bytes("Asset ID,Site\nA1,Main\n"));
            using var cut = new MemoryStream(gar.Take(gar.Length - 2).ToArray());
            using var unknownTest = TarOf(KettleRecord(new byte[] { 0x77 }), SssEnd);

            // Called directly on CSV text, the GAR format throws ArgumentException; through
            // GetFormat, the format chosen for the same text fails as a tar.
            Assert.Throws<ArgumentException>(() => apollo.Formats.OfType<SeawardGarFormat>().First().ParseStream(foreign));
            Assert.Throws<TarException>(() => apollo.GetFormat(foreign).ParseStream(foreign));
            // A GAR cut short by two bytes fails with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => apollo.GetFormat(cut).ParseStream(cut));
            // The result code 0x77 is unknown to the parser, which raises a FriendlyException
            // whose message mentions additional information.
            Assert.Contains("additional information", Assert.Throws<FriendlyException>(() => apollo.GetFormat(unknownTest).ParseStream(unknownTest)).Message);
        }
    }
}
