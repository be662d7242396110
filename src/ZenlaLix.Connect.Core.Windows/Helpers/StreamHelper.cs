/*
 * Loads a whole file into a byte array sized from the file's length, filling it one byte at a
 * time, so readers can replay saved data.
 */
using System.IO;

namespace ZenlaLix.Connect.Core.Windows.Helpers
{
    public static class StreamHelper
    {
        public static byte[] ReadSource(string file)
        {           
            using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                byte[] bytes = new byte[fileStream.Length];
                for (int index = 0; index < fileStream.Length; ++index)
                    bytes[index] = (byte)fileStream.ReadByte();

                fileStream.Close();
                return bytes;
            }
        }
    }
}
