/*
 * Holds a single settable integer Id, with no behaviour.
 */
using System;

namespace ZenlaLix.Dal
{
    public class IPLockout
    {
        public int Id { get; set; }
    }
}
