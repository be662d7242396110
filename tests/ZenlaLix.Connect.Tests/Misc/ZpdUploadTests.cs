/*
 * Checks two ways a dataset is serialized. The first is the ZPD archive, written to and read back
 * from a temporary directory. The second is the compressed XML upload payload. Sample builds three
 * tests across two clients through HierarchyHelper and attaches images and a file to the first
 * asset. Each test compares paths, ids, images and flattened results before and after the round
 * trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Xunit;
using ZenlaLix.Connect.Core.Formats;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Helpers;
using static ZenlaLix.Connect.Tests.Misc.MiscSamples;
using DalFile = ZenlaLix.Dal.File;

namespace ZenlaLix.Connect.Tests.Misc
{
    public sealed class ZpdUploadTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary directory, which Dispose deletes along with
        /// everything in it.
        /// </summary>
        private readonly string _directory = Directory.CreateTempSubdirectory().FullName;
        public void Dispose() => Directory.Delete(_directory, true);

        private static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };

        /// <summary>Two clients as a parser makes them, with photos on an asset and a test as the images page attaches them.</summary>
        private static PatDataset Sample()
        {
            // With i = 0, A000 goes under Acme/HQ/Kitchen; i = 1 puts A001 under Bravo/HQ/Kitchen
            // and i = 2 puts A002 under Bravo/HQ/Hall, giving two clients.
            var clients = new List<Client>();
            for (int i = 0; i < 3; i++)
            {
                var test = new Test { Date = new DateTime(2024, 3, 5 + i), Person = "JB", Name = "CLASS I" };
                test.TestResults.Add(new TestResult { Description = "Earth", StatusId = "P", Result = "0.05", Unit = "Ohm", Limit = "0.1" });
                test.TestResults.Add(new TestResult { Description = "Visual", StatusId = "F" });
                HierarchyHelper.AddTestToHierarchy(clients, test, "A00" + i, "Kettle", i == 2 ? "Hall" : "Kitchen", "HQ", i == 0 ? "Acme" : "Bravo");
            }
            // clients[0] is Acme, which holds only A000, so each Single here finds exactly one
            // element.
            var asset = clients[0].Sites.Single().Locations.Single().Assets.Single();
            asset.Image = Photo;
            asset.Files.Add(DalFile.Create("plate.jpg", Photo));
            // The test image is the photo reversed, so the checks can tell it apart from the asset
            // image.
            asset.Tests.Single().Image = Photo.Reverse().ToArray();
            return new PatDataset("Sample", clients);
        }

        [Fact]
        public void Zpd_WritesTheDatasetWithItsImagesAndReadsItBack()
        {
            var data = Sample();
            // Ids are made unique and the data prepared for serialization before Write, in this
            // order.
            ZpdFormat.EnsureUniqueIds(data);
            ZpdFormat.PrepareForSerialization(data);
            var format = new ZpdFormat();

            var path = format.Write(data, _directory, "upload");
            PatDataset back;
            using (var stream = System.IO.File.OpenRead(path)) back = format.ParseStream(stream);

            // Write appends the .zpd extension to the given name and returns the full path.
            Assert.Equal(Path.Combine(_directory, "upload.zpd"), path);
            Assert.Equal(Paths(data), Paths(back));
            // Client ids survive the round trip as well as names.
            Assert.Equal(data.Clients.Select(c => c.Id), back.Clients.Select(c => c.Id));
            var asset = Assets(back).First();
            Assert.Equal(Photo, asset.Image);
            Assert.Equal(("plate.jpg", "image/jpeg"), (asset.Files.Single().Filename, asset.Files.Single().ContentType));
            // The attached file comes back with its name, an image/jpeg content type and its bytes
            // in IncomingBytes.
            Assert.Equal(Photo, asset.Files.Single().IncomingBytes);
            Assert.Equal(Photo.Reverse(), asset.Tests.Single().Image);
            Assert.Equal(Assets(data).Select(a => Results(a.Tests.Single())), Assets(back).Select(a => Results(a.Tests.Single())));
        }
    
        [Fact]
        public void Zpd_RejectsAnArchiveWithoutTheDatasetAndAFileOfAnotherKind()
        {
            var archive = new MemoryStream();
            using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true)) zip.CreateEntry("Other.json");
            archive.Position = 0;

            // An archive without PatDataset.json fails with a plain Exception. A text stream that
            // is not a zip at all fails with InvalidDataException.
            Assert.Equal("PatDataset.json missing from archive file.", Assert.Throws<Exception>(() => ParseWithFingerprint("ZpdFormat", archive)).Message);
            Assert.Throws<InvalidDataException>(() => ParseWithFingerprint("ZpdFormat", Text("END OF DATA")));
        }

        [Fact]
        public void UploadStream_PayloadDecompressesToXmlOfEveryClientSiteLocationAssetAndTest()
        {
            var data = Sample();

            var payload = UploadStream.Compress(UploadStream.PrepareXml(data.Clients));

            var xml = UploadStream.DeCompress(payload);
            // The compressed payload must be shorter than the XML it holds.
            Assert.True(payload.Length < xml.Length);
            // PreserveObjectReferences lets the reader resolve shared references, so the
            // Test.Asset back reference comes back as the same asset object, which Assert.Same
            // checks.
            var serializer = new DataContractSerializer(typeof(IList<Client>), new DataContractSerializerSettings { PreserveObjectReferences = true });
            IList<Client> clients;
            using (var reader = XmlReader.Create(new MemoryStream(xml))) clients = (IList<Client>)serializer.ReadObject(reader);
            var back = new PatDataset(clients);
            Assert.Equal(Paths(data), Paths(back));
            Assert.Equal(Assets(data).Select(a => Results(a.Tests.Single())), Assets(back).Select(a => Results(a.Tests.Single())));
            Assert.Equal(Assets(data).Select(a => a.Tests.Single().Date), Assets(back).Select(a => a.Tests.Single().Date));
            var asset = Assets(back).First();
            Assert.Same(asset, asset.Tests.Single().Asset);
            Assert.Equal(Photo, asset.Image);
        }
    }
}
