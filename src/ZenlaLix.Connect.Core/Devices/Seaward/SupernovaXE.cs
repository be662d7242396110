/*
 * A serial device at 9600 baud with DTR off that sends after connect. Reading is delegated to
 * BaseReader, so the output stream is not used. Its single SeawardStreamFormat is built from
 * Settings with no name argument. Unlike EuropaPlus, it sets the second settings flag to true and
 * supplies its own comment mapping when the customer has none.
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
    public class SupernovaXE : BaseDevice, ISerialDevice
    {
        public override string Id => "SEAWARD_SUPERNOVA_XE";
        public override string Manufacturer => "Seaward";
        public override string Desc => "Supernova XE";

        public int BaudRate => 9600;

        public int Parity => 0;

        public int ReadTimeout => 300;

        public int WriteTimeout => 5000;

        /// <summary>
        /// Supported format(s).
        /// </summary>
        public override IEnumerable<IFormat> Formats => new List<IFormat> { new SeawardStreamFormat(Settings) };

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

        public SupernovaXE(CustomerDeviceSettings settings = null) : base()
        {
            // The default mapping takes make from comment 0, model from 1, visual inspection from
            // 2 and type from 3, and maps no serial number. A customer mapping replaces this
            // object whole rather than field by field.
            Settings = new SeawardBaseFormatSettings(
                false,
                true,
                settings?.SeawardCommentMapping ?? new SeawardCommentMappingSettings(
                    applianceMakeComment: 0,
                    applianceModelComment: 1,
                    applianceSerialNumberComment: null,
                    applianceTypeComment: 3,
                    randomComment: null,
                    randomFixedComment: null,
                    visualInspectionComment: 2
                )
            );
        }

        /// <summary>
        /// BaseReader gets only the input stream, token and handler, so this reader sends nothing
        /// to the device.
        /// </summary>
        public MemoryStream ReadStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken = default(CancellationToken), System.EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null) => new BaseReader().ReadStream(inputStream, cancellationToken, streamReadProgressEvent);
    }
}
