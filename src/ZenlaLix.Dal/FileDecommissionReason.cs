/*
 * Exposes a single settable integer Id and nothing else.
 */
using System;

namespace ZenlaLix.Dal
{
    public class FileDecommissionReason
    {
        public int Id { get; set; }
    }
}
