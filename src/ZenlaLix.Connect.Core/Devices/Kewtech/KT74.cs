/*
 * A device model that takes every serial setting and its stream reading from KewTechBase,
 * overriding only Id and Desc.
 */
namespace ZenlaLix.Connect.Core.Devices.Kewtech
{
    internal class KT74 : KewTechBase
    {
        public override string Id => "KEWTECH_KT74";
        public override string Desc => "KT74";

        public KT74(CustomerDeviceSettings settings = null) : base(settings)
        {

        }
    }
}
