/*
 * Holds a settable integer Id and CustomerId, with no behaviour.
 */
using System;

namespace ZenlaLix.Dal
{
    public class ExportQueue
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
