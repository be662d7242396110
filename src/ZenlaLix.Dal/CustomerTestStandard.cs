/*
 * Holds an integer Id and CustomerId, both settable, without further behaviour.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerTestStandard
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
