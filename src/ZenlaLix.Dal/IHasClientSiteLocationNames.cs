/*
 * Requires a settable Guid id and a name for each of client, site and location.
 */
using System;

namespace ZenlaLix.Dal
{
    public interface IHasClientSiteLocationNames
    {
        Guid ClientId { get; set; }

        string ClientName { get; set; }

        Guid SiteId { get; set; }

        string SiteName { get; set; }

        Guid LocationId { get; set; }

        string LocationName { get; set; }
    }
}
