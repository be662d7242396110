/*
 * Stores one customer's total stored bytes as a nullable long.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_FileStorage
    {
        public Int32 CustomerId { get; set; }
        public long? TotalBytes { get; set; }
    }
}
