/*
 * Account record for a person, holding email, first and last names, role, enabled flag, last
 * visit, token and key Guids, a password field, calendar reminder and report scheduling
 * preferences, and audit fields, with navigation collections to related records. DisplayName trims
 * each name part, joins the two with a space and trims again, so null or blank parts drop out:
 * FirstName " Ann " and LastName null give "Ann".
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    public class User : IBaseClass
    {
        /// <summary>
        /// Gets the display name(combination of first name and last name).
        /// </summary>
        public string DisplayName => ((FirstName ?? "").Trim() + " " + (LastName ?? "").Trim()).Trim();

        public User()
        {
            // Every collection starts as an empty HashSet, so none is null on a new User; the
            // single references Instrument, Role and MasterCustomer stay null until set.
            Calendars = new HashSet<Calendar>();
            RiskAssessments = new HashSet<RiskAssessment>();
            UserPasswordResets = new HashSet<UserPasswordReset>();
            UserSingleSignOns = new HashSet<UserSingleSignOn>();
            UserHierarchyAccesses = new HashSet<UserHierarchyAccess>();
            UserHierarchyManagers = new HashSet<UserHierarchyManager>();
            ReportExportQueues = new HashSet<ReportExportQueue>();
            Instruments = new HashSet<Instrument>();
            ImportHistories = new HashSet<ImportHistory>();
        }

        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int RoleId { get; set; }
        public bool Enabled { get; set; }
        public DateTime LastVisit { get; set; }
        /// <summary>
        /// AuthToken and ApiKey are non-nullable Guids, so an unset value reads as Guid.Empty.
        /// </summary>
        public Guid AuthToken { get; set; }
        public string Password { get; set; }
        public Guid ApiKey { get; set; }
        /// <summary>
        /// A nullable int held next to the Instrument navigation property; null means no default
        /// instrument is stored.
        /// </summary>
        public int? DefaultInstrument { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public bool CalendarReminderDisable { get; set; }
        public long CalendarReminderDefault { get; set; }
        public string UserAttributeIdentity { get; set; }
        /// <summary>
        /// These nullable flags have three states, so readers must decide how to treat null as well
        /// as true and false.
        /// </summary>
        public bool? ReportSchedulingIncludeAll { get; set; }
        public bool? ReportSchedulingSkipEmpty { get; set; }

        public virtual ICollection<Calendar> Calendars { get; set; }
        public virtual Instrument Instrument { get; set; }
        public virtual ICollection<RiskAssessment> RiskAssessments { get; set; }
        public virtual Role Role { get; set; }
        public virtual ICollection<UserPasswordReset> UserPasswordResets { get; set; }
        public virtual ICollection<UserSingleSignOn> UserSingleSignOns { get; set; }
        public virtual ICollection<UserHierarchyAccess> UserHierarchyAccesses { get; set; }
        public virtual ICollection<UserHierarchyManager> UserHierarchyManagers { get; set; }
        public virtual ICollection<ReportExportQueue> ReportExportQueues { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
        public virtual ICollection<Instrument> Instruments { get; set; }
        public virtual ICollection<ImportHistory> ImportHistories { get; set; }
    }
}
