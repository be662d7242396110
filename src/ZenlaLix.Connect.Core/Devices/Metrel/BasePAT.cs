/*
 * Serves as the base for Metrel PAT testers on a serial link: it fixes the port settings, offers
 * three formats and picks one for received data by content. Subclasses supply the baud rate and
 * ReadStream, building their exchange from the protected send helpers, which write CR LF
 * terminated commands to the stream. GetFormat treats anything but a zip held in a MemoryStream as
 * serial text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Formats.Metrel;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;
using ZenlaLix.Dal.Models;

namespace ZenlaLix.Connect.Core.Devices.Metrel
{
    public abstract class BasePAT : BaseDevice, ISerialDevice
    {
        public override string Manufacturer => "Metrel";

        public abstract int BaudRate { get; }

        public int Parity => 0;

        public int ReadTimeout => 10;

        public int WriteTimeout => 300;

        /// <summary>
        /// Each read builds new format instances, so UploadFormat and GetFormat return fresh
        /// objects rather than shared ones.
        /// </summary>
        public override IEnumerable<IFormat> Formats => new IFormat[]
        {
            new MetrelPadfxFormat(Desc),
            new MetrelPadfxESManagerFormat(),
            new MetrelSerialFormat(Desc)
        };

        /// <summary>
        /// Single throws if Formats ever held no MetrelPadfxFormat or more than one.
        /// </summary>
        public override IWritableFormat UploadFormat => Formats.OfType<MetrelPadfxFormat>().Single();

        /// <summary>
        /// A download is text; an export is a zip: ES Manager's (and what UploadFormat writes) holds a .padf database,
        /// the tester's own its rawInstrumentData_N.txt files.
        /// </summary>
        public override IFormat GetFormat(Stream stream)
        {
            if (!(stream is MemoryStream memoryStream && memoryStream.IsZip()))
                return Formats.OfType<MetrelSerialFormat>().Single();

            bool holdsPadf;
            // IsStreamOwner = false keeps the stream open after the ZipFile is disposed, so it can
            // still be handed to the chosen format.
            using (var zip = new ZipFile(stream) { IsStreamOwner = false })
                holdsPadf = zip.Cast<ZipEntry>().Any(e => e.Name.EndsWith(".padf"));
            // Reading the zip directory moves the position, so this rewind lets the format read
            // from the start.
            stream.Position = 0;
            return holdsPadf ? Formats.OfType<MetrelPadfxESManagerFormat>().Single() : Formats.OfType<MetrelPadfxFormat>().Single();
        }

        public override CommunicationsInterface CommunicationsInterface => CommunicationsInterface.SERIAL;

        public bool DtrEnable => false;

        protected BasePAT(CustomerDeviceSettings settings = null) : base()
        {
        }

        public abstract MemoryStream ReadStream(Stream inputStream, Stream outputStream,
            System.Threading.CancellationToken cancellationToken = default,
            EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null);

        protected static void SendMWH(Stream baseStream)
        {
            SendBytes(baseStream, "MWH\r\n".GetBytes());
        }

        protected static void SendMNU(Stream baseStream)
        {
            SendBytes(baseStream, "MNU\r\n".GetBytes());
        }

        protected static void SendMR1(int number, Stream baseStream)
        {
            // For number 3 this sends "MR1;3\r\n".
            SendBytes(baseStream, $"MR1;{number}\r\n".GetBytes());
        }

        protected static void SendBytes(Stream baseStream, byte[] bytes)
        {
            baseStream.Write(bytes, 0, bytes.Length);
        }
    }
}
