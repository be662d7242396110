/*
 * Entity with an integer Id and an integer CustomerId.
 */
using System;

namespace ZenlaLix.Dal
{
    public class AssetDecommissionReason
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
