/*
 * Holds one row of an unscheduled-assets calendar result: an asset with the ids and names of its
 * client, site and location, plus last, next and proposed dates, any of which may be null.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CalendarUnscheduledAssets_Result
    {
        public System.Guid ClientId { get; set; }
        public string ClientName { get; set; }
        public System.Guid SiteId { get; set; }
        public string SiteName { get; set; }
        public System.Guid LocationId { get; set; }
        public string LocationName { get; set; }
        public System.Guid Id { get; set; }
        public string AssetId { get; set; }
        public string Description { get; set; }
        public Nullable<System.DateTime> LastTestDate { get; set; }
        public Nullable<System.DateTime> NextTestDate { get; set; }
        public Nullable<System.DateTime> ProposedCalendarDate { get; set; }
    }
}
