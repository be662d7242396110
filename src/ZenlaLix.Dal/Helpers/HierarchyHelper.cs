/*
 * Builds an in-memory tree of clients, sites, locations, assets and tests, and attaches a test or
 * an asset under nodes looked up by name. Each GetOrAdd method searches its parent's collection
 * and appends a new node with a fresh Guid when nothing matches. A new node copies CustomerId from
 * its parent, so the whole branch shares the value set on the client. Client, site and location
 * names match through IsSameNodeName, while assets match by AssetId ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaLix.Dal.Exceptions;

namespace ZenlaLix.Dal.Helpers
{
    public static class HierarchyHelper
    {
        /// <summary>
        /// customerId only matters when no client with this name exists yet, and then a null
        /// becomes 0.
        /// </summary>
        public static void AddTestToHierarchy(IList<Client> clients, Test test, string assetId, string assetDesc, string locationName, string siteName, string clientName, int? customerId = null)
        {
            Client client = GetOrAddClient(clients, clientName, customerId);
            AddTestToHierarchy(client, test, assetId, assetDesc, locationName, siteName);
        }

        public static void AddTestToHierarchy(Client client, Test test, string assetId, string assetDesc, string locationName, string siteName)
        {
            Site site = GetOrAddSite(client, siteName);
            Location location = GetOrAddLocation(site, locationName);
            Asset asset = GetOrAddAsset(location, assetId);
            // The description is overwritten even on an existing asset, so the last call for an
            // asset id decides it.
            asset.Description = assetDesc;
            // Both directions of the link are set, so the test can reach its asset and the asset
            // lists the test.
            asset.Tests.Add(test);
            test.Asset = asset;
        }

        public static void AddAssetToHierarchy(IList<Client> clients, Asset asset, string locationName, string siteName, string clientName, int customerId)
        {
            Client client = GetOrAddClient(clients, clientName, customerId);
            AddAssetToHierarchy(client, asset, locationName, siteName);
        }

        public static void AddAssetToHierarchy(Client client, Asset asset, string locationName, string siteName)
        {
            Site site = GetOrAddSite(client, siteName);
            Location location = GetOrAddLocation(site, locationName);
            // The given asset is appended as is; unlike the test path, no lookup by AssetId
            // happens, and the asset's CustomerId is left untouched.
            location.Assets.Add(asset);
            asset.Location = location;
        }

        /// <summary>
        /// A new list is built on each access, ordered from the top of the tree down.
        /// GetParentTypeName relies on this order.
        /// </summary>
        public static List<string> TypeNames => new List<string>
        {
            "Customer",
            "Client",
            "Site",
            "Location",
            "Asset",
            "Test",
            "TestResult"
        };

        /// <summary>
        /// Returns the name one place earlier in TypeNames, in its listed casing: "site" gives
        /// "Client". "Customer" is at index 0, so ElementAt(-1) throws. An unknown name makes
        /// FindIndex return -1, which gives -2 and also throws.
        /// </summary>
        public static string GetParentTypeName(string typeName) => TypeNames.ElementAt(TypeNames.FindIndex(n => n.Equals(typeName, StringComparison.InvariantCultureIgnoreCase)) - 1);

        private static Asset GetOrAddAsset(Location location, string assetId)
        {
            // Case is ignored, so asking for "a1" returns an existing asset "A1".
            Asset asset = location.Assets.FirstOrDefault(a => a.AssetId.Equals(assetId, StringComparison.OrdinalIgnoreCase));
            if (asset == null)
            {
                // The blank check runs only when nothing matched.
                if (string.IsNullOrWhiteSpace(assetId))
                    throw new FriendlyException("Cannot add an asset with an empty id.", LogLevel.Warn);
                // The new asset takes CustomerId from its location, which got it from the site and
                // client above.
                asset = new Asset
                {
                    Id = Guid.NewGuid(),
                    AssetId = assetId,
                    Location = location,
                    CustomerId = location.CustomerId
                };
                location.Assets.Add(asset);
            }
            return asset;
        }

        private static Location GetOrAddLocation(Site site, string name)
        {
            // Because IsSameNodeName is used, null, empty and whitespace-only names all resolve to
            // one shared location.
            Location location = site.Locations.FirstOrDefault(m => IsSameNodeName(m.Name, name));
            if (location == null)
            {
                location = new Location
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    Site = site,
                    CustomerId = site.CustomerId
                };
                site.Locations.Add(location);
            }
            return location;
        }

        private static Site GetOrAddSite(Client client, string name)
        {
            Site site = client.Sites.FirstOrDefault(m => IsSameNodeName(m.Name, name));
            if (site == null)
            {
                site = new Site
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    Client = client,
                    CustomerId = client.CustomerId
                };
                client.Sites.Add(site);
            }
            return site;
        }

        private static Client GetOrAddClient(IList<Client> clients, string name, int? customerId = null)
        {
            Client client = clients.FirstOrDefault(m => IsSameNodeName(m.Name, name));
            if (client == null)
            {
                client = new Client
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    CustomerId = customerId ?? 0
                };
                clients.Add(client);
            }
            return client;
        }

        /// <summary>
        /// Null, empty and whitespace-only names all count as the same blank name. For example,
        /// ("", null) gives true, ("  ", "Main") gives false and ("main", "MAIN") gives true.
        /// Non-blank names are not trimmed, so "Main " and "Main" differ.
        /// </summary>
        public static bool IsSameNodeName(string a, string b)
        {
            if (string.IsNullOrWhiteSpace(a) && string.IsNullOrWhiteSpace(b))
                return true;
            if (string.IsNullOrWhiteSpace(a))
                return false;
            if (string.IsNullOrWhiteSpace(b))
                return false;

            return a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
