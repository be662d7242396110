/*
 * Exposes one settable integer, Id, and has no other members.
 */
using System;

namespace ZenlaLix.Dal
{
    public class DataTagExtendedStatu
    {
        public int Id { get; set; }
    }
}
