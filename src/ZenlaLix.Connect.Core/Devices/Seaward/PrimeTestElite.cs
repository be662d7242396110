/*
 * An Apollo subclass that inherits the three formats, GAR upload and GAR/TAR detection, and passes
 * customer settings on so the comment mapping applies.
 */
using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class PrimeTestElite : Apollo
    {
        public override string Id => "SEAWARD_ELITE";
        public override string Desc => "PrimeTest Elite";

        public PrimeTestElite(CustomerDeviceSettings settings = null) : base(settings)
        {

        }
    }
}
