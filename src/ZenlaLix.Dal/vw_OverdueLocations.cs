/*
 * One location row with client and site keys and names, a single SortOrder string, a nullable next
 * test date and a nullable Total.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_OverdueLocations : IHasClientSiteLocationNames
    {
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public String ClientName { get; set; }
        public Guid SiteId { get; set; }
        public String SiteName { get; set; }
        public string SortOrder { get; set; }
        public Guid LocationId { get; set; }
        public String LocationName { get; set; }
        public DateTime? NextTestDate { get; set; }
        public Nullable<Int32> Total { get; set; }
    }
}
