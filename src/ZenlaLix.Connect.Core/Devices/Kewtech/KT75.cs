/*
 * A public device model that reuses KewTechBase's serial settings and reader; only its Id and Desc
 * differ.
 */
namespace ZenlaLix.Connect.Core.Devices.Kewtech
{
    public class KT75 : KewTechBase
    {
        public override string Id => "KEWTECH_KT75";
        public override string Desc => "KT75";

        public KT75(CustomerDeviceSettings settings = null) : base(settings)
        {

        }
    }
}
