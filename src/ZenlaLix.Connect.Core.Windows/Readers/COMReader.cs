/*
 * Reads one data stream from a serial device. The constructor configures the port from the
 * device's serial settings. ReadStreamAsync applies timeouts and DTR, and opens the port only if
 * Open has not already done so. It then hands the port's base stream to the device, rewinds the
 * result, raises the completion event and closes the port.
 */
using NLog;

using ZenlaLix.Connect.Core.Interfaces;

using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace ZenlaLix.Connect.Core.Windows.Readers
{
    public class COMReader : IReader
    {
        private readonly IDevice device;
        private readonly SerialPort serialPort;
        private MemoryStream deviceStream;
        public MemoryStream DeviceStream => deviceStream;

        public event EventHandler<StreamReadProgressEventArgs> StreamReadProgressEvent;
        /// <summary>
        /// Parse progress is never raised here; subscriptions are accepted and discarded.
        /// </summary>
        public event EventHandler<StreamParseProgressEventArgs> StreamParseProgressEvent
        {
            add { }
            remove { }
        }
        public event EventHandler StreamReadCompletedEvent;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public COMReader(IDevice device, string comPort, int? overrideDeviceDefaultBaudRate = null)
        {
            this.device = device;
            serialPort = new SerialPort();
            // The device's default baud rate is used unless an override is given, and the device's
            // parity value is cast directly to the Parity enum.
            serialPort.SetUp(comPort, overrideDeviceDefaultBaudRate ?? ((ISerialDevice)device).BaudRate, (Parity)((ISerialDevice)device).Parity);
        }
        public void Open()
        {
            serialPort.Open();
        }

        public void Close()
        {
            serialPort.CloseSerialPort();
        }

        public void ReadStreamAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            serialPort.ReadTimeout = ((ISerialDevice)device).ReadTimeout;
            serialPort.WriteTimeout = ((ISerialDevice)device).WriteTimeout;

            if (((ISerialDevice)device).DtrEnable)
                serialPort.DtrEnable = true;

            if (!serialPort.IsOpen)
            {
                // serialPort may had already been opened to send a device command
                // so check if it is not open then open it
                serialPort.Open();
                logger.Info("Waiting for COM port to be opened...");
                // Spins until the port reports open or cancellation is requested.
                while (!serialPort.IsOpen && !cancellationToken.IsCancellationRequested) { }
            }

            logger.Info("COM port is open.");
            logger.Info("Waiting for user to send stream.");
            // The same base stream is passed as both input and output, and progress reports go to
            // this reader's subscribers.
            deviceStream = ((ISerialDevice)device).ReadStream(serialPort.BaseStream, serialPort.BaseStream
                                                             , cancellationToken
                                                             , StreamReadProgressEvent
                    );
            if (deviceStream != null)
            {
                // reset stream
                deviceStream.Position = 0;

                EventHandler handler = this.StreamReadCompletedEvent;
                // Completion is not reported when the read was cancelled, or when it returned no
                // stream.
                if (handler != null && !cancellationToken.IsCancellationRequested)
                    handler(this, EventArgs.Empty);
            }
            serialPort.CloseSerialPort();
        }
    }
}
