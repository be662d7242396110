/*
 * Holds an integer Id and a StatusId kept as a string, not a number.
 */
using System;

namespace ZenlaLix.Dal
{
    public class DefaultTestType
    {
        public int Id { get; set; }
        public string StatusId { get; set; }
    }
}
