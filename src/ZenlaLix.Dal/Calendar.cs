/*
 * Calendar event for a customer, owned by a User through UserId. It links to collections of
 * instruments and assets, and Asset holds a matching Calendars collection. It may also point to an
 * EmailHistory row through ReminderEmailHistoryId. The constructor starts both collections empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZenlaLix.Dal.Attributes;

namespace ZenlaLix.Dal
{
    public class Calendar : IBaseClass
    {
        public Calendar()
        {
            Instruments = new HashSet<Instrument>();
            Assets = new HashSet<Asset>();
        }

        public System.Guid Id { get; set; }
        public int CustomerId { get; set; }
        public System.DateTime StartDateTimeUtc { get; set; }
        public System.DateTime EndDateTimeUtc { get; set; }
        public string Title { get; set; }
        public int UserId { get; set; }
        public string Notes { get; set; }
        public int SchedulePeriod { get; set; }
        public bool IsAllDay { get; set; }
        /// <summary>
        /// Null means no EmailHistory row is linked.
        /// </summary>
        public Nullable<int> ReminderEmailHistoryId { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }

        public virtual User User { get; set; }
        public virtual ICollection<Instrument> Instruments { get; set; }
        public virtual EmailHistory EmailHistory { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public virtual ICollection<Asset> Assets { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }

        /// <summary>
        /// Attached to the object but excluded from JSON output.
        /// </summary>
        [DoesNotMapToDBDataField]
        [JsonIgnore]
        public string HierarchyAccess { get; set; }
    }
}
