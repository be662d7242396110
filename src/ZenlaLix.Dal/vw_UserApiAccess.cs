/*
 * A flat row linking an integer customer id and user id to a Guid API key and a Guid client id.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_UserApiAccess
    {
        public int CustomerId { get; set; }

        public int UserId { get; set; }

        public Guid UserApiKey { get; set; }

        public Guid ClientId { get; set; }
    }
}
