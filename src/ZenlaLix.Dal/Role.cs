/*
 * A bare data class whose only member is an integer Id.
 */
using System;

namespace ZenlaLix.Dal
{
    public class Role
    {
        public int Id { get; set; }
    }
}
