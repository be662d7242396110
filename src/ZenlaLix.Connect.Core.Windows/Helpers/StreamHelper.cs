using System.IO;

namespace ZenlaLix.Connect.Core.Windows.Helpers
{
    public static class StreamHelper
    {
        public static byte[] ReadSource(string file)
        {           
            using (FileStream file1 = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                byte[] bytes = new byte[file1.Length];
                for (int index = 0; (long)index < file1.Length; ++index)
                    bytes[index] = (byte)file1.ReadByte();

                file1.Close();
                return bytes;
            }
        }
    }
}
