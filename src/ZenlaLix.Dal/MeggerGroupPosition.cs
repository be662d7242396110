/*
 * Pairs a GroupName with integer Category and Position values, alongside Id and CustomerId.
 */
using System;

namespace ZenlaLix.Dal
{
    public class MeggerGroupPosition
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string GroupName { get; set; }
        public int Category { get; set; }
        public int Position { get; set; }
    }
}
