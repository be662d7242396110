/*
 * Reads records from a serial or Bluetooth device one byte at a time, copying every byte into a
 * memory stream. Each record is acknowledged when its 0x03 end byte arrives. The acknowledgement
 * echoes the record's first byte other than 0x02. If the byte before a 0x03 is above 0x80, the
 * read ends. Port timeouts are tolerated until 6000 ms pass with no data. PrimeTest350 reuses all
 * of this.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class PrimeTest300 : BaseDevice, ISerialDevice
    {
        public override string Id => "SEAWARD_PRIMETEST_300";
        public override string Manufacturer => "Seaward";
        public override string Desc => "PrimeTest 300";

        public int BaudRate => 57600;

        public int Parity => 0;

        public int ReadTimeout => 300;

        public int WriteTimeout => 5000;

        /// <summary>
        /// Returns the communications interface.
        /// </summary>
        public override CommunicationsInterface CommunicationsInterface => CommunicationsInterface.SERIAL | CommunicationsInterface.BLUETOOTH;

        /// <summary>
        /// iOS is left out of Platform, unlike the file-based entries that list all three.
        /// </summary>
        public override Platform Platform => Platform.WINDOWS | Platform.ANDROID;

        /// <summary>
        /// Gets a value indicating whether DTR is enabled in <see cref="System.IO.Ports.SerialPort"/>
        /// </summary>
        public bool DtrEnable => false;

        public override SendOnDeviceStep SendOnDeviceStep => SendOnDeviceStep.AfterConnect;

        public override IEnumerable<IFormat> Formats => new List<IFormat> { new SeawardPrimeTest300Format() };

        public PrimeTest300(CustomerDeviceSettings settings = null) : base()
        {

        }



        public MemoryStream ReadStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken = default(CancellationToken), System.EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null)
        {
            // timeout stays null until the first byte arrives. Until then every port timeout is
            // retried, and only cancellation or end of stream stops the wait.
            DateTime? timeout = null;
            int rowsFound = 0;

            // This is the allowed silence after the last byte: a byte received at time t moves the
            // deadline to t plus 6000 ms.
            var msTimeout = 6000;

            byte readByte;
            byte previousByte = 0;
            // A startByte of 0 means the record's key byte has not been seen yet.
            byte startByte = 0;
            var ms = new MemoryStream();
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    int value = inputStream.ReadByte();
                    // A negative value means end of stream. The loop stops and the bytes gathered
                    // so far are returned.
                    if (value < 0)
                        break;
                    readByte = Convert.ToByte(value);
                    // The deadline is refreshed on every byte, not once per record.
                    timeout = DateTime.Now.AddMilliseconds(msTimeout);
                    ms.WriteByte(readByte);
                    // For the bytes 0x02 0x41 … 0x03, the 0x02 is skipped, 0x41 becomes startByte,
                    // and later bytes leave it unchanged. If a 0x03 arrives while startByte is
                    // still 0, that 0x03 becomes the start byte and is echoed in its own
                    // acknowledgement.
                    if (startByte == 0)
                    {
                        if (readByte == 0x02)
                        {
                            // first start found
                            // reset the start byte, will be second start of the row
                        }
                        else
                        {
                            startByte = readByte;
                        }
                    }

                    // The four bytes 0x02, 0x06, startByte, 0x03 go to outputStream for every
                    // record. startByte is then reset, so the next record picks its own key byte.
                    if (readByte == 0x03)
                    {
                        // end of record
                        // send ACK

                        outputStream.Write(new byte[] { 0x2, 0x06, startByte, 0x3 }, 0, 4);
                        startByte = 0;
                        rowsFound++;

                        streamReadProgressEvent?.Invoke(this, new StreamReadProgressEventArgs { currentCount = Convert.ToInt64(rowsFound), unit = "Records" });
                        // previousByte is the byte just before this 0x03. The stop happens only
                        // after the acknowledgement and progress for this record have been sent.
                        if (previousByte > 0x80)
                        {
                            // at end of data.
                            break;
                        }

                    }

                    // This is updated last, so the check above always sees the byte before the
                    // current one.
                    previousByte = readByte;
                }
                catch (IOException)
                {
                    // An IOException or ObjectDisposedException throws away everything read and
                    // returns null, so callers must handle a null stream.
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
                catch (TimeoutException)
                {
                    // Retry while no byte has arrived yet or the deadline is still ahead.
                    // Otherwise a new TimeoutException reporting the 6000 ms limit is raised.
                    if (!(timeout.HasValue && DateTime.Now > timeout.Value))
                    {
                        continue;
                    }

                    throw new TimeoutException("More than " + msTimeout + "ms since data received.");
                }
            }

            // The stream is rewound so the caller can parse from the first byte.
            ms.Position = 0;
            return ms;
        }

    }

    /// <summary>
    /// Uses the same reader, port settings, Bluetooth option and format as PrimeTest300; only Id
    /// and Desc differ.
    /// </summary>
    public class PrimeTest350 : PrimeTest300
    {
        public override string Id => "SEAWARD_PRIMETEST_350";
        public override string Desc => "PrimeTest 350";

        public PrimeTest350(CustomerDeviceSettings settings = null) : base(settings)
        {
        }
    }

}
