/*
 * A file-based device entry with one format, SeawardPrimeTest250Format, created without any
 * settings. The Settings property has a private setter and nothing here assigns it, so it stays
 * null. The constructor argument is not used.
 */
using System.Collections.Generic;

using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;
using ZenlaLix.Connect.Core.Interfaces;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class PrimeTest250 : BaseDevice
    {
        public override string Id => "SEAWARD_PRIMETEST_250";
        public override string Manufacturer => "Seaward";
        public override string Desc => "PrimeTest 250 / PAC3760DL";

        public override IEnumerable<IFormat> Formats => new List<IFormat> { new SeawardPrimeTest250Format() };

        public SeawardBaseFormatSettings Settings { get; private set; }

        public PrimeTest250(CustomerDeviceSettings settings = null) : base()
        {

        }
    }
}
