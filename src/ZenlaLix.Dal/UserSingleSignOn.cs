/*
 * Carries two settable integers, Id and UserId, and nothing more.
 */
using System;

namespace ZenlaLix.Dal
{
    public class UserSingleSignOn
    {
        public int Id { get; set; }
        public int UserId { get; set; }
    }
}
