/*
 * Site entity between a Client and its Locations in the import hierarchy: ParentId maps onto
 * ClientId, Parent is the Client, and Locations is the only child type. Identifier is the site
 * Name, which PatDataset matches exactly in PruneLocationPaths, overwrites in RewritePath, and
 * groups case-insensitively with trailing spaces trimmed in HandleDuplicateDescendants, where a
 * duplicate site's locations are moved onto the kept site through AddChildren before the duplicate
 * is dropped via RemoveChildren.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaLix.Dal.Attributes;

namespace ZenlaLix.Dal
{
    using System;
	using System.Collections.Generic;
    using System.Linq;

	[MetadataType(typeof(HierarchyNodeMetadata))]
	public class Site : IHierarchyNode, IBaseClass
    {
        public override string ToString()
        {
            // A null Name shows as "Unknown Site"; an empty Name still gives Site "".
            return ((this.Name == null) ? "Unknown Site" : $"Site \"{this.Name}\"");
        }

        #region implementation of IHierarchyNode

        Guid IHierarchyNode.Id { get => Id; set => Id = value; }
        Guid IHierarchyNode.ParentId { get => ClientId; set => ClientId = value; }

        IEnumerable<Type> IHierarchyNode.ChildTypes => new[] {typeof(Location)};

        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            switch (childType)
            {
                case Type t when t == typeof(Location):
                    // Returns a copy, so edits to the returned list do not touch Locations.
                    return Locations.ToList<IHierarchyNode>();
                default:
                    throw new InvalidOperationException($"This type does not have children of the requested type {childType?.Name}.");
            }
        }
        
        IHierarchyNode IHierarchyNode.Parent { get => Client; }

        public void AddChildren(IList<IHierarchyNode> children)
        {
            // Locations may have been replaced by an array, whose ICollection Add throws
            // NotSupportedException, so it is swapped for a List first; a HashSet or List is kept
            // as is.
            if (Locations.GetType().IsArray) Locations = Locations.ToList();

            foreach (var child in children)
            {
                // A non-Location child throws InvalidCastException, leaving earlier children
                // already added; a HashSet skips a location already present.
                Locations.Add((Location)child);
            }
        }

        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            if (Locations.GetType().IsArray) Locations = Locations.ToList();

            foreach (var child in children)
            {
                // Removing a location that is not present does nothing.
                Locations.Remove((Location) child);
            }
        }

        string IHierarchyNode.TypeName => "Site";

        string IHierarchyNode.Identifier => Name;

        #endregion

        public Site()
        {
            this.Locations = new HashSet<Location>();
            this.ArchivedReports = new HashSet<ArchivedReport>();
            this.UserHierarchyAccesses = new HashSet<UserHierarchyAccess>();
            this.UserHierarchyManagers = new HashSet<UserHierarchyManager>();
        }

        public System.Guid Id { get; set; }
    	public System.Guid ClientId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Contact { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Postcode { get; set; }
        public byte[] Image { get; set; }
        public string Notes { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public int CustomerId { get; set; }
        public string SortOrder { get; set; }

        public virtual ICollection<Location> Locations { get; set; }
        public virtual ICollection<ArchivedReport> ArchivedReports { get; set; }
        public virtual Client Client { get; set; }
        public virtual ICollection<UserHierarchyAccess> UserHierarchyAccesses { get; set; }
        public virtual ICollection<UserHierarchyManager> UserHierarchyManagers { get; set; }
    }
}
