/*
 * Links an integer UserId to client, site and location Guids, any of which may be null.
 */
using System;

namespace ZenlaLix.Dal
{
    public class UserHierarchyAccess
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public Nullable<System.Guid> ClientId { get; set; }
        public Nullable<System.Guid> SiteId { get; set; }
        public Nullable<System.Guid> LocationId { get; set; }
    }
}
