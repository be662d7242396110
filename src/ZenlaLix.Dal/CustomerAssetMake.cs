/*
 * Holds two settable integers, Id and CustomerId, with no behaviour.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerAssetMake
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
