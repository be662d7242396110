/*
 * Low-level byte helpers. CommonStream reads a stream one byte at a time until end of stream, a
 * timeout or a delimiter, and stages a stream in a temp file for APIs that need a path. DataStream
 * is a movable cursor over a byte array for reading fixed-width fields and zero-padded text.
 * LeadResistanceHelper computes a lead's resistance from a table keyed by conductor cross-section.
 */
using Newtonsoft.Json;
using ZenlaLix.Connect.Core.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZenlaLix.Connect.Core.Helpers
{
    public static class CommonStream
    {
        public static byte[] GetBytes(string str)
        {
            // Convert.ToByte(char) only accepts codes 0–255; any higher character throws
            // OverflowException.
            var bytes = new byte[str.Length];
            for (var i = 0; i < str.Length; i++)
                bytes[i] = Convert.ToByte(str[i]);
            return bytes;
        }

        public static byte[] ReadUntil(Stream stream, string delimiter)
        {
            var collection = new List<byte>();
            // After each byte, the whole buffer is decoded as UTF-8 and checked for the delimiter
            // suffix. The delimiter bytes stay in the result.
            while (true)
            {
                int next_byte;
                try
                {
                    next_byte = stream.ReadByte();
                }
                catch (System.TimeoutException)
                {
                    // A read timeout ends reading and returns what has arrived so far, which may
                    // lack the delimiter.
                    break;
                }
                if (next_byte == -1) break;

                collection.Add(Convert.ToByte(next_byte));
                var data = Encoding.UTF8.GetString(collection.ToArray(), 0, collection.Count);

                if (data.EndsWith(delimiter))
                {
                    break;
                }
            }
            return collection.ToArray();
        }

        public static byte[] ReadUntilBytes(Stream stream, byte[] delimiter, byte[] groupdelimiter)
        {
            var collection = new List<byte>();

            // Stops as soon as the buffer ends with either delimiter; ReadUntil's text check is
            // replaced by a byte comparison here.
            while (true)
            {
                int next_byte;
                try
                {
                    next_byte = stream.ReadByte();
                }
                catch (System.TimeoutException)
                {
                    break;
                }
                catch (System.IO.IOException ioe) when (ioe.Message == "The I/O operation has been aborted because of either a thread exit or an application request.\r\n")
                {
                    break;
                }
                if (next_byte == -1) break;

                collection.Add(Convert.ToByte(next_byte));

                var finished1 = false;
                var finished2 = false;
                var data = Encoding.UTF8.GetString(collection.ToArray(), 0, collection.Count);
                // Checking the last byte first skips the full suffix comparison on most bytes.
                if (collection.Count >= groupdelimiter.Length && next_byte == groupdelimiter[groupdelimiter.Length - 1])
                {
                    finished2 = true;
                    for (int i = 1; i <= groupdelimiter.Length; i++)
                    {
                        if (collection[collection.Count - groupdelimiter.Length + i - 1] != groupdelimiter[i - 1])
                        {
                            finished2 = false;
                        }
                    }
                }
                if (collection.Count >= delimiter.Length && next_byte == delimiter[delimiter.Length - 1])
                {
                    finished1 = true;
                    for (int i = 1; i <= delimiter.Length; i++)
                    {
                        if (collection[collection.Count - delimiter.Length + i - 1] != delimiter[i - 1])
                        {
                            finished1 = false;
                        }
                    }
                }

                if (finished1 || finished2)
                    break;
            }
            // A lone CR (not followed by LF) becomes a tab, so "a\rb\r\n" becomes "a\tb\r\n". The
            // final byte is never changed.
            for (int i = 0; i <= collection.Count - 2; i++)
            {
                if (collection[i] == Convert.ToByte('\r') && collection[i + 1] != Convert.ToByte('\n'))
                {
                    collection[i] = Convert.ToByte('\t'); // Flip '\r' or it'll be interpreted as a newline if left on its own!
                }
            }
            return collection.ToArray();
        }

        public static byte[] ReadToEnd(Stream stream)
        {
            var collection = new List<byte>();
            while (true)
            {
                int next_byte;
                try
                {
                    next_byte = stream.ReadByte();
                }
                catch (System.TimeoutException)
                {
                    break;
                }
                // Reads until -1 or a timeout, so a timed-out stream returns a partial buffer
                // without error.
                if (next_byte != -1) collection.Add(Convert.ToByte(next_byte));
                else break;
            }
            return collection.ToArray();
        }

        public static T FunctionOfTempFileFromStream<T>(Stream stream, Func<string, T> func, string forceFileName = null)
        {
            var tempPath = Path.GetTempPath();
            // forceFileName lets the caller fix the file name, e.g. to give it an extension;
            // otherwise a new Guid makes it unique.
            var tempFileName = forceFileName ?? Guid.NewGuid().ToString();
            var filepath = tempPath + tempFileName;

            byte[] streamData;
            using (var memStream = new MemoryStream())
            {
                // The whole stream is buffered in memory before the file is written.
                stream.CopyTo(memStream);
                streamData = memStream.ToArray();
            }

            File.WriteAllBytes(filepath, streamData);

            try
            {
                return func(filepath);
            }
            finally
            {
                // The temp file is deleted even when func throws.
                File.Delete(filepath);
            }
        }
    }

    /// <summary>
    /// A cursor over a byte array: Position can be set freely, and reads past the end throw from
    /// array indexing.
    /// </summary>
    public class DataStream
    {
        public byte[] Source { get; private set; }
        public int Position { get; set; }

        public DataStream(byte[] source)
        {
            Source = source;
            Position = 0;
        }

        public bool Eof
        {
            // True only when Position equals Length exactly.
            get { return Position == Source.Length; }
        }
        public int Length
        {
            get { return Source.Length; }
        }

        public byte this[int position]
        {
            get
            {
                return Source[position];
            }
        }

        public byte ReadExpectedByte(byte expectedValue, string comment = null)
        {
            return ReadByte();
        }
        public byte ReadByte(string comment = null)
        {
            // Reads the byte at Position and advances by one.
            var result = Source[Position];
            Position++;
            return result;
        }
        public byte[] ReadBytes(int length)
        {
            var result = new byte[length];
            // The read is not clamped, so a length past the end throws IndexOutOfRangeException.
            for (var i = 0; i < length; i++) result[i] = Source[Position + i];
            Position += length;
            return result;
        }
        public string ReadTextField(int length)
        {
            // Position always advances by the full field length, even when the text ends early.
            var fieldData = ReadBytes(length);
            var text = "";
            int fieldPosition = 0;
            // Stops at the first zero byte, and each byte maps directly to a char; for example
            // "AB\0\0" with length 4 gives "AB".
            while (fieldPosition < length && fieldData[fieldPosition] != '\0')
            {
                text += ((char)fieldData[fieldPosition]).ToString();
                fieldPosition++;
            }
            return text;
        }
        public static byte[] WriteTextField(string text, int length)
        {
            var fieldData = new byte[length];
            // The text is cut with HardTruncate to length - 1, and each char is narrowed to its
            // low byte by the cast below.
            var chars = text.HardTruncate(length - 1).ToCharArray();

            for (var i = 0; i < chars.Length; i++)
                fieldData[i] = (byte)chars[i];

            // The rest of the field is zero-filled, which is the padding ReadTextField stops at.
            for (int i = chars.Length; i < length; i++)
                fieldData[i] = 0x00;

            return fieldData;
        }

        public void Peek(int pages = 2)
        {
            var BytesPerPage = 40;
            // The window is at most pages × 40 bytes on each side; the forward part stops one byte
            // short of the end.
            var backBytes = Math.Min(Position, pages * BytesPerPage);
            var forwardBytes = Math.Min(Length - 1 - Position, pages * BytesPerPage);
            // Steps back, reads both windows, then steps back over the forward part, so Position
            // ends where it started.
            Position -= backBytes;
            var back = ReadBytes(backBytes);
            var forward = ReadBytes(forwardBytes);
            Position -= forwardBytes;
        }
    }

    public static class LeadResistanceHelper
    {
        /// <summary>
        /// Maps a conductor cross-section (the key) to resistance in ohms per kilometre.
        /// </summary>
        private static Dictionary<double, double> _ohmsPerKmByCrossSection;

        static LeadResistanceHelper()
        {
            _ohmsPerKmByCrossSection = new Dictionary<double, double>();
            _ohmsPerKmByCrossSection.Add(0.14, 138);
            _ohmsPerKmByCrossSection.Add(0.25, 79);
            _ohmsPerKmByCrossSection.Add(0.34, 57);
            _ohmsPerKmByCrossSection.Add(0.50, 39.0);
            _ohmsPerKmByCrossSection.Add(0.75, 26.0);
            _ohmsPerKmByCrossSection.Add(1.0, 19.5);
            _ohmsPerKmByCrossSection.Add(1.5, 13.3);
            _ohmsPerKmByCrossSection.Add(2.5, 7.98);
            _ohmsPerKmByCrossSection.Add(4.0, 4.95);
            _ohmsPerKmByCrossSection.Add(6.0, 3.3);
            _ohmsPerKmByCrossSection.Add(10.0, 1.91);
            _ohmsPerKmByCrossSection.Add(16.0, 1.21);
            _ohmsPerKmByCrossSection.Add(25.0, 0.78);
            _ohmsPerKmByCrossSection.Add(35.0, 0.554);
            _ohmsPerKmByCrossSection.Add(50.0, 0.386);
            _ohmsPerKmByCrossSection.Add(70.0, 0.272);
            _ohmsPerKmByCrossSection.Add(95.0, 0.206);
            _ohmsPerKmByCrossSection.Add(120.0, 0.161);
            _ohmsPerKmByCrossSection.Add(150.0, 0.129);
            _ohmsPerKmByCrossSection.Add(185.0, 0.106);
            _ohmsPerKmByCrossSection.Add(240.0, 0.081);
        }

        public static IList<double> GetKeys()
        {
            // Returns the cross-sections as a list copy of the table's keys.
            return _ohmsPerKmByCrossSection.Keys.ToList();
        }

        public static double GetResistance(double key, double lengthInMetres)
        {
            // The key must match a table entry exactly or a KeyNotFoundException is thrown. For
            // example, 1.5 and 20 m gives 13.3 × 20 / 1000 = 0.266, plus 0.1 is 0.366, rounded to
            // 0.37.
            return Math.Round(_ohmsPerKmByCrossSection[key] * lengthInMetres / 1000 + 0.1, 2);
        }

    }
}
