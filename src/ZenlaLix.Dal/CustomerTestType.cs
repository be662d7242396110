/*
 * Carries a settable integer Id and CustomerId; no methods or checks.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerTestType
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
