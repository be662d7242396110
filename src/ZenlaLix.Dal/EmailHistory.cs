/*
 * Holds one outgoing email record, with its addresses, subject, body, delivery and tracking
 * timestamps, last error text and audit fields. It also links to a client, a master customer,
 * calendars, files and report schedule logs. The constructor is the only logic; every other member
 * is a plain property.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    public class EmailHistory : IBaseClass
    {
        /// <summary>
        /// Starts the three collection navigations as empty HashSets, so a new record can take
        /// related items at once without a null check. Client and MasterCustomer stay null until
        /// they are set.
        /// </summary>
        public EmailHistory()
        {
            this.Calendars = new HashSet<Calendar>();
            this.Files = new HashSet<File>();
            this.CustomerReportScheduleLogs = new HashSet<CustomerReportScheduleLog>();
        }
    
        public int Id { get; set; }
        public Nullable<System.Guid> Token { get; set; }
        public Nullable<int> CustomerId { get; set; }
        public Nullable<System.Guid> ClientId { get; set; }
        public string ViewName { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string MessageBody { get; set; }
        public bool IsBodyHtml { get; set; }
        /// <summary>
        /// SentDate, OpenDate and ClickDate are nullable, so a null marks a step that has not been
        /// recorded for this email.
        /// </summary>
        public Nullable<System.DateTime> SentDate { get; set; }
        public Nullable<System.DateTime> OpenDate { get; set; }
        public Nullable<System.DateTime> ClickDate { get; set; }
        public string LastErrorMessage { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string AttachmentReferences { get; set; }
        public string ReplyTo { get; set; }
    
        public virtual ICollection<Calendar> Calendars { get; set; }
        public virtual Client Client { get; set; }
        public virtual ICollection<File> Files { get; set; }
        public virtual ICollection<CustomerReportScheduleLog> CustomerReportScheduleLogs { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
    }
}
