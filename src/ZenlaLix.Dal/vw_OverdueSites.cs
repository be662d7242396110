/*
 * One site row with client key and name, a nullable next test date and Total, and separate client
 * and site order strings.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_OverdueSites
    {
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public String ClientName { get; set; }
        public Guid SiteId { get; set; }
        public String SiteName { get; set; }
        public DateTime? NextTestDate { get; set; }
        public Nullable<Int32> Total { get; set; }
        public string ClientOrder { get; set; }
        public string SiteOrder { get; set; }
    }
}
