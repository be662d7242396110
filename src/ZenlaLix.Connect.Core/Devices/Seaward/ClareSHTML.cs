/*
 * An EuropaPlus-based serial device that keeps the base port settings and reader. It replaces the
 * format list with one stream format built from the shared Settings and the name
 * "ClareStmlFormat".
 */
using ZenlaLix.Connect.Core.Formats.Seaward;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class ClareSHTML : EuropaPlus
    {
        public override string Id => "SEAWARD_CLARE_STML";
        public override string Manufacturer => "Clare";
        public override string Desc => "STM/L";

        public override System.Collections.Generic.IEnumerable<Interfaces.IFormat> Formats => new System.Collections.Generic.List<Interfaces.IFormat> { new SeawardStreamFormat(Settings, "ClareStmlFormat") };

        public ClareSHTML(CustomerDeviceSettings settings = null) : base(settings)
        {
        }
    }
}
