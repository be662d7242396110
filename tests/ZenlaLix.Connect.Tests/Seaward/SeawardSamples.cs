using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Tar;
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;
using ZenlaLix.Connect.Core.Helpers;

namespace ZenlaLix.Connect.Tests.Seaward
{
    /// <summary>
    /// Builds small Seaward records the way the parsers read them.
    /// </summary>
    internal static class SeawardSamples
    {
        // 2024-03-05 14:30:15 as hour, minute, [second,] day, month, year (high byte first)
        public static readonly byte[] Date7 = { 14, 30, 15, 5, 3, 0x07, 0xE8 };
        /// <summary>
        /// Stream records carry no seconds, so a date built from this parses to 14:30:00.
        /// </summary>
        public static readonly byte[] Date6 = { 14, 30, 5, 3, 0x07, 0xE8 };

        // Earth bond limit 1, 4 A; insulation; leakage: the codes the stream records name
        public const string TestCode1 = "K119001011", TestCode2 = "0010110010";

        /// <summary>
        /// Strings become one byte per char, so characters above 255 lose their high bits; other
        /// values go through Convert.ToByte, which throws OverflowException outside 0..255.
        /// </summary>
        public static byte[] Bytes(params object[] parts) => parts.SelectMany(p => p switch
        {
            byte[] b => b,
            byte[][] list => list.SelectMany(b => b),
            string s => s.Select(c => (byte)c),
            _ => new[] { System.Convert.ToByte(p) },
        }).ToArray();

        public static byte[] Text(string text, int length) => DataStream.WriteTextField(text, length);

        /// <summary>A value, its comparison ('&lt;' 1, '&gt;' 2) and status (pass 1, fail 2), as [lower, scale and upper, comparison and status].</summary>
        public static byte[] Value(float value, int comparison, int status)
        {
            SeawardFormatBase.EncodeTestValue(value, out var lower, out var scaleAndUpper);
            // Comparison sits in the high nibble, status in the low one: '<' and pass give 1 << 4
            // | 1 = 0x11.
            return new[] { lower, scaleAndUpper, (byte)(comparison << 4 | status) };
        }

        /// <summary>The payload of a test record (status, asset, place, date, person, comments, retest) up to the test name.</summary>
        public static byte[] TestHead(byte status, string assetId, string description, string site, string location, byte[] date, string comments, byte hasRetest, byte retest, string testName) =>
            Bytes((byte)0x01, status, Text(assetId, 16), Text(description, 64), Text(site, 16), Text(location, 16), date, Text("Jo", 16), Text(comments, 128), hasRetest, retest, Text(testName, 30));

        /// <summary>A record of a .sss file: 'T', length and counter (low byte first), two zero bytes, payload.</summary>
        public static byte[] SssRecord(byte[] payload, int counter = 0) =>
            Bytes((byte)0x54, (byte)payload.Length, (byte)(payload.Length >> 8), (byte)counter, (byte)(counter >> 8), (byte)0, (byte)0, payload);

        public static byte[] SssHeader(string instrument, string serial) => SssRecord(Bytes((byte)0x55, Text(instrument, 20), Text(serial, 20), (byte)0xFF));

        public static readonly byte[] SssEnd = SssRecord(new byte[] { 0xAA, 0xFF });

        public static MemoryStream Tar(IDictionary<string, byte[]> files)
        {
            var stream = new MemoryStream();
            // IsStreamOwner false keeps the MemoryStream open when the tar stream is disposed. The
            // using must end before rewinding, because disposing writes the closing blocks of the
            // archive.
            using (var tar = new TarOutputStream(stream, System.Text.Encoding.ASCII) { IsStreamOwner = false })
                foreach (var file in files)
                {
                    var entry = TarEntry.CreateTarEntry(file.Key);
                    // Size must be set before PutNextEntry, since it goes into the entry header.
                    entry.Size = file.Value.Length;
                    tar.PutNextEntry(entry);
                    tar.Write(file.Value, 0, file.Value.Length);
                    tar.CloseEntry();
                }
            stream.Position = 0;
            return stream;
        }
    }
}
