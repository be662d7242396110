/*
 * Holds a single settable integer Id and nothing more.
 */
using System;

namespace ZenlaLix.Dal
{
    public class DataTagStatu
    {
        public int Id { get; set; }
    }
}
