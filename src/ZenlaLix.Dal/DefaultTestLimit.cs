/*
 * Exposes only a settable integer Id; there is no logic here.
 */
using System;

namespace ZenlaLix.Dal
{
    public class DefaultTestLimit
    {
        public int Id { get; set; }
    }
}
