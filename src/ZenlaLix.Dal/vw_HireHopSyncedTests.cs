/*
 * One HireHop sync record keyed by a long Id, holding the internal asset Guid, barcode, test date,
 * sync status text and code.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_HireHopSyncedTests
    {
        public long Id { get; set; }
        public Int32 CustomerId { get; set; }
        public Guid InternalAssetId { get; set; }
        public string Barcode { get; set; }
        public DateTime TestDate { get; set; }
        public string SyncStatus { get; set; }
        public string SyncStatusCode { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
