/*
 * Lists the known devices, or reads a tester's data from a file or serial port, parses it with the
 * chosen format and prints the client, site, location, asset, test and result tree. The device id
 * is matched first, and the fingerprint is tried only when no id matches. Read gives back a stream
 * that format detection may advance, so Main rewinds it before parsing. A compressed upload
 * payload is built only when a device was named. Exit codes are 0 on success, 2 for a bad argument
 * count or an unknown id or fingerprint, and 1 for any failure while reading or parsing.
 */
using System;
using System.IO;
using System.Linq;
using ZenlaLix.Connect.Core;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Windows.Readers;
using ZenlaLix.Dal;

// Reads a PAT tester's export file or serial download the way ConnectWin does, and prints what it holds.
//   no arguments:          lists the devices
//   DEVICE_ID FILE         reads an export file
//   DEVICE_ID PORT         reads the tester over a serial port (a /dev device or a link to one; COMn on Windows)
//   FINGERPRINT FILE       reads an export file in a format no device lists (e.g. TrioFormat, SimplyPatsCsvFormat:KewTech)
namespace ZenlaLix.Connect.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var devices = DevicesAndFormatsManager.Devices(null).ToList();
            if (args.Length < 2)
            {
                foreach (var d in devices.OrderBy(d => d.Id))
                    Console.WriteLine($"{d.Id,-30} {d.Manufacturer} {d.Desc}");
                // Running with no arguments is a plain listing and exits 0. A single argument
                // prints the same list but exits 2, as a usage error.
                return args.Length == 0 ? 0 : 2;
            }

            // The id is matched ignoring case, and if ids repeat the first device in the list
            // wins.
            var device = devices.FirstOrDefault(d => string.Equals(d.Id, args[0], StringComparison.OrdinalIgnoreCase));
            IFormat format = null;
            if (device == null)
            {
                try
                {
                    // Only these two exception types count as an unknown fingerprint; any other
                    // exception from this lookup is not caught here.
                    format = DevicesAndFormatsManager.GetFormatFromFingerprint(args[0]);
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentOutOfRangeException)
                {
                    Console.Error.WriteLine($"No device has the id, and no format the fingerprint, \"{args[0]}\".");
                    return 2;
                }
            }

            try
            {
                // Here the device is null when a fingerprint was given, and Read then always takes
                // the file path.
                var stream = Read(device, args[1]);
                // A fingerprint format short-circuits the chain, so a null device is never
                // dereferenced. If detection finds nothing, the device's first format is used, and
                // a device with no formats makes First throw, which the handler below turns into
                // exit 1.
                format = format ?? device.GetFormat(stream) ?? device.Formats.First();
                // Rewind, because GetFormat may have read from the stream while detecting the
                // format.
                stream.Position = 0;
                var dataset = format.ParseStream(stream);
                Print(dataset);
                if (device != null)
                {
                    var payload = UploadStream.Compress(UploadStream.PrepareXml(dataset.Clients));
                    Console.WriteLine($"Upload payload: {payload.Length} bytes compressed");
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"{ex.GetType().Name}: {ex.Message}");
                // Each nested cause is printed, indented, down to the innermost one.
                for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    Console.Error.WriteLine($"  {inner.GetType().Name}: {inner.Message}");
                return 1;
            }
        }

        private static MemoryStream Read(IDevice device, string path)
        {
            var target = System.IO.File.ResolveLinkTarget(path, true)?.FullName ?? path;
            // The /dev/ test uses the resolved link target, so a link to a device counts as a
            // port. The COM test uses the raw path in any case.
            bool isPort = target.StartsWith("/dev/") || path.StartsWith("COM", StringComparison.OrdinalIgnoreCase);
            // Without a device there is no serial setup, so even a port path is read as a file.
            if (!isPort || device == null)
            {
                var fileReader = new FileReader(device, path);
                fileReader.ReadStreamAsync();
                return fileReader.DeviceStream;
            }

            var reader = new COMReader(device, path);
            reader.Open();
            // The prompt goes to stderr so that stdout carries only the parsed data.
            Console.Error.WriteLine("Port open: send the data from the tester now.");
            reader.ReadStreamAsync();
            // A null DeviceStream means the port gave nothing; the IOException ends up as exit 1
            // in Main.
            return reader.DeviceStream ?? throw new IOException("Nothing was read from " + path + ".");
        }

        private static void Print(PatDataset dataset)
        {
            foreach (var client in dataset.Clients)
            {
                Console.WriteLine($"Client {client.Name}");
                foreach (var site in client.Sites)
                {
                    Console.WriteLine($"  Site {site.Name}");
                    foreach (var location in site.Locations)
                    {
                        Console.WriteLine($"    Location {location.Name}");
                        foreach (var asset in location.Assets)
                        {
                            Console.WriteLine($"      Asset {asset.AssetId} {asset.Description}");
                            foreach (var test in asset.Tests)
                            {
                                Console.WriteLine($"        Test {test.Name} {test.Date:yyyy-MM-dd HH:mm} {test.OverallResultDescription}");
                                foreach (var result in test.TestResults)
                                    Console.WriteLine($"          {result.StatusId} {result.Description} {result.Result}{result.Unit}");
                            }
                        }
                    }
                }
            }
            Console.WriteLine(dataset.GetSummaryDescription(", "));
        }
    }
}
