/*
 * Entity with an integer Id, a Guid AssetId and a ReturnDate that may be null.
 */
using System;

namespace ZenlaLix.Dal
{
    public class AssetQuarantine
    {
        public int Id { get; set; }
        public System.Guid AssetId { get; set; }
        public Nullable<System.DateTime> ReturnDate { get; set; }
    }
}
