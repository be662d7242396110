/*
 * Carries two settable integers, Id and CustomerId, with no logic.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerCustomField
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
