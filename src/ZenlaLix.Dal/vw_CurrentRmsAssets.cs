/*
 * Combines asset names and identifiers with CurrentRms stock level, product, category and
 * inspection ids and descriptions, plus sync fields. It has no logic, and callers read and set the
 * properties directly.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_CurrentRmsAssets
    {
        /// <summary>
        /// The row's own Id is a long and is separate from SystemAssetId, the Guid asset key at the
        /// end.
        /// </summary>
        public long Id
        {
            get; set;
        }
        public int CustomerId
        {
            get; set;
        }
        public String ClientName
        {
            get; set;
        }
        public String SiteName
        {
            get; set;
        }
        public String LocationName
        {
            get; set;
        }
        public String AssetDescription
        {
            get; set;
        }
        public String AssetId
        {
            get; set;
        }
        public String SerialNumber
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
        public String CurrentRmsProductDescription
        {
            get; set;
        }
        /// <summary>
        /// The category id is nullable while the product and inspection ids are not, so a row can
        /// carry a product with no category.
        /// </summary>
        public Nullable<long> CurrentRmsProductCategoryId
        {
            get; set;
        }
        public String CurrentRmsProductCategoryDescription
        {
            get; set;
        }
        public long CurrentRmsInspectionId
        {
            get; set;
        }
        public String CurrentRmsInspectionName
        {
            get; set;
        }
        /// <summary>
        /// CurrentRmsSyncDate, CurrentRmsSyncId and HasData are all nullable, and a null here is
        /// distinct from a false or a zero value.
        /// </summary>
        public Nullable<DateTime> CurrentRmsSyncDate
        {
            get; set;
        }
        public Nullable<long> CurrentRmsSyncId
        {
            get; set;
        }
        public Nullable<Boolean> HasData
        {
            get; set;
        }
        public Guid SystemAssetId
        {
            get; set;
        }
    }
}
