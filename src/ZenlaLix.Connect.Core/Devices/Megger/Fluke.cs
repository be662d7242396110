/*
 * A device entry with no serial reader of its own. It names one parse format, FlukeFormat, and
 * combines the Windows, Android and iOS flags for Platform. The settings argument is not used.
 */
using System.Collections.Generic;

using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Megger
{
    public class Fluke : BaseDevice
    {
        public override string Id => "FLUKE";
        public override string Manufacturer => "Fluke";
        public override string Desc => "(All)";
        public override IEnumerable<IFormat> Formats => new List<IFormat>() { new Formats.FlukeFormat() };
        public override Platform Platform => Platform.WINDOWS | Platform.ANDROID | Platform.IOS;

        public Fluke(CustomerDeviceSettings settings = null) : base()
        {
            
        }
    }
}
