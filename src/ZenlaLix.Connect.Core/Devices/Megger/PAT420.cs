/*
 * A variant of PAT410 that keeps its two formats, upload format and stream sniffing, changing only
 * Id and Desc.
 */
namespace ZenlaLix.Connect.Core.Devices.Megger
{
    public class PAT420 : PAT410
    {
        public override string Id => "MEGGER_PAT420";
        public override string Desc => "PAT420";

        public PAT420(CustomerDeviceSettings settings = null) : base(settings)
        {
        }
    }
}
