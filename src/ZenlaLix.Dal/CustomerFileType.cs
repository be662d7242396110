/*
 * Holds an integer Id and CustomerId, each freely settable, nothing more.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerFileType
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
