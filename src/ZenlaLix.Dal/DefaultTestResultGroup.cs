/*
 * Holds a settable integer Id and CustomerId, and has no logic.
 */
using System;

namespace ZenlaLix.Dal
{
    public class DefaultTestResultGroup
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
