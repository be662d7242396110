using System;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// Per-client summary row with client id and name, a nullable next test date and a nullable
    /// total, plus customer id, sort order and hierarchy access text.
    /// </summary>
    public class vw_OverdueClients
    {
        public string HierarchyAccess { get; set; }
        public int CustomerId { get; set; }
        public string SortOrder { get; set; }
        public System.Guid ClientId { get; set; }
        public string ClientName { get; set; }
        public Nullable<System.DateTime> NextTestDate { get; set; }
        public Nullable<int> Total { get; set; }
    }
}
