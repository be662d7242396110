/*
 * Per-customer activity counters tied to a week through IsoWeekDate. Every count and LastLogin is
 * nullable, so a missing figure can be told apart from zero, while IsoWeekDate itself is always
 * set.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerWeeklyStat : IBaseClass
    {
        public long Id { get; set; }
        public int CustomerId { get; set; }
        public int? NumberAssets { get; set; }
        public int? NumberTests { get; set; }
        public int? NumberLogins { get; set; }
        public DateTime? LastLogin { get; set; }
        public int? NumberReports { get; set; }
        public int? NumberImports { get; set; }
        public int? NumberCalendarEvents { get; set; }
        public int? NumberFiles { get; set; }
        public int? NumberInstruments { get; set; }
        public int? NumberActiveUsers { get; set; }
        public DateTime IsoWeekDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    }
}
