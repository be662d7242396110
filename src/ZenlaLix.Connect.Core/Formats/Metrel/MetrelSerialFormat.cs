using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ZenlaLix.Connect.Core.Interfaces;
using static ZenlaLix.Connect.Core.Formats.Metrel.Metrel;

namespace ZenlaLix.Connect.Core.Formats.Metrel
{
    /// <summary>
    /// What DeltaPAT/GammaPAT send on their serial port: the same text records as a .padfx's rawInstrumentData_N.txt,
    /// unzipped, with lines ending "\r".
    /// </summary>
    public class MetrelSerialFormat : MetrelBaseFormat, IFormat
    {
        /// <summary>
        /// Round-trips through ConfigureFromFingerprint. The device name is everything after the
        /// colon, so it may itself contain colons.
        /// </summary>
        public string Fingerprint => "MetrelSerialFormat:" + DeviceNameDefault;

        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public MetrelSerialFormat()
        {
        }

        public MetrelSerialFormat(string deviceNameDefault)
        {
            DeviceNameDefault = deviceNameDefault;
        }

        public void ConfigureFromFingerprint(string fingerprint)
        {
            // The greedy capture takes the rest of the string, so an empty device name still
            // matches.
            var m = Regex.Match(fingerprint, @"MetrelSerialFormat:(?<DeviceNameDefault>.*)");

            if (!m.Success)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));

            DeviceNameDefault = m.Groups["DeviceNameDefault"].Value;
        }

        protected override TextStreamType StreamType => TextStreamType.FromSerial;

        protected override IList<MemoryStream> TryExtract(MemoryStream memoryStream, out IList<Attachment> attachments)
        {
            // Serial data arrives unzipped, so the stream is passed on unchanged as the only text
            // stream, and there are never any attachments.
            attachments = new List<Attachment>();
            return new List<MemoryStream> { memoryStream };
        }
    }
}
