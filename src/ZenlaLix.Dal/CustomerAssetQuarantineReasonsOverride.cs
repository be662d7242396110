/*
 * Carries a settable integer Id and CustomerId, with no logic or checks.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerAssetQuarantineReasonsOverride
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
