/*
 * Holds Id and CustomerId as integers and a UserId that may be null.
 */
using System;

namespace ZenlaLix.Dal
{
    public class ImportHistory
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public Nullable<int> UserId { get; set; }
    }
}
