/*
 * An Apollo subclass that keeps its formats, upload format and GAR/TAR detection, forwarding the
 * customer settings to the base constructor.
 */
using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class PrimeTestPro : Apollo
    {
        public override string Id => "SEAWARD_PRO";
        public override string Desc => "PrimeTest Pro";

        public PrimeTestPro(CustomerDeviceSettings settings = null) : base(settings)
        {
        }
    }
}
