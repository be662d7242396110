/*
 * Carries two settable integers, Id and CustomerId, and nothing else.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerTestResultGroupsOverride
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
