/*
 * Shared base for a family of serial device models. It fixes the port parameters: 9600 baud,
 * parity 0, 300 ms read and 5000 ms write timeouts, and DTR on. It also declares a single parse
 * format and asks for sending after connect. Reading is handed entirely to BaseReader, which
 * receives only the input stream, the cancellation token and the progress handler, so the output
 * stream goes unused here. Subclasses add only Id and Desc.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;

using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Kewtech
{
    public abstract class KewTechBase : BaseDevice, ISerialDevice
    {
        public override string Manufacturer => "Kewtech";

        public int BaudRate => 9600;

        public int Parity => 0;

        public int ReadTimeout => 300;

        public int WriteTimeout => 5000;

        /// <summary>
        /// Supported format(s).
        /// </summary>
        public override IEnumerable<IFormat> Formats => new List<IFormat> { new Formats.KewTechFormat() };

        /// <summary>
        /// Returns the communications interface.
        /// </summary>
        public override CommunicationsInterface CommunicationsInterface => CommunicationsInterface.SERIAL;

        /// <summary>
        /// Gets a value indicating whether DTR is enabled in <see cref="System.IO.Ports.SerialPort"/>
        /// </summary>
        public bool DtrEnable => true;

        public override SendOnDeviceStep SendOnDeviceStep => SendOnDeviceStep.AfterConnect;

        /// <summary>
        /// The settings argument is accepted so subclasses can forward it, but nothing from it
        /// reaches BaseDevice or any property here.
        /// </summary>
        public KewTechBase(CustomerDeviceSettings settings = null) : base()
        {

        }

        public MemoryStream ReadStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken = default(CancellationToken), System.EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null) => new BaseReader().ReadStream(inputStream, cancellationToken, streamReadProgressEvent);
    }
}
