/*
 * A scheduled report for a customer, with the report's name and path, recipients and schedule as
 * strings, and reminder settings. It stores the dates the last report and the last reminder were
 * sent. Each send can be recorded as a CustomerReportScheduleLog in a collection that starts
 * empty.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    using System;
    using System.Collections.Generic;
    
    public class CustomerReportSchedule : IBaseClass
    {
        public CustomerReportSchedule()
        {
            this.CustomerReportScheduleLogs = new HashSet<CustomerReportScheduleLog>();
        }
    
        public long Id { get; set; }
        public int CustomerId { get; set; }
        public string ReportName { get; set; }
        public string ReportPath { get; set; }
        public string SendTo { get; set; }
        public string SendToSchedule { get; set; }
        public string Remind { get; set; }
        /// <summary>
        /// Nullable, so a schedule can have a Remind value without any day count.
        /// </summary>
        public Nullable<int> RemindDays { get; set; }
        /// <summary>
        /// Null here and in LastReminderSentDate means no send has been recorded yet.
        /// </summary>
        public Nullable<System.DateTime> LastReportSentDate { get; set; }
        public Nullable<System.DateTime> LastReminderSentDate { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    
        public virtual ICollection<CustomerReportScheduleLog> CustomerReportScheduleLogs { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
    }
}
