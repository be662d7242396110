/*
 * Database entity for a report archived for a customer. It is linked to a stored file through
 * FileId, and may also be linked to a client, site and location, each of which can be null. The
 * virtual navigation properties expose the linked rows. HierarchyAccess is attached to the object
 * but is excluded from JSON output.
 */
using System;
using Newtonsoft.Json;
using ZenlaLix.Dal.Attributes;

namespace ZenlaLix.Dal
{
    public class ArchivedReport : IBaseClass
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string ReportType { get; set; }
        public Nullable<System.Guid> ClientId { get; set; }
        public Nullable<System.Guid> SiteId { get; set; }
        public Nullable<System.Guid> LocationId { get; set; }
        public int FileId { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }

        public virtual Location Location { get; set; }
        public virtual Site Site { get; set; }
        public virtual Client Client { get; set; }
        public virtual File File { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }

        [DoesNotMapToDBDataField]
        [JsonIgnore]
        public string HierarchyAccess { get; set; }
    }
}
