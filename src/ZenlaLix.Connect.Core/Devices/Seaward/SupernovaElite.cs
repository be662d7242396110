/*
 * An EuropaPlus-based serial device that keeps the base port settings, reader and Settings. It
 * overrides Formats with one stream format named "SupernovaEliteFormat".
 */
using ZenlaLix.Connect.Core.Formats.Seaward;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class SupernovaElite : EuropaPlus
    {
        public override string Id => "SEAWARD_SUPERNOVA_ELITE";
        public override string Manufacturer => "Seaward";
        public override string Desc => "Supernova Elite";

        public override System.Collections.Generic.IEnumerable<Interfaces.IFormat> Formats => new System.Collections.Generic.List<Interfaces.IFormat> { new SeawardStreamFormat(Settings, "SupernovaEliteFormat") };

        public SupernovaElite(CustomerDeviceSettings settings = null) : base(settings)
        {

        }
    }
}
