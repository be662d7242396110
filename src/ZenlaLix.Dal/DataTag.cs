/*
 * A customer's data tag that forms a tree: ParentId and DataTag1 point to the parent, and
 * DataTags1 holds the children. It also stores default retest, visual, inspection and custom-field
 * values, plus Dynamic* text criteria. IsDynamic reports whether any of those criteria is filled
 * in. All three collections start empty.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    using System;
    using System.Collections.Generic;
    
    public class DataTag : IBaseClass
    {
        public DataTag()
        {
            this.DataTags1 = new HashSet<DataTag>();
            this.Assets = new HashSet<Asset>();
            this.Files = new HashSet< File>();
        }
    
        public int Id { get; set; }
        /// <summary>
        /// A null ParentId leaves the tag without a parent, at the top of the tree.
        /// </summary>
        public Nullable<int> ParentId { get; set; }
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string ExtendedStatus { get; set; }
        public string Restrictions { get; set; }
        public string RiskLevel { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// A stored flag next to the Dynamic* fields; IsDynamic does not read it.
        /// </summary>
        public bool DynamicUseOr { get; set; }
        public string DynamicAssetId { get; set; }
        public string DynamicAssetDescription { get; set; }
        public string DynamicAssetType { get; set; }
        public string DynamicAssetMake { get; set; }
        public string DynamicAssetModel { get; set; }
        public string DynamicAssetSerialNumber { get; set; }
        public string Colour { get; set; }
        public Nullable<int> DefaultRetestPeriod { get; set; }
        public Nullable<int> DefaultRetestPeriodUnitId { get; set; }
        public Nullable<int> DefaultRetestPeriodVisual { get; set; }
        public Nullable<int> DefaultRetestPeriodVisualUnitId { get; set; }
        public string DefaultCustomFieldValues { get; set; }
        public Nullable<int> DefaultInspectionPeriod { get; set; }
        public Nullable<int> DefaultInspectionPeriodUnitId { get; set; }
        /// <summary>
        /// Kept as a raw JSON string; nothing here parses or checks it.
        /// </summary>
        public string DefaultInspectionCategoriesJson { get; set; }
    
        /// <summary>
        /// Child tags; DataTag1 below is the parent.
        /// </summary>
        public virtual ICollection<DataTag> DataTags1 { get; set; }
        public virtual DataTag DataTag1 { get; set; }
        public virtual ICollection<Asset> Assets { get; set; }
        public virtual ICollection< File> Files { get; set; }

        /// <summary>
        /// True when at least one of the six Dynamic* strings is neither null nor empty. For
        /// example, setting only DynamicAssetMake to "X" gives true, and all six null or "" gives
        /// false. A value of " " counts as set because IsNullOrEmpty does not trim.
        /// </summary>
        public bool IsDynamic
        {
            get
            {
                return !(string.IsNullOrEmpty(DynamicAssetDescription) &&
                    string.IsNullOrEmpty(DynamicAssetId) &&
                    string.IsNullOrEmpty(DynamicAssetType) &&
                    string.IsNullOrEmpty(DynamicAssetMake) &&
                    string.IsNullOrEmpty(DynamicAssetModel) &&
                    string.IsNullOrEmpty(DynamicAssetSerialNumber));
            }
        }
    }

}
