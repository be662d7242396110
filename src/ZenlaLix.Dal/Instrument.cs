/*
 * Holds integer Id and CustomerId plus a UserId that may be null.
 */
using System;

namespace ZenlaLix.Dal
{
    public class Instrument
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public Nullable<int> UserId { get; set; }
    }
}
