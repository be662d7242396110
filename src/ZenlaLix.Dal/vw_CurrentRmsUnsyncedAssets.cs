/*
 * Pairs an internal Guid asset key with its CurrentRms stock level, product and inspection ids,
 * plus optional test and sync fields.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_CurrentRmsUnsyncedAssets
    {
        public long Id
        {
            get; set;
        }
        public int CustomerId
        {
            get; set;
        }
        public System.Guid AssetId
        {
            get; set;
        }
        public long CurrentRmsStockLevelId
        {
            get; set;
        }
        public long CurrentRmsProductId
        {
            get; set;
        }
        public long CurrentRmsInspectionId
        {
            get; set;
        }
        /// <summary>
        /// TestId and LatestTestId are separate nullable Guids, and either may be null
        /// independently of the other.
        /// </summary>
        public Nullable<System.Guid> TestId
        {
            get; set;
        }
        public Nullable<System.DateTime> SyncDate
        {
            get; set;
        }
        public Nullable<Guid> LatestTestId
        {
            get; set;
        }
    }
}
