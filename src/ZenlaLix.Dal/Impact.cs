/*
 * A bare data class whose only member is an integer Id.
 */
using System;

namespace ZenlaLix.Dal
{
    public class Impact
    {
        public int Id { get; set; }
    }
}
