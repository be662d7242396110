/*
 * Entity pairing an integer Id with an integer CustomerId, nothing more.
 */
using System;

namespace ZenlaLix.Dal
{
    public class AssetQuarantineReason
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
