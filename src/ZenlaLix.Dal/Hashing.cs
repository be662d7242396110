using System;

namespace ZenlaLix.Dal
{
    static class Hashing
    {
        public static Int64 ShiftAndWrap(Int64 value, int positions)
        {
            // The mask keeps the count within 0 to 63. With 0, the right shift by 64 is also
            // masked to 0, so wrapped equals number and value comes back unchanged.
            positions = positions & 0x3F;
            // Save the existing bit pattern, but interpret it as an unsigned integer.
            UInt64 number = BitConverter.ToUInt64(BitConverter.GetBytes(value), 0);
            // Preserve the bits to be discarded.
            UInt64 wrapped = number >> (64 - positions);
            // Shift and wrap the discarded bits.
            return BitConverter.ToInt64(BitConverter.GetBytes((number << positions) | wrapped), 0);
        }
    }

    static class HashingExtensions
    {
        public static int ShiftAndWrap(this int value, int positions)
        {
            // For example, 0x80000001 rotated by 1 gives 0x00000003. A count of 0 returns value
            // unchanged, as in the Int64 version.
            positions = positions & 0x1F;
            uint number = unchecked((uint)value);
            uint wrapped = number >> (32 - positions);
            return unchecked((int)((number << positions) | wrapped));
        }
    }
}
