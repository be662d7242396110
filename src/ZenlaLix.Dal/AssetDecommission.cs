/*
 * Entity with an integer Id and a Guid named AssetId.
 */
using System;

namespace ZenlaLix.Dal
{
    public class AssetDecommission
    {
        public int Id { get; set; }
        public System.Guid AssetId { get; set; }
    }
}
