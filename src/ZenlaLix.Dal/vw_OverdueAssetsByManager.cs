/*
 * Defines a per-user detail row and a per-user summary row over the same client, site and location
 * keys. The detail row carries names, test dates, nullable overdue and failed flags, and four
 * order strings. The summary carries nullable counts of assets, overdue assets and failed assets.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_OverdueAssetsByManager : IHasClientSiteLocationNames
    {
        public int UserId { get; set; }
        public Guid ClientId { get; set; }
        public string ClientName { get; set; }
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }
        public Guid LocationId { get; set; }
        public string LocationName { get; set; }
        public Guid AssetId { get; set; }
        public string AssetNumber { get; set; }
        public string AssetDescription { get; set; }
        public DateTime? LastTestDate { get; set; }
        public DateTime? NextTestDate { get; set; }
        /// <summary>
        /// IsOverdue and LastTestFailed are nullable bools, so null must be handled apart from
        /// false.
        /// </summary>
        public bool? IsOverdue { get; set; }
        public bool? LastTestFailed { get; set; }
        /// <summary>
        /// These order values are strings, so sorting by them is textual.
        /// </summary>
        public string ClientOrder { get; set; }
        public string SiteOrder { get; set; }
        public string LocationOrder { get; set; }
        public string AssetOrder { get; set; }
    }
    public class vw_OverdueAssetsByManagerSummary
    {
        public int UserId { get; set; }
        public Guid ClientId { get; set; }
        public Guid SiteId { get; set; }
        public Guid LocationId { get; set; }
        public int? Assets { get; set; }
        public int? OverdueAssets { get; set; }
        public int? FailedAssets { get; set; }
    }
}
