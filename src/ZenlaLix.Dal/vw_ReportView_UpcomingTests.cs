/*
 * Same fields and types as vw_ReportView_OverdueAssets: client, site and location ids and names, a
 * Guid Id, a string AssetId, a description and two test dates.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ReportView_UpcomingTests
    {
        public Guid ClientId { get; set; }

        public string ClientName { get; set; }

        public Guid SiteId { get; set; }

        public string SiteName { get; set; }

        public Guid LocationId { get; set; }

        public string LocationName { get; set; }

        public Guid Id { get; set; }

        public string AssetId { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Required, while NextTestDate may be null.
        /// </summary>
        public DateTime LastTestDate { get; set; }

        public DateTime? NextTestDate { get; set; }
    }
}
