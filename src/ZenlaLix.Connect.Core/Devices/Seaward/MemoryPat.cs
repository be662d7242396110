/*
 * A device entry marked with the Obsolete attribute. It parses with a single MemoryPatFormat and
 * takes everything else from BaseDevice. The settings argument is not used.
 */
using System;
using System.Collections.Generic;

using ZenlaLix.Connect.Core.Formats;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    [Obsolete]
    public class MemoryPat : BaseDevice
    {
        public override string Id => "FIRSTSTOPSAFETY_MEMORYPAT";
        public override string Manufacturer => "First Stop Safety";
        public override string Desc => "MemoryPAT";
        public override IEnumerable<IFormat> Formats => new List<IFormat>() { new MemoryPatFormat() };

        public MemoryPat(CustomerDeviceSettings settings = null) : base()
        {
        }
    }
}
