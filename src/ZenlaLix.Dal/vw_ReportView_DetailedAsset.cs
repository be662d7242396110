/*
 * A flat row with no logic that pairs client, site and location ids and names with asset fields.
 * Here the asset is identified only by its string code, with no Guid.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ReportView_DetailedAsset
    {
        public Guid ClientId { get; set; }

        public string ClientName { get; set; }

        public Guid SiteId { get; set; }

        public string SiteName { get; set; }

        public Guid LocationId { get; set; }

        public string LocationName { get; set; }

        public string AssetCode { get; set; }

        public string AssetDescription { get; set; }

        public string AssetMake { get; set; }

        public string AssetSerialNumber { get; set; }

        /// <summary>
        /// Both test dates are nullable, so an asset with no tests still fits this row.
        /// </summary>
        public DateTime? LastTest { get; set; }

        public DateTime? NextTest { get; set; }
    }
}
