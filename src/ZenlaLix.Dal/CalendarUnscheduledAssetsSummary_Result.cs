/*
 * Result row with one entry per client, site and location, carrying names, a proposed calendar
 * date and a count of unscheduled assets; the last two may be null.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CalendarUnscheduledAssetsSummary_Result
    {
        public System.Guid ClientId { get; set; }
        public string ClientName { get; set; }
        public System.Guid SiteId { get; set; }
        public string SiteName { get; set; }
        public System.Guid LocationId { get; set; }
        public string LocationName { get; set; }
        public Nullable<System.DateTime> ProposedCalendarDate { get; set; }
        public Nullable<int> NumberUnscheduledAssets { get; set; }
    }
}
