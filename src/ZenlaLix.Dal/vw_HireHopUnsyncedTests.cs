/*
 * One unsynced test row with its Guid Id, the internal asset key, the text AssetId and a pass
 * flag.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_HireHopUnsyncedTests
    {
        public Guid Id { get; set; }
        public Int32 CustomerId { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime TestDate { get; set; }
        public Guid InternalAssetId { get; set; }
        public string AssetId { get; set; }
        /// <summary>
        /// HireHopAssetId is a nullable long, so a test may have no matching HireHop asset.
        /// </summary>
        public long? HireHopAssetId { get; set; }
        public bool TestStatus { get; set; }
        public string Name { get; set; }
    }
}
