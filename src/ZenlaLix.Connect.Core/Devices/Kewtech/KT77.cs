/*
 * A device model on KewTechBase that supplies its own Id and Desc. It also overrides the
 * communications interface with SERIAL, the same value the base returns.
 */
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Kewtech
{
    internal class KT77 : KewTechBase
    {
        public override string Id => "KEWTECH_KT77";
        public override string Desc => "KT77";

        public override CommunicationsInterface CommunicationsInterface => CommunicationsInterface.SERIAL;

        public KT77(CustomerDeviceSettings settings = null) : base(settings)
        {
        }
    }
}
