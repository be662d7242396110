/*
 * Reads a serial device through a send-and-poll dialogue. One "S" is sent first, then a carriage
 * return goes out before each reply is collected. Each reply is built up from input chunks until
 * it ends in CRLF or equals "~". It is then appended to a memory stream and reported to the
 * progress handler. A reply of exactly "~" ends the session. Commands are sent before connect, and
 * both port timeouts are 10 ms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;
using ZenlaLix.Connect.Core.Extensions;
using System.Text;

namespace ZenlaLix.Connect.Core.Devices.Megger
{
    public class Pat4DV : BaseDevice, ISerialDevice
    {
        public override string Id => "MEGGER_PAT4";
        public override string Manufacturer => "Megger";
        public override string Desc => "PAT4";

        public int BaudRate => 9600;

        public int Parity => 0;

        public int ReadTimeout => 10;

        public int WriteTimeout => 10;

        public override IEnumerable<IFormat> Formats => new List<IFormat>() { new Formats.MeggerPat4DVFormat() };

        /// <summary>
        /// Returns the communications interface.
        /// </summary>
        public override CommunicationsInterface CommunicationsInterface => CommunicationsInterface.SERIAL;

        /// <summary>
        /// Gets a value indicating whether DTR is enabled in <see cref="System.IO.Ports.SerialPort"/>
        /// </summary>
        public bool DtrEnable => false;

        public override SendOnDeviceStep SendOnDeviceStep => SendOnDeviceStep.BeforeConnect;

        public Pat4DV(CustomerDeviceSettings settings = null) : base()
        {
        }

        public MemoryStream ReadStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken = default(CancellationToken), EventHandler<StreamReadProgressEventArgs> StreamReadProgressEvent = null)
        {
            MemoryStream responseStream = new MemoryStream();
            // The "S" goes out once, before the loop, and is not repeated for later replies.
            SendS(outputStream);
            string str;
            StringBuilder builder = new StringBuilder();
            do
            {
                // Every pass begins with a carriage return. The builder is then cleared so that
                // str holds only this pass's reply.
                SendCR(outputStream);
                builder.Clear();
                // This loop keeps appending decoded chunks until the text ends with CRLF, is
                // exactly "~", or cancellation is requested. For example, the chunks "A,1" and "2"
                // plus CRLF form the single reply "A,12" plus CRLF.
                do
                {
                    byte[] buffer = inputStream.ReadToEnd();
                    string text = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                    builder.Append(text);
                }
                while (!builder.ToString().EndsWith("\r\n") && (builder.ToString() != "~") && !cancellationToken.IsCancellationRequested);

                str = builder.ToString();
                // The closing "~" reply is also written to the stream, because the write comes
                // before the outer loop tests for it.
                responseStream.WriteBytes(CommonStream.GetBytes(str));
                // The progress count is the byte position in the response stream, not a record
                // count.
                if (StreamReadProgressEvent != null)
                {
                    StreamReadProgressEvent(this, new StreamReadProgressEventArgs
                    {
                        currentCount = responseStream.Position,
                        unit = "Byte"
                    });
                }
            }
            while ((str != "~") && !cancellationToken.IsCancellationRequested);
            // No rewind is done before returning.
            return responseStream;
        }

        /// <summary>
        /// Encodes "S" with CommonStream.GetBytes and writes it to the given stream in a single
        /// Write call.
        /// </summary>
        private void SendS(Stream baseStream)
        {
            byte[] bytes = CommonStream.GetBytes("S");
            baseStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes a single carriage return, encoded the same way as SendS, to the given stream.
        /// </summary>
        private void SendCR(Stream baseStream)
        {
            byte[] bytes = CommonStream.GetBytes("\r");
            baseStream.Write(bytes, 0, bytes.Length);
        }
    }
}
