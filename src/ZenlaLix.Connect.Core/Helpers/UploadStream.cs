/*
 * Serialises a client list to DataContract XML bytes, and compresses or decompresses byte buffers
 * with Ionic.Zlib.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Helpers
{
    public static class UploadStream
    {
        public static Byte[] PrepareXml(IList<Client> list)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var xmlWriter = XmlWriter.Create(memoryStream))
                {
                    // PreserveObjectReferences writes each shared object once with an id, so
                    // shared references and cycles in the hierarchy round-trip.
                    var serializer = new DataContractSerializer(typeof(IList<Client>), new DataContractSerializerSettings() { PreserveObjectReferences = true });
                    serializer.WriteObject(xmlWriter, list);
                }
                memoryStream.Position = 0;
                return memoryStream.ToArray();
            }
        }

        public static byte[] Compress(byte[] inputBuffer)
        {
            return Ionic.Zlib.ZlibStream.CompressBuffer(inputBuffer);
        }

        public static byte[] DeCompress(byte[] zippedBuffer)
        {
            return Ionic.Zlib.ZlibStream.UncompressBuffer(zippedBuffer);
        }
    }
}
