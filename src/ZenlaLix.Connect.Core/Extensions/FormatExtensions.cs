/*
 * Detects file formats by comparing a stream's leading bytes with fixed signatures, then sets
 * Position back to 0 so the caller can read from the start.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ZenlaLix.Connect.Core.Extensions
{
    public static class FormatExtensions
    {
        private const int ZIP_LEAD_BYTES = 0x04034b50;

        public static bool IsZip(this MemoryStream data)
        {
            if (data == null || data.Length < 4)
                return false;

            var bytes = new byte[4];
            // Reads from the current position, while the other checks seek to 0 first;
            // BitConverter uses machine byte order.
            data.Read(bytes, 0, bytes.Length);
            data.Position = 0;

            return BitConverter.ToInt32(bytes, 0) == ZIP_LEAD_BYTES;
        }

        /// <summary>
        /// Check that the supplied stream starts with the SQLite file header.
        /// </summary>
        /// <param name="stream">A file stream opened in any way.</param>
        public static bool IsSqlite(this Stream stream)
        {
            // The buffer has the header's 16 characters, including the trailing null; if the
            // stream is shorter, the unread slots stay zero.
            byte[] header = new byte["SQLite format 3\0".Length];
            stream.Position = 0;
            stream.Read(header, 0, header.Length);
            stream.Position = 0;

            var encodedContent = Encoding.Default.GetString(header);
            return encodedContent == "SQLite format 3\0";
        }

        public static bool IsGar(this Stream stream)
        {
            stream.Position = 0;
            byte[] magicBytes = new byte[4];
            stream.Read(magicBytes, 0, 4);
            stream.Position = 0;

            return (new byte[] { 0xCA, 0xBC, 0xAB, 0x01 }).SequenceEqual(magicBytes);
        }
    }
}
