/*
 * A serial device set to 9600 baud, parity 0, DTR off and sending after connect. Reading is handed
 * entirely to BaseReader with the input stream, token and progress handler, so the output stream
 * is never written. Its one stream format is built from a Settings object that the constructor
 * makes from the customer's comment mapping. Several subclasses keep this reader and replace only
 * Formats, Id, Desc and, for some, Manufacturer.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;

using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class EuropaPlus : BaseDevice, ISerialDevice
    {
        public override string Id => "SEAWARD_EUROPA_PLUS";
        public override string Manufacturer => "Seaward";
        public override string Desc => "Europa Plus";
        public int BaudRate => 9600;
        public int Parity => 0;
        public int ReadTimeout => 300;
        public int WriteTimeout => 5000;
        /// <summary>
        /// A new format is created on each access, so it always uses the current Settings.
        /// </summary>
        public override IEnumerable<IFormat> Formats => new List<IFormat> { new SeawardStreamFormat(Settings, "EuropaPlusFormat") };

        /// <summary>
        /// Returns the communications interface.
        /// </summary>
        public override CommunicationsInterface CommunicationsInterface => CommunicationsInterface.SERIAL;

        /// <summary>
        /// Gets a value indicating whether DTR is enabled in <see cref="System.IO.Ports.SerialPort"/>
        /// </summary>
        public bool DtrEnable => false;

        public override SendOnDeviceStep SendOnDeviceStep => SendOnDeviceStep.AfterConnect;

        public SeawardBaseFormatSettings Settings { get; private set; }

        public EuropaPlus(CustomerDeviceSettings settings = null) : base()
        {
            // Both flags are false here, while SupernovaXE passes true for the second. With no
            // customer settings, the mapping argument is null.
            Settings = new SeawardBaseFormatSettings(false, false, settings?.SeawardCommentMapping);
        }

        /// <summary>
        /// Only the input stream, token and progress handler reach BaseReader.
        /// </summary>
        public MemoryStream ReadStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken = default(CancellationToken), System.EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null) => new BaseReader().ReadStream(inputStream, cancellationToken, streamReadProgressEvent);
    }
}
