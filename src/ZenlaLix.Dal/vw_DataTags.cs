/*
 * Defines two tag row shapes for a customer. vw_DataTags carries a tag's full settings: dynamic
 * asset match strings, default retest and inspection periods with unit ids, string-held defaults
 * and counts. vw_DataTags_Full is a slimmer record that adds Depth and Path.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_DataTags
    {
        public Int32 Id { get; set; }
        /// <summary>
        /// A null ParentId marks a tag with no parent.
        /// </summary>
        public Int32? ParentId { get; set; }
        public Int32 CustomerId { get; set; }
        public string Name { get; set; }
        public string Colour { get; set; }
        public string Status { get; set; }
        public string ExtendedStatus { get; set; }
        public string Restrictions { get; set; }
        public string RiskLevel { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// DynamicUseOr is a non-nullable bool, so it reads false when never set.
        /// </summary>
        public bool DynamicUseOr { get; set; }
        public string DynamicAssetId { get; set; }
        public string DynamicAssetDescription { get; set; }
        public string DynamicAssetType { get; set; }
        public string DynamicAssetMake { get; set; }
        public string DynamicAssetModel { get; set; }
        public string DynamicAssetSerialNumber { get; set; }
        /// <summary>
        /// Each period is paired with its own unit id. Both are nullable, so a period can appear
        /// without a unit, or a unit without a period.
        /// </summary>
        public Int32? DefaultRetestPeriod { get; set; }
        public Int32? DefaultRetestPeriodUnitId { get; set; }
        public Int32? DefaultRetestPeriodVisual { get; set; }
        public Int32? DefaultRetestPeriodVisualUnitId { get; set; }
        public Int32? DefaultInspectionPeriod { get; set; }
        public Int32? DefaultInspectionPeriodUnitId { get; set; }
        public string DefaultCustomFieldValues { get; set; }
        public string DefaultInspectionCategoriesJson { get; set; }
        /// <summary>
        /// AssetCount is a string while FileCount is a nullable int, so the two counts must be read
        /// differently.
        /// </summary>
        public string AssetCount { get; set; }
        public Int32? FileCount { get; set; }
    }
    public class vw_DataTags_Full
    {
        /// <summary>
        /// Every field here except CustomerId is nullable, Id included.
        /// </summary>
        public Int32? Id { get; set; }
        public string Name { get; set; }
        public Int32? ParentId { get; set; }
        public Int32? Depth { get; set; }
        public string Path { get; set; }
        public string Status { get; set; }
        public string Restrictions { get; set; }
        public string RiskLevel { get; set; }
        public Int32 CustomerId { get; set; }
    }
}
