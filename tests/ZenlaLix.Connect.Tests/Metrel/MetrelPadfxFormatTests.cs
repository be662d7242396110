/*
 * Checks DeltaPAT's reading of the tester's own padfx archive, whose rawInstrumentData text files
 * hold semicolon-separated records ended by SER lines, and GammaPAT's writing of an upload padfx.
 * The Header, Kettle and Heater constants are concatenated into those files. Format finds the
 * single MetrelPadfxFormat, and ParseOne zips one file and returns the sole location. Further
 * tests check that GetFormat picks the ES Manager, padfx or serial format from the stream's
 * content. They also check that unknown codes raise ArgumentException and that input of the wrong
 * kind raises FriendlyException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaLix.Connect.Core;
using ZenlaLix.Connect.Core.Devices.Metrel;
using ZenlaLix.Connect.Core.Formats.Metrel;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;

namespace ZenlaLix.Connect.Tests.Metrel
{
    public class MetrelPadfxFormatTests : MetrelTestBase
    {
        /// <summary>
        /// Each header field starts with a two-digit number. The test expects fields 02 and 03 to
        /// join into the instrument type and field 13 to become the person.
        /// </summary>
        private const string Header = "I\r\n02;MI 3309 BT\r\n03;DeltaPAT\r\n13;J. Smith\r\nSER\r\n";

        /// <summary>
        /// D holds day, month, year, hour and minute. R holds a retest date one year after the
        /// 15.03.2024 test, which the test expects as a 12-month period. AT names the zip entry
        /// that becomes the test's image.
        /// </summary>
        private const string Kettle = "A;1234567890;0;1;0;PC-001;Kettle;Kitchen\r\nD;15;3;2024;10;30\r\nF;12;0;0;\r\n" +
            "F;10;0;0;10;0.30;0;0.05;0;\r\nF;5;0;0;500;1.00M;0;>299M;0;\r\nF;4;0;0;30;1;0,180;0;0;25.1,27.3;;\r\n" +
            "R;15;3;2025\r\nAT;photo.jpg;\r\nSER\r\n";

        /// <summary>
        /// Heater has no R record, so its retest period is expected to stay null. Its single F line
        /// carries status 2 and is expected as a fail.
        /// </summary>
        private const string Heater = "A;87654321;0;2;2;PC-002;Heater;Office\r\nD;16;3;2024;9;5\r\nF;9;0;2;40;0.75;0;0;1.20;0;\r\nSER\r\n";

        private static MetrelPadfxFormat Format() => DevicesAndFormatsManager.Devices(null).OfType<DeltaPAT>().Single().Formats.OfType<MetrelPadfxFormat>().Single();

        private static Location ParseOne(string text) =>
            Format().ParseStream(Zip(("rawInstrumentData_1.txt", text))).Clients.Single().Sites.Single().Locations.Single();

        [Fact]
        public void DeltaPAT_ReadsTheTestersPadfxIntoLocationsAssetsAndResults()
        {
            // The assertion at the end expects two progress calls for the two asset records.
            var progress = 0;
            var data = Format().ParseStream(Zip(("rawInstrumentData_1.txt", Header + Kettle + Heater), ("photo.jpg", "JPEG")), (s, e) => progress++);

            var site = data.Clients.Single().Sites.Single();
            // The header names no client, so the single client's name is expected to stay null.
            Assert.Null(data.Clients.Single().Name);
            Assert.Equal(new[] { "Kitchen", "Office" }, site.Locations.Select(l => l.Name));

            var kettle = site.Locations.First().Assets.Single();
            Assert.Equal(("PC-001", "Kettle", 1, 12, 1), (kettle.AssetId, kettle.Description, kettle.ClassId, kettle.RetestPeriod, kettle.RetestPeriodUnitId));
            var test = kettle.Tests.Single();
            Assert.Equal((new DateTime(2024, 3, 15, 10, 30, 0), "J. Smith", "MI 3309 BT DeltaPAT", "12345678"), (test.Date, test.Person, test.InstrumentType, test.InstrumentSerial));
            Assert.Equal("JPEG", System.Text.Encoding.UTF8.GetString(test.Image));
            // One F line can yield several results. The insulation line also gives its test
            // voltage, and the RCD line gives a (+) and a (-) reading. A limit such as 1.00M is
            // expected as 1MOhm, and an Overall result comes last.
            Assert.Equal("Visual:P:: | Continuity:P:0.05Ohm:0.3Ohm | Continuity Current:I:10A: | Insulation:P:>299MOhm:1MOhm | " +
                "Insulation Voltage:I:500V: | RCD (+):P:25.1:<300ms | RCD (-):P:27.3:<300ms | Overall:P::", Results(test));

            var heater = site.Locations.Last().Assets.Single();
            Assert.Equal(2, heater.ClassId);
            Assert.Null(heater.RetestPeriod);
            Assert.Equal("Sub Leakage:F:1.2A:0.75A | Sub Leakage Voltage:I:40V: | Overall:F::", Results(heater.Tests.Single()));
            Assert.Equal(2, progress);
        }

        [Fact]
        public void DeltaPAT_PicksTheFormatOfEachKindOfFile()
        {
            var device = DevicesAndFormatsManager.Devices(null).OfType<DeltaPAT>().Single();
            // A zip holding DataSource.padf goes to the ES Manager format even though the device
            // is DeltaPAT.
            Assert.IsType<MetrelPadfxESManagerFormat>(device.GetFormat(Zip(("DataSource.padf", "<Database />"))));
            var padfx = Zip(("rawInstrumentData_1.txt", Header + Kettle));
            Assert.IsType<MetrelPadfxFormat>(device.GetFormat(padfx));

            // A serial download holds the same records unzipped, its lines ending "\r".
            var download = new MemoryStream(System.Text.Encoding.ASCII.GetBytes((Header + "N;2\r\nSER\r\n" + Kettle).Replace("\r\n", "\r")));
            var format = device.GetFormat(download);
            Assert.IsType<MetrelSerialFormat>(format);
            var test = format.ParseStream(download).Clients.Single().Sites.Single().Locations.Single().Assets.Single().Tests.Single();
            var fromPadfx = device.GetFormat(padfx).ParseStream(padfx).Clients.Single().Sites.Single().Locations.Single().Assets.Single().Tests.Single();
            // The serial download and the padfx archive are expected to give the same instrument,
            // person, date and results.
            Assert.Equal((fromPadfx.InstrumentType, fromPadfx.Person, fromPadfx.Date, Results(fromPadfx)), (test.InstrumentType, test.Person, test.Date, Results(test)));
        }

        [Fact]
        public void Write_MakesAPadfxForTheTesterThatReadsBackTheSame()
        {
            // Each helper asset gets one test with only a date and a person, so no results are
            // written. The result count in Tree checks that none appear on the way back.
            Asset A(string id, string description, int months, string notes, DateTime date, string person)
            {
                var asset = new Asset { AssetId = id, Description = description, RetestPeriod = months, RetestPeriodUnitId = 1, Notes = notes };
                asset.Tests.Add(new Test { Date = date, Person = person });
                return asset;
            }
            Location L(string name, Asset asset)
            {
                var location = new Location { Name = name, Description = name + " room" };
                location.Assets.Add(asset);
                return location;
            }
            var site = new Site { Name = "HQ" };
            site.Locations.Add(L("Kitchen", A("PC-001", "Kettle", 12, "Lid loose", new DateTime(2024, 3, 15, 10, 30, 0), "J. Smith")));
            site.Locations.Add(L("Office", A("PC-002", "Heater", 24, null, new DateTime(2024, 3, 16, 9, 5, 0), "A. Jones")));
            var client = new Client { Name = "Acme" };
            client.Sites.Add(site);

            var device = DevicesAndFormatsManager.Devices(null).OfType<GammaPAT>().Single();
            // The file is written into a fresh temporary directory, which the finally block
            // deletes even when an assertion fails.
            var directory = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var path = device.UploadFormat.Write(new PatDataset(new List<Client> { client }), directory, "upload");
                Assert.Equal("upload.padfx", Path.GetFileName(path));
                PatDataset back;
                using (var file = System.IO.File.OpenRead(path))
                    back = device.Formats.OfType<MetrelPadfxESManagerFormat>().Single().ParseStream(file);

                // Tree flattens the clients to one line per asset, with names, retest period,
                // notes and each test's sortable date, person and result count. Comparing these
                // lines checks the round trip without comparing objects. The location's
                // Description is not part of the line.
                string Tree(IEnumerable<Client> clients) => string.Join(" | ", clients.SelectMany(c => c.Sites.SelectMany(s => s.Locations.SelectMany(l => l.Assets.Select(a =>
                    $"{c.Name}/{s.Name}/{l.Name}/{a.AssetId} {a.Description} {a.RetestPeriod}/{a.RetestPeriodUnitId} {a.Notes} " +
                    string.Join(",", a.Tests.Select(t => $"{t.Date:s} {t.Person} {t.TestResults.Count}")))))));
                Assert.Equal(Tree(new[] { client }), Tree(back.Clients));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void Records_SplitOnSerWithOrWithoutAHeader()
        {
            // No header: the device's name stands in for the instrument's and no user is known.
            var location = ParseOne("N;2\r\nSER\r\n" + Kettle.Replace(";Kitchen", ";!1234").Replace("F;12;0;0;", "F;12;0;1;").Replace(";1;0;PC", ";1;3;PC"));
            var test = location.Assets.Single().Tests.Single();

            Assert.Equal(("DeltaPAT 3309 BT", null), (test.InstrumentType, test.Person));
            Assert.Null(location.Name); // a barcode in place of the location
            // A skipped test adds no result; an overall result the tester could not give is left to check.
            Assert.DoesNotContain(test.TestResults, r => r.Description == "Visual");
            Assert.Equal(("I", "Unknown - Check"), test.TestResults.Where(r => r.Description == "Overall").Select(r => (r.StatusId, r.Result)).Single());

            // Every rawInstrumentData file is read, and the header is split into its numbered fields.
            var data = Format().ParseStream(Zip(("rawInstrumentData_1.txt", Header + Kettle), ("rawInstrumentData_2.txt", Heater), ("notes.txt", "A;x")));
            Assert.Equal(2, data.Clients.Single().Sites.Single().Locations.Count);
            // Header fields reach only the records of the file that holds them.
            // rawInstrumentData_2 has no header, so it falls back to the device's name.
            Assert.Equal(new[] { "MI 3309 BT DeltaPAT", "DeltaPAT 3309 BT" }, data.Clients.Single().Sites.Single().Locations.Select(l => l.Assets.Single().Tests.Single().InstrumentType));
        }

        [Fact]
        public void Records_WithUnknownCodesAreRefused()
        {
            // The type message names the code, while the status message does not.
            Assert.Equal("Unknown test type code 99.", Assert.Throws<ArgumentException>(() => ParseOne(Kettle.Replace("F;12;0;0;", "F;99;0;0;"))).Message);
            Assert.Equal("Unknown test status code.", Assert.Throws<ArgumentException>(() => ParseOne(Kettle.Replace("F;12;0;0;", "F;12;0;7;"))).Message);
        }

        [Fact]
        public void Files_OfTheWrongKindAreRefused()
        {
            // Plain text outside a zip, a zip holding only DataSource.padf, and the ES Manager
            // format given a raw instrument file are each refused, not parsed. The serial format,
            // by contrast, accepts plain text.
            Assert.Throws<FriendlyException>(() => Format().ParseStream(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(Header + Kettle))));
            Assert.Throws<FriendlyException>(() => Format().ParseStream(Zip(("DataSource.padf", "<Database />"))));
            Assert.Throws<FriendlyException>(() => new MetrelPadfxESManagerFormat().ParseStream(Zip(("rawInstrumentData_1.txt", Kettle))));
        }
    }
}
