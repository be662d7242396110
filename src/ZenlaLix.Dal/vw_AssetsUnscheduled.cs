/*
 * Defines two flat row shapes that both repeat the customer, client, site and location keys and
 * names. vw_AssetsUnscheduled carries one asset with its test dates and optional calendar fields.
 * CalendarUpcomingTests stops at location level and carries only a pair of test dates.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_AssetsUnscheduled
    {
        public int CustomerId
        {
            get; set;
        }
        public Guid ClientId
        {
            get; set;
        }
        public String ClientName
        {
            get; set;
        }
        public Guid SiteId
        {
            get; set;
        }
        public String SiteName
        {
            get; set;
        }
        public Guid LocationId
        {
            get; set;
        }
        public String LocationName
        {
            get; set;
        }
        public Guid Id
        {
            get; set;
        }
        public String AssetId
        {
            get; set;
        }
        public String Description
        {
            get; set;
        }
        /// <summary>
        /// LastTestDate is not nullable, so every row needs a value, while NextTestDate and the two
        /// calendar fields may be null.
        /// </summary>
        public DateTime LastTestDate
        {
            get; set;
        }
        public DateTime? NextTestDate
        {
            get; set;
        }
        public DateTime? ProposedCalendarDate
        {
            get; set;
        }
        /// <summary>
        /// A null ExistingCalendarId means no calendar entry is linked to the row.
        /// </summary>
        public Guid? ExistingCalendarId
        {
            get; set;
        }
    }
    public class CalendarUpcomingTests
    {
        public int CustomerId
        {
            get; set;
        }
        public Guid ClientId
        {
            get; set;
        }
        public String ClientName
        {
            get; set;
        }
        public Guid SiteId
        {
            get; set;
        }
        public String SiteName
        {
            get; set;
        }
        public Guid LocationId
        {
            get; set;
        }
        public String LocationName
        {
            get; set;
        }
        /// <summary>
        /// Unlike the unscheduled row, NextTestDate here is a required DateTime.
        /// </summary>
        public DateTime NextTestDate
        {
            get; set;
        }
        public DateTime LastTestDate
        {
            get; set;
        }
    }
}
