/*
 * Uses the same dialogue as DeltaPAT, but at 230400 baud. Two header commands are sent and their
 * raw replies stored. Results are then requested with SendMR1 from number 1 until a reply is
 * exactly "SER\r". This class differs in how replies are kept: each chunk is decoded on its own
 * and appended to a StringBuilder. The finished text is re-encoded with CommonStream.GetBytes
 * before storage, and progress reports the stream's byte position after each result.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Metrel
{
    public class GammaPAT : BasePAT
    {
        public override string Id => "METREL_GAMMAPAT";
        public override string Desc => "GammaPAT";
        public override int BaudRate => 230400;

        public GammaPAT(CustomerDeviceSettings settings = null) : base(settings)
        {
        }

        public override MemoryStream ReadStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken = default, EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null)
        {
            var ms = new MemoryStream();
            SendMWH(outputStream);
            ms.WriteBytes(inputStream.ReadToEnd());

            SendMNU(outputStream);
            ms.WriteBytes(inputStream.ReadToEnd());

            var resultNumber = 1;

            StringBuilder data;
            // A fresh builder per result keeps the terminator test on this reply alone. The final
            // "SER\r" reply is also written before the loop ends.
            do
            {
                data = new StringBuilder();
                SendMR1(resultNumber, outputStream);
                do
                {
                    var bytes = inputStream.ReadToEnd();
                    // Only this chunk's bytes are decoded here, not the whole reply so far.
                    var resultString = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    data.Append(resultString);
                } while (!(data.ToString().EndsWith("SER\r") || cancellationToken.IsCancellationRequested));

                // The accumulated text, not the raw received bytes, is encoded and written.
                ms.WriteBytes(CommonStream.GetBytes(data.ToString()));

                resultNumber++;

                streamReadProgressEvent?.Invoke(this, new StreamReadProgressEventArgs { currentCount = ms.Position, unit = "Byte" });
            } while (data.ToString() != "SER\r" && !cancellationToken.IsCancellationRequested);

            return ms;
        }
    }
}
