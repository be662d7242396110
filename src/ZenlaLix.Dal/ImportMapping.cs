/*
 * Pairs an integer Id with a Guid AssetId; there is no behaviour.
 */
using System;

namespace ZenlaLix.Dal
{
    public class ImportMapping
    {
        public int Id { get; set; }
        public System.Guid AssetId { get; set; }
    }
}
