/*
 * A flat row with no logic for one asset under its client, site and location. It holds the asset's
 * identity fields and summaries of its last and next tests and inspections. It is keyed by an
 * integer CustomerId rather than the MasterCustomerId used by the other export rows in this group.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_TestTagView_Export_Assets
    {
        public int CustomerId { get; set; }

        public Guid ClientId { get; set; }

        public string Client { get; set; }

        public Guid SiteId { get; set; }

        public string Site { get; set; }

        public Guid LocationId { get; set; }

        public string Location { get; set; }

        public string AssetId { get; set; }

        public string AssetDescription { get; set; }

        public string AssetSerialNumber { get; set; }

        public string AssetMake { get; set; }

        public string AssetModel { get; set; }

        /// <summary>
        /// All custom field values arrive as a single string, so any structure inside it is left to
        /// the caller.
        /// </summary>
        public string AssetCustomFieldValues { get; set; }

        public DateTime? LastTest { get; set; }

        public string RetestPeriod { get; set; }

        public DateTime? NextTest { get; set; }

        public int? RepairsCount { get; set; }

        public string LastTestResult { get; set; }

        public DateTime? LastInspection { get; set; }

        /// <summary>
        /// InspectionPeriod and InspectionPeriodUnitId are separate nullable integers, while
        /// RetestPeriod is a single string.
        /// </summary>
        public int? InspectionPeriod { get; set; }

        public int? InspectionPeriodUnitId { get; set; }

        public DateTime? NextInspection { get; set; }

        public string LastInspectionResult { get; set; }
    }
}
