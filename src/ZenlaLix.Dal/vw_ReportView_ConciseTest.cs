/*
 * A flat row with no logic that holds client, site and location Guid ids with their names, next to
 * asset and test details. Each row can therefore be shown without looking up its parents.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ReportView_ConciseTest
    {
        public Guid ClientId { get; set; }

        public string ClientName { get; set; }

        public Guid SiteId { get; set; }

        public string SiteName { get; set; }

        public Guid LocationId { get; set; }

        public string LocationName { get; set; }

        public string AssetCode { get; set; }

        public string AssetDescription { get; set; }

        public string User { get; set; }

        public string TestInstrumentSerial { get; set; }

        public DateTime TestDate { get; set; }

        public string RetestPeriod { get; set; }

        /// <summary>
        /// Nullable, unlike TestDate, so a row can have no next test date.
        /// </summary>
        public DateTime? NextTestDate { get; set; }

        public string OverallResult { get; set; }
    }
}
