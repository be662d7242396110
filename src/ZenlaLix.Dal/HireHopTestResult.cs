/*
 * Carries a single settable integer Id and nothing more.
 */
using System;

namespace ZenlaLix.Dal
{
    public class HireHopTestResult
    {
        public int Id { get; set; }
    }
}
