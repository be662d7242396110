/*
 * A device entry offering three parse formats, all built from one shared Settings object, and
 * uploading through the GAR format. The constructor builds Settings from the customer's comment
 * mapping, which is null when no settings are given. GetFormat uses IsGar to choose between the
 * GAR and TAR parsers. Subclasses may replace Settings, which is why its setter is protected.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class Apollo : BaseDevice
    {
        public override string Id => "SEAWARD_APOLLO";
        public override string Manufacturer => "Seaward";
        public override string Desc => "Apollo 400/500/600/400+/500+/600+";
        public override IEnumerable<IFormat> Formats => new List<IFormat> { new SeawardGarFormat(Settings), new SeawardTarFormat(Settings), new SeawardGarFormatNoExtension(Settings) };
        /// <summary>
        /// First returns the earliest list entry that is a SeawardGarFormat, which is the instance
        /// listed first.
        /// </summary>
        public override IWritableFormat UploadFormat => Formats.OfType<SeawardGarFormat>().First();
        public Formats.Seaward.Shared.SeawardBaseFormatSettings Settings { get; protected set; }

        public Apollo(CustomerDeviceSettings settings = null) : base()
        {
            Settings = new Formats.Seaward.Shared.SeawardBaseFormatSettings(false, false, settings?.SeawardCommentMapping);
        }

        public override IFormat GetFormat(Stream stream)
        {
            // Streams not recognised as GAR go to the TAR format. Single throws if the list ever
            // holds more than one SeawardTarFormat.
            return stream.IsGar() ? Formats.First(f => (f is SeawardGarFormat)) : Formats.Single(f => (f is SeawardTarFormat));
        }
    }
}
