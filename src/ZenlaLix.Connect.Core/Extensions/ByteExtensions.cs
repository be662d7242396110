/*
 * Byte helpers for hex text and for extracting bit fields and flags.
 */
namespace ZenlaLix.Connect.Core.Extensions
{
    public static class ByteExtensions
    {
        public static string ToHexString(this byte[] byteArray)
        {
            var toReturn = "";
            foreach (byte b in byteArray)
            {
                // Each byte becomes two uppercase hex digits plus a space, so {0x0A, 0xFF} gives
                // "0A FF " with a trailing space.
                toReturn += $"{b:X2} ";
            }
            return toReturn;
        }

        public static string ToHex(this byte b)
        {
            return $"0x{b:X2}";
        }

        public static byte LowerHalfByte(this byte value)
        {
            return value.BitEncodedNumber(4, 4);
        }

        public static byte UpperHalfByte(this byte value)
        {
            return value.BitEncodedNumber(0, 4);
        }

        public static byte BitEncodedNumber(this byte value, int startBitIndex, int length)
        {
            // Bit indexes count from the most significant bit: for 0xB6, start 0 length 4 shifts
            // right by 4 and masks with 15, giving 0x0B; start 4 length 4 gives 0x06.
            var temp = (byte)(value >> (8 - (startBitIndex + length)));
            return (byte)(temp & (byte)(System.Math.Pow(2, length) - 1));
        }

        /// <summary>
        /// Assuming bitNumber is big-endian, tests whether a bit is set.
        /// </summary>
        /// <param name="bitNumber">from 0 to 7</param>
        public static bool Bit(this byte b, int bitNumber)
        {
            // Bit 0 here is the least significant bit, so Bit(0x01, 0) is true.
            return (b & (1 << bitNumber)) != 0;
        }

        public static bool AreMaskedBitsAllSet(this byte b, byte mask)
        {
            return (mask & b) == mask;
        }
    }
}
