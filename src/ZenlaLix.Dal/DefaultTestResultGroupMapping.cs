/*
 * Carries one settable integer Id and nothing else.
 */
using System;

namespace ZenlaLix.Dal
{
    public class DefaultTestResultGroupMapping
    {
        public int Id { get; set; }
    }
}
