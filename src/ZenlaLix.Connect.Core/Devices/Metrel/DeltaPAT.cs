/*
 * Reads a BasePAT device at 115200 baud. It first sends two header commands and keeps each raw
 * reply. It then requests results one at a time with SendMR1, numbering from 1. Each result's
 * bytes are gathered until the decoded text ends in "SER\r", then written raw to the stream and
 * reported as progress. A reply that is exactly "SER\r" ends the loop and is itself stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Metrel
{
    public class DeltaPAT : BasePAT
    {
        public override string Id => "METREL_DELTAPAT";
        public override string Desc => "DeltaPAT 3309 BT";
        public override int BaudRate => 115200;

        public DeltaPAT(CustomerDeviceSettings settings = null) : base(settings)
        {
        }

        public override MemoryStream ReadStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken = default, EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null)
        {
            var ms = new MemoryStream();
            SendMWH(outputStream);
            // Each header command gets one ReadToEnd call, and whatever it returns is stored as
            // is, with no terminator check.
            ms.WriteBytes(inputStream.ReadToEnd());

            SendMNU(outputStream);
            ms.WriteBytes(inputStream.ReadToEnd());

            var resultNumber = 1;

            string result;
            do
            {
                var data = new List<byte>();
                SendMR1(resultNumber, outputStream);
                do
                {
                    var bytes = inputStream.ReadToEnd();
                    data.AddRange(bytes);
                    // The whole byte list is decoded again after each chunk. A UTF-8 character
                    // split across two reads is therefore decoded whole once its last byte
                    // arrives.
                    result = System.Text.Encoding.UTF8.GetString(data.ToArray(), 0, data.Count);
                } while (!(result.EndsWith("SER\r") || cancellationToken.IsCancellationRequested));

                // The raw received bytes are stored, not a re-encoded string.
                ms.WriteBytes(data.ToArray());

                // Result numbers rise by one per pass: 1, 2, 3 and so on, until the terminator
                // reply arrives.
                resultNumber++;

                streamReadProgressEvent?.Invoke(this, new StreamReadProgressEventArgs { currentCount = ms.Position, unit = "Byte" });
            } while (result != "SER\r" && !cancellationToken.IsCancellationRequested);

            return ms;
        }
    }
}
