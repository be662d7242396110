/*
 * Exposes a single settable integer, Id, and does nothing else.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerCodeScanningFormat
    {
        public int Id { get; set; }
    }
}
