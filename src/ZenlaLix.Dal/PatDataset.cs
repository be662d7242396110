using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// Root of the Client, Site, Location, Asset, Test, TestResult tree built on import. It is not
    /// an entity itself, so Id, ParentId and Parent throw.
    /// </summary>
    public class PatDataset : IHierarchyNode
    {
        public int CustomerId { get; set; }

        public string Name { get; set; }

        public IList<Client> Clients { get; set; }

        public IList<MeggerGroup> TestGroups { get; set; }

        public IList<MeggerGroupPosition> TestGroupPositions { get; set; }

        /// <summary>
        /// The <see cref="LocationPath" />s that were pruned durung import but should
        /// still be available for e.g. the inspection sequency update query.
        /// </summary>
        public IList<LocationPath> IgnoredPaths { get; private set; }

        /// <summary>
        /// Holds user-readable diagnostic information about how many records were skipped during import
        /// </summary>
        public int RecordsSkippedByParser { get; set; }

        /// <summary>
        /// Additional information on found duplicates that will need recording, so that PATs can be upddated in the field
        /// </summary>
        public List<AssetIdChange> AssetIdChanges { get; set; }

        /// <summary>
        /// By default a dataset claims all tests and their results but no images.
        /// </summary>
        public PatDatasetCompletenessDescriptor Completeness { get; set; } = new PatDatasetCompletenessDescriptor
        {
            IncludesTests = IncludesTestsEnum.All,
            IncludesTestResults = true,
            IncludesImages = false
        };

        public PatDataset(string name, IList<Client> clients, int customerId = 0)
        {
            Name = name;
            Clients = clients;
            CustomerId = customerId;
        }

        /// <summary>
        /// Only this constructor creates an empty Clients list. The others store what they are
        /// given, which may be null. IgnoredPaths and AssetIdChanges start null in every
        /// constructor.
        /// </summary>
        public PatDataset()
        {
            Clients = new List<Client>();
        }

        public PatDataset(IList<Client> clients)
        {
            Clients = clients;
        }

        public override string ToString()
        {
            return "PatDataset \"" + Name + "\"";
        }

        #region implementation of IHierarchyNode

        Guid IHierarchyNode.Id
        {
            get => throw new NotSupportedException("This class has no Id field.");
            set => throw new NotSupportedException("This class has no Id field.");
        }

        Guid IHierarchyNode.ParentId
        {
            get => throw new NotSupportedException("This class has no parent.");
            set => throw new NotSupportedException("This class has no parent.");
        }

        IEnumerable<Type> IHierarchyNode.ChildTypes => new[] { typeof(Client) };
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            switch (childType)
            {
                case Type t when t == typeof(Client):
                    // ToList returns a new list, so callers may add or remove clients while
                    // iterating the result.
                    return Clients.ToList<IHierarchyNode>();
                default:
                    throw new InvalidOperationException($"This type does not have children of the requested type {childType?.Name}.");
            }
        }

        IHierarchyNode IHierarchyNode.Parent
        {
            get => throw new InvalidOperationException("PatDataSet has no Parent.");
        }

        /// <summary>
        /// Every child must be a Client, or the cast throws InvalidCastException.
        /// </summary>
        public void AddChildren(IList<IHierarchyNode> children)
        {
            foreach (var child in children)
            {
                Clients.Add((Client)child);
            }
        }

        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            foreach (var child in children)
            {
                Clients.Remove((Client)child);
            }
        }

        string IHierarchyNode.TypeName => "PatDataset";

        string IHierarchyNode.Identifier => Name;

        #endregion

        public void PopulateCustomerId()
        {
            PopulateCustomerId(this, CustomerId);
        }

        /// <summary>
        /// Sets the id on this dataset and on every descendant, depth first, through the
        /// IHierarchyNode children of each type.
        /// </summary>
        private void PopulateCustomerId(IHierarchyNode item, int customerId)
        {
            item.CustomerId = customerId;
            foreach (var childType in item.ChildTypes)
            {
                foreach (var childNode in item.Children(childType))
                    PopulateCustomerId(childNode, customerId);
            }
        }

        /// <summary>
        /// Assets need tests for PAT data, but not for EquipRec
        /// </summary>
        public List<Guid> PruneAssetsWithoutTests()
        {
            // Tests are pruned before assets within each location, so an asset whose only tests
            // had no results is removed in the same pass. Only removed asset ids are returned;
            // removed tests are not reported.
            var removedIds = new List<Guid>();
            foreach (var client in Clients)
            {
                foreach (var site in client.Sites)
                {
                    foreach (var location in site.Locations)
                    {
                        //Handle tests that don't have results
                        foreach (var asset in location.Assets)
                        {
                            //this line here can be removed if the SDF format follows the EF pattern of always representing many-to-one with IList<T>, but is otherwise needed.
                            if (asset.Tests is Array) asset.Tests = asset.Tests.ToList();

                            // The ToList snapshot is needed because removing from the collection
                            // being enumerated would throw.
                            foreach (var testWithoutChildren in asset.Tests.Where(t => t.TestResults.Count == 0).ToList())
                            {
                                asset.Tests.Remove(testWithoutChildren);
                            }
                        }

                        //this line here can be removed if the SDF format follows the EF pattern of always representing many-to-one with IList<T>, but is otherwise needed.
                        if (location.Assets is Array) location.Assets = location.Assets.ToList();

                        //Handle assets that don't have tests
                        foreach (var assetWithoutChildren in location.Assets.Where(a => a.Tests.Count == 0).ToList())
                        {
                            location.Assets.Remove(assetWithoutChildren);
                            removedIds.Add(assetWithoutChildren.Id);
                        }
                    }
                }
            }

            return removedIds;
        }

        /// <summary>
        /// <see cref="Client" />s, <see cref="Site" />s and <see cref="Location" />s need to contain Assets to be relevant.
        /// </summary>
        public void PruneEntitiesWithoutAssets()
        {
            // Works bottom-up: locations, then sites, then clients. A site emptied by location
            // removal is therefore dropped in the same call. Assets themselves are not inspected.
            foreach (var client in Clients)
            {
                foreach (var site in client.Sites)
                {
                    //this line here can be removed if the SDF format follows the EF pattern of always representing many-to-one with IList<T>, but is otherwise needed.
                    if (site.Locations is Array) site.Locations = site.Locations.ToList();

                    foreach (var location in site.Locations.Where(l => l.Assets.Count == 0).ToList())
                    {
                        site.Locations.Remove(location);
                    }
                }

                //this line here can be removed if the SDF format follows the EF pattern of always representing many-to-one with IList<T>, but is otherwise needed.
                if (client.Sites is Array) client.Sites = client.Sites.ToList();

                foreach (var site in client.Sites.Where(s => s.Locations.Count == 0).ToList())
                {
                    client.Sites.Remove(site);
                }
            }

            //this line here can be removed if the SDF format follows the EF pattern of always representing many-to-one with IList<T>, but is otherwise needed.
            if (Clients is Array) Clients = Clients.ToList();

            foreach (var client in Clients.Where(c => c.Sites.Count == 0).ToList())
            {
                Clients.Remove(client);
            }
        }

        /// <summary>
        /// This function removes all instances of the specified paths from this <see cref="PatDataset" />'s hierarchy of <see cref="Client" />s,
        /// <see cref="Site" />s and <see cref="Location" />s, and then prunes empty entities. Any given path relates only to one <see cref="Client" />,
        /// <see cref="Site" /> and <see cref="Location" /> combination.
        /// </summary>
        /// <param name="prunePaths">A list of identifier paths.</param>
        public void PruneLocationPaths(IList<LocationPath> prunePaths)
        {
            // Keeps the caller's list by reference, so later changes to it show through
            // IgnoredPaths.
            IgnoredPaths = prunePaths;
            foreach (var item in prunePaths)
            {
                // Names are compared exactly and case-sensitively. Only the first match at each
                // level is used. A path whose client or site is missing is skipped.
                var client = Clients.FirstOrDefault(m => m.Name == item.Client);
                var site = client?.Sites.FirstOrDefault(m => m.Name == item.Site);
                if (site != null)
                {
                    var location = site.Locations.FirstOrDefault(m => m.Name == item.Location);
                    if (location != null)
                    {
                        site.Locations.Remove(location);
                        // Emptiness cascades upward only from the location just removed; other
                        // empty sites or clients are left as they are.
                        if (!site.Locations.Any())
                        {
                            client.Sites.Remove(site);
                            if (!client.Sites.Any())
                                Clients.Remove(client);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null destination or a blank part leaves names unchanged. A non-blank part gives every
        /// client, every site or every location the same name.
        /// </summary>
        public void RewritePath(LocationPath destination)
        {
            if (destination == null) return;

            if (!string.IsNullOrWhiteSpace(destination.Client))
            {
                foreach (var client in Clients) client.Name = destination.Client;
            }

            if (!string.IsNullOrWhiteSpace(destination.Site))
            {
                foreach (var client in Clients)
                    foreach (var site in client.Sites) site.Name = destination.Site;
            }

            if (!string.IsNullOrWhiteSpace(destination.Location))
            {
                foreach (var client in Clients)
                    foreach (var site in client.Sites)
                        foreach (var location in site.Locations) location.Name = destination.Location;
            }
        }

        /// <summary>
        /// Based on identifier, not Id. (NOT name since PAT extractor doesn't give us the name we want)
        /// </summary>
        public IList<Tuple<Type, Guid>> HandleDuplicateDescendants()
        {
            return HandleDuplicateDescendants(this);
        }

        /// <summary>
        /// Based on identifier, not Id. (NOT name since PAT extractor doesn't give us the name we want)
        /// </summary>
        public static IList<Tuple<Type, Guid>> HandleDuplicateDescendants(IHierarchyNode item)
        {
            // Children are grouped by Identifier with trailing spaces trimmed and case ignored.
            // Null identifiers share the key "NULL", which no lowercased identifier can equal.
            var removedGuids = new List<Tuple<Type, Guid>>();
            foreach (var childType in item.ChildTypes)
            {
                var duplicates = item.Children(childType)
                    .GroupBy(i => (i.Identifier == null) ? "NULL" : i.Identifier.TrimEnd().ToLowerInvariant()).Where(g => g.Count() > 1);
                if (duplicates.Any())
                {
                    //this addresses a bug where we try and enumerate a collection that was modified (by the below code).
                    foreach (var group in duplicates.ToList())
                    {
                        // The child with the lowest Id (Guid ordering) is kept. The rest hand
                        // their children to it, except tests, and are then removed.
                        var orderedDuplicates = group.OrderBy(d => d.Id);
                        var first = orderedDuplicates.First();
                        var rest = orderedDuplicates.Skip(1).ToList();
                        // identical tests (their identifier holds their results) are one test: the kept one keeps only its own results
                        foreach (var duplicate in rest.Where(d => !(d is Test)))
                        {
                            foreach (var childDescendantType in duplicate.ChildTypes)
                                first.AddChildren(duplicate.Children(childDescendantType));
                        }
                        // Only the direct duplicates are recorded as removed. Their children have
                        // moved to the kept node and keep their ids.
                        item.RemoveChildren(rest);
                        removedGuids.AddRange(rest.Select(d => Tuple.Create(childType, d.Id)));
                    }
                }
                // Recursion runs after merging, so children gathered onto a kept node are
                // deduplicated in turn. Tests are not descended, because their identifier already
                // covers their results.
                if (!(childType == typeof(Test)))
                {
                    foreach (var child in item.Children(childType))
                    {
                        var descendantRemovedIds = HandleDuplicateDescendants(child);
                        removedGuids.AddRange(descendantRemovedIds);
                    }
                }
            }

            return removedGuids;
        }

        /// <summary>
        /// With the default separator the result reads "2 Clients\r3 Sites\r...\r40 Test Results".
        /// </summary>
        public string GetSummaryDescription(string separator = "\r")
        {
            var itemCounts = this.GetItemCounts();
            return String.Format("{0} Clients{1}{2} Sites{3}{4} Locations{5}{6} Assets{7}{8} Tests{9}{10} Test Results",
                new object[] { itemCounts["Client"], separator, itemCounts["Site"], separator, itemCounts["Location"], separator, itemCounts["Asset"], separator, itemCounts["Test"], separator, itemCounts["TestResult"] });
        }

        public string GetSummaryDescriptionHtml()
        {
            var itemCounts = this.GetItemCounts();
            return string.Format("{0} Clients<br/>{1} Sites<br/>{2} Locations<br/>{3} Assets<br/>{4} Tests<br/>{5} Test Results",
                new object[] { itemCounts["Client"], itemCounts["Site"], itemCounts["Location"], itemCounts["Asset"], itemCounts["Test"], itemCounts["TestResult"] });
        }

        /// <summary>
        /// The dataset itself is not counted. The six keys are always present, even when zero,
        /// which the summary methods rely on.
        /// </summary>
        public Dictionary<string, int> GetItemCounts()
        {
            var itemCounts = new Dictionary<string, int> { { "Client", 0 }, { "Site", 0 }, { "Location", 0 }, { "Asset", 0 }, { "Test", 0 }, { "TestResult", 0 } };
            foreach (var client in Clients) AddItemCounts(client, itemCounts);
            return itemCounts;
        }

        private void AddItemCounts(IHierarchyNode item, Dictionary<string, int> counts)
        {
            // TryGetValue lets a node whose TypeName is not among the six keys start its own count
            // at 1.
            counts[item.TypeName] = (counts.TryGetValue(item.TypeName, out var count) ? count : 0) + 1;
            foreach (var childType in item.ChildTypes)
            {
                foreach (var childNode in item.Children(childType))
                    AddItemCounts(childNode, counts);
            }
        }
    }
}
