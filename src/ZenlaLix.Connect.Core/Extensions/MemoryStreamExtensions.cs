/*
 * Writes a whole byte array to a memory stream at its current position.
 */
using System.IO;

namespace ZenlaLix.Connect.Core.Extensions
{
    public static class MemoryStreamExtensions
    {
        public static void WriteBytes(this MemoryStream ms, byte[] bytes)
        {
            ms.Write(bytes, 0, bytes.Length);
        }
    }
}
