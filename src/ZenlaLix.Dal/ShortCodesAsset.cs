/*
 * Holds a settable integer Id and CustomerId, with no logic.
 */
using System;

namespace ZenlaLix.Dal
{
    public class ShortCodesAsset
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
