/*
 * Holds a settable integer Id and UserId, with no behaviour.
 */
using System;

namespace ZenlaLix.Dal
{
    public class UserPasswordReset
    {
        public int Id { get; set; }
        public int UserId { get; set; }
    }
}
