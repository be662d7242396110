/*
 * An EuropaPlus-based serial device that reuses the base port settings, reader and Settings. It
 * lists one stream format built from those Settings and the name "ClareSC8Format".
 */
using ZenlaLix.Connect.Core.Formats.Seaward;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class ClareSafeCheck8 : EuropaPlus
    {
        public override string Id => "SEAWARD_CLARE_SC8";
        public override string Manufacturer => "Clare";
        public override string Desc => "Safe Check 8";

        public override System.Collections.Generic.IEnumerable<Interfaces.IFormat> Formats => new System.Collections.Generic.List<Interfaces.IFormat> { new SeawardStreamFormat(Settings, "ClareSC8Format") };

        public ClareSafeCheck8(CustomerDeviceSettings settings = null) : base(settings)
        {

        }
    }
}
