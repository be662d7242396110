/*
 * Checks the serial and file readers against device samples. The COM test feeds a sample through a
 * pseudo-terminal from a scripted tester. It expects the same bytes as reading the file directly,
 * and, where the sample parses, the same dataset. The other tests cover stream helpers at the end
 * of data, failing to open a port and closing a port during a read.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using ZenlaLix.Connect.Core;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Windows.Readers;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Tests.Serial
{
    public class SerialReaderTests
    {
        /// <summary>
        /// Looks the device up by id among all serial devices; Single throws if the id is missing
        /// or repeated.
        /// </summary>
        private static ISerialDevice Device(string id) => DevicesAndFormatsManager.Devices(null).OfType<ISerialDevice>().Single(d => d.Id == id);

        private static string Sample(string name) => Path.Combine(AppContext.BaseDirectory, "Samples", "Serial", name);

        /// <summary>
        /// Falls back to the device's only format when GetFormat recognises none; Single throws if
        /// the device has several.
        /// </summary>
        private static PatDataset Parse(IDevice device, Stream stream) => (device.GetFormat(stream) ?? device.Formats.Single()).ParseStream(stream);

        /// <summary>
        /// Reference loops are skipped rather than throwing, so whole datasets can be compared as
        /// JSON text.
        /// </summary>
        private static string Json(PatDataset data) => JsonConvert.SerializeObject(data, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

        // One row a family of ReadStream: raw bytes until the read timeout, acknowledged records, command and answer.
        // KewTech reads as the raw family but turns DTR on, which a pty refuses (ENOTTY).
        // Metrel (DeltaPAT/GammaPAT) plays as "metrel": its answers to MWH, MNU and MR1;n, each a record ending "SER\r".
        [Theory]
        [InlineData("SEAWARD_EUROPA_PLUS", "raw", "EuropaPlus.bin", false)]
        [InlineData("SEAWARD_PRIMETEST_300", "prime", "PrimeTest300.bin", false)]
        [InlineData("MEGGER_PAT4", "pat4", "Pat4DV.txt", true)]
        [InlineData("METREL_DELTAPAT", "metrel", "DeltaPAT.txt", true)]
        public void ComReader_ReadsTheTestersDownloadAsItsFile(string deviceId, string protocol, string sample, bool parses)
        {
            var device = Device(deviceId);
            // The file read is the reference the serial read must match byte for byte.
            var file = new FileReader(device, Sample(sample));
            file.ReadStreamAsync();

            using var tester = new PtyTester();
            var reader = new COMReader(device, tester.Port);
            int progress = 0, completed = 0;
            reader.StreamReadProgressEvent += (s, e) => progress++;
            reader.StreamReadCompletedEvent += (s, e) => completed++;
            reader.Open();
            tester.Play(protocol, Sample(sample));
            // The token stops the read after ten seconds if the tester never finishes.
            reader.ReadStreamAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);

            // Completion must fire exactly once and progress at least once.
            Assert.Equal(1, completed);
            Assert.True(progress > 0);
            Assert.Equal(file.DeviceStream.ToArray(), reader.DeviceStream.ToArray());
            if (parses)
                Assert.Equal(Json(Parse(device, file.DeviceStream)), Json(Parse(device, reader.DeviceStream)));
        }

        [Fact]
        public void FileReader_ReadsAnExportFileForTheDevicesFormat()
        {
            var device = Device("KEWTECH_KT77");
            var reader = new FileReader(device, Sample("KT77.txt"));
            reader.ReadStreamAsync();

            var asset = Parse(device, reader.DeviceStream).Clients.Single().Sites.Single(s => s.Name == "HQ")
                .Locations.Single(l => l.Name == "KITCHEN").Assets.Single();
            Assert.Equal("PAT001", asset.AssetId);
            Assert.Equal(new DateTime(2024, 3, 12), asset.Tests.Single().Date);
        }

        [Fact]
        public void StreamHelpers_StopAtTheEndOfTheData_AndPeekKeepsThePosition()
        {
            var bytes = new byte[] { 65, 66, 67 };
            // Peek at position 50 of a 100-byte buffer must leave the position at 50.
            var data = new Core.Helpers.DataStream(new byte[100]) { Position = 50 };

            data.Peek();

            // With no terminator in the data, both helpers return everything up to the end instead
            // of waiting.
            Assert.Equal(bytes, Core.Helpers.CommonStream.ReadUntil(new MemoryStream(bytes), "\r"));
            Assert.Equal(bytes, Core.Helpers.CommonStream.ReadUntilBytes(new MemoryStream(bytes), new byte[] { 13 }, new byte[] { 3 }));
            Assert.Equal(50, data.Position);
        }

        [Fact]
        public void ReadStream_EndsWhereTheDevicesStreamEnds()
        {
            var bytes = new byte[] { 2, 65, 66 };

            foreach (var id in new[] { "SEAWARD_PRIMETEST_300", "SEAWARD_EUROPA_PLUS" })
                Assert.Equal(bytes, Device(id).ReadStream(new MemoryStream(bytes), new MemoryStream()).ToArray());
        }

        [Fact]
        public void Open_ThrowsForAPortThatDoesNotExist()
        {
            var reader = new COMReader(Device("SEAWARD_EUROPA_PLUS"), "/dev/ttyZenlaLixNone");

            var error = Record.Exception(() => reader.Open());
            // Either exception is accepted; on failure the assertion message shows what was
            // thrown.
            Assert.True(error is UnauthorizedAccessException || error is IOException, error?.ToString());
        }

        [Fact]
        public void Close_EndsAReadWaitingForTheTesterWithoutCompleting()
        {
            using var tester = new PtyTester();
            var reader = new COMReader(Device("SEAWARD_EUROPA_PLUS"), tester.Port);
            var completed = 0;
            reader.StreamReadCompletedEvent += (s, e) => completed++;
            reader.Open();
            var cancel = new CancellationTokenSource();
            var read = Task.Run(() => reader.ReadStreamAsync(cancel.Token));
            // The pause lets the read start waiting on the port before it is cancelled and closed.
            Thread.Sleep(100);

            cancel.Cancel();
            reader.Close();

            // The read must return within five seconds and must not raise the completed event.
            Assert.True(read.Wait(5000));
            Assert.Equal(0, completed);
        }
    }
}
