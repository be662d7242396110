/*
 * Carries only an integer Id; it has no methods.
 */
using System;

namespace ZenlaLix.Dal
{
    public class GaClientLog
    {
        public int Id { get; set; }
    }
}
