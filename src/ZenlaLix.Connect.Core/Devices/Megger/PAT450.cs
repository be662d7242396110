/*
 * An internal variant of PAT410 with the same formats and format detection; only Id and Desc are
 * different.
 */
namespace ZenlaLix.Connect.Core.Devices.Megger
{
    internal class PAT450 : PAT410
    {
        public override string Id => "MEGGER_PAT450";
        public override string Desc => "PAT450";

        public PAT450(CustomerDeviceSettings settings = null) : base(settings)
        {

        }
    }
}
