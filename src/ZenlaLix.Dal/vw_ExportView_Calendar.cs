/*
 * One calendar entry row with UTC start and end times, a title, notes, a schedule period and an
 * all-day flag.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ExportView_Calendar
    {
        public int CustomerId { get; set; }
        /// <summary>
        /// ClientId is a string here, unlike the Guid ClientId in the other export rows.
        /// </summary>
        public string ClientId { get; set; }
        public DateTime ModifiedDate { get; set; }

        public DateTime StartDateTimeUtc { get; set; }
        public DateTime EndDateTimeUtc { get; set; }
        public string Title { get; set; }
        public string user { get; set; }
        public string Notes { get; set; }
        public int SchedulePeriod { get; set; }
        public bool IsAllDay { get; set; }
    }
}
