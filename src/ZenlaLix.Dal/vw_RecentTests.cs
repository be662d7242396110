using System;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// Row linking a client and a site with a test date, carrying nullable counts of assets tested
    /// and of assets tested but unreported, plus customer id and hierarchy access text.
    /// </summary>
    public class vw_RecentTests
    {
        public string HierarchyAccess { get; set; }
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public string ClientName { get; set; }
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }
        public System.DateTime TestDate { get; set; }
        public Nullable<int> AssetsTested { get; set; }
        public Nullable<int> AssetsTestedAndUnreported { get; set; }
    }
}
