/*
 * One recorded send for a report schedule: its date, whether it was scheduled, whether it was a
 * reminder, and the linked email history entry. The two flags are independent booleans, so code
 * reading them must cope with both being true or both being false.
 */
using System;

namespace ZenlaLix.Dal
{
    using System;
    
    public class CustomerReportScheduleLog : IBaseClass
    {
        public long Id { get; set; }
        public long CustomerReportScheduleId { get; set; }
        public int CustomerId { get; set; }
        public System.DateTime SendDate { get; set; }
        public bool IsScheduled { get; set; }
        public bool IsReminder { get; set; }
        /// <summary>
        /// Not nullable, so every log row carries an email history id.
        /// </summary>
        public int EmailHistoryId { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    
        public virtual CustomerReportSchedule CustomerReportSchedule { get; set; }
        public virtual EmailHistory EmailHistory { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
    }
}
