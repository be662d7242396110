/*
 * Flattened asset row that adds the client and site ids, a type name, period text, last and next
 * test and inspection dates and results, and a repair count. It does not implement IBaseClass and
 * carries only a nullable ModifiedDate.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_AssetsDetailed
    {
        /// <summary>
        /// Text versions of the periods; the numeric periods and unit ids appear separately below.
        /// </summary>
        public string RetestPeriodText { get; set; }
        public string InspectionPeriodText { get; set; }
        public System.Guid Id { get; set; }
        public int CustomerId { get; set; }
        public System.Guid ClientId { get; set; }
        public System.Guid SiteId { get; set; }
        public System.Guid LocationId { get; set; }
        public string Description { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public Nullable<int> TypeId { get; set; }
        public string Type { get; set; }
        public string AssetId { get; set; }
        /// <summary>
        /// Every derived date, result and count is nullable, so an asset with no tests or
        /// inspections can still produce a row.
        /// </summary>
        public Nullable<System.DateTime> LastTest { get; set; }
        public Nullable<System.DateTime> NextTest { get; set; }
        public string LastTestResult { get; set; }
        public Nullable<int> RepairsCount { get; set; }
        public Nullable<int> RetestPeriod { get; set; }
        public Nullable<int> RetestPeriodUnitId { get; set; }
        public Nullable<int> RetestPeriodVisual { get; set; }
        public Nullable<int> RetestPeriodVisualUnitId { get; set; }
        public Nullable<int> InspectionPeriod { get; set; }
        public Nullable<int> InspectionPeriodUnitId { get; set; }
        public Nullable<System.DateTime> LastInspection { get; set; }
        public Nullable<System.DateTime> NextInspection { get; set; }
        public string LastInspectionResult { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public string SortOrder { get; set; }
    }
}
