/*
 * A plain holder of an integer Id and CustomerId, with no logic.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerTestProcedure
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
