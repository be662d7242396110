/*
 * Links one asset, by its Guid, to external records identified by long ids: a stock level, a
 * product, an inspection and an optional product category. Each linked id is stored next to its
 * description or name. Only the category id can be null, so a row can lack a category but always
 * has values for the other ids.
 */
using System;

namespace ZenlaLix.Dal
{
    using System;
    
    public class CurrentRmsStockLevel : IBaseClass
    {
        public long Id { get; set; }
        public int CustomerId { get; set; }
        public System.Guid AssetId { get; set; }
        public long CurrentRmsStockLevelId { get; set; }
        public long CurrentRmsProductId { get; set; }
        public string CurrentRmsProductDescription { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public long CurrentRmsInspectionId { get; set; }
        public string CurrentRmsInspectionName { get; set; }
        public Nullable<long> CurrentRmsProductCategoryId { get; set; }
        public string CurrentRmsProductCategoryDescription { get; set; }
    }

}
