/*
 * Exposes one settable integer, Id, and no logic.
 */
using System;

namespace ZenlaLix.Dal
{
    public class HireHopJobQueue
    {
        public int Id { get; set; }
    }
}
