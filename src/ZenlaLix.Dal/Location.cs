/*
 * Represents a location under a site and exposes it as a node in a generic hierarchy, where the
 * parent is the Site and the children are Assets and RiskAssessments. Most interface members are
 * implemented explicitly, so they are reached only through an IHierarchyNode reference.
 * AddChildren and RemoveChildren are public and sort each given node into the matching collection
 * by its runtime type.
 */
using ZenlaLix.Dal.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaLix.Dal
{
    [MetadataType(typeof(HierarchyNodeMetadata))]
    public class Location : IBaseClass, IHierarchyNode
    {
        /// <summary>
        /// The collections start as empty HashSets, but their setters allow replacement, for
        /// example with arrays, which AddChildren and RemoveChildren convert before changing
        /// anything.
        /// </summary>
        public Location()
        {
            this.ArchivedReports = new HashSet<ArchivedReport>();
            this.RiskAssessments = new HashSet<RiskAssessment>();
            this.UserHierarchyAccesses = new HashSet<UserHierarchyAccess>();
            this.UserHierarchyManagers = new HashSet<UserHierarchyManager>();
            this.Assets = new HashSet<Asset>();
        }

        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public System.Guid SiteId { get; set; }
        public byte[] Image { get; set; }
        public string Notes { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public int CustomerId { get; set; }
        public string SortOrder { get; set; }

        public virtual Site Site { get; set; }
        public virtual ICollection<ArchivedReport> ArchivedReports { get; set; }
        public virtual ICollection<RiskAssessment> RiskAssessments { get; set; }
        public virtual ICollection<UserHierarchyAccess> UserHierarchyAccesses { get; set; }
        public virtual ICollection<UserHierarchyManager> UserHierarchyManagers { get; set; }
        public virtual ICollection<Asset> Assets { get; set; }

        /// <summary>
        /// A null Name yields "Unknown Location"; a Name of Basement yields: Location "Basement".
        /// </summary>
        public override string ToString() => Name == null ? "Unknown Location" : $"Location \"{Name}\"";
        Guid IHierarchyNode.Id        { get => Id;      set => Id = value; }
        /// <summary>
        /// ParentId reads and writes SiteId only, so setting it leaves the Site navigation that
        /// Parent returns unchanged.
        /// </summary>
        Guid IHierarchyNode.ParentId  { get => SiteId;  set => SiteId = value; }

        IEnumerable<Type> IHierarchyNode.ChildTypes => new Type[] { typeof(Asset), typeof(RiskAssessment) };

        /// <summary>
        /// Returns a new list copied with ToList, so editing that list leaves Assets and
        /// RiskAssessments untouched. Any other type, or null, throws InvalidOperationException,
        /// and with null the type name in the message is empty.
        /// </summary>
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            switch (childType)
            {
                case var a when a == typeof(Asset):
                    return Assets.ToList<IHierarchyNode>();
                case var r when r == typeof(RiskAssessment):
                    return RiskAssessments.ToList<IHierarchyNode>();
                default:
                    throw new InvalidOperationException($"This type does not have children of the requested type {childType?.Name}.");
            }
        }

        IHierarchyNode IHierarchyNode.Parent => Site;

        public void AddChildren(IList<IHierarchyNode> children)
        {
            // Arrays implement ICollection but throw NotSupportedException on Add, so an array is
            // first swapped for a List. Unlike the initial HashSet, a List then accepts duplicate
            // children.
            if (Assets.GetType().IsArray)
                Assets = Assets.ToList();
            if (RiskAssessments.GetType().IsArray)
                RiskAssessments = RiskAssessments.ToList();
            // Children are handled in order, and an unsupported node throws after the earlier ones
            // have already been added, with nothing rolled back.
            foreach (var child in children)
            {
                switch (child)
                {
                    case Asset a:
                        Assets.Add(a);
                        break;
                    case RiskAssessment r:
                        RiskAssessments.Add(r);
                        break;
                    default:
                        throw new Exception("Unrecognised child type.");
                }
            }
        }

        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            // Same array-to-List swap as in AddChildren, because arrays also reject Remove.
            if (Assets.GetType().IsArray)
                Assets = Assets.ToList();
            if (RiskAssessments.GetType().IsArray)
                RiskAssessments = RiskAssessments.ToList();
            foreach (var child in children)
            {
                // Removing a node that is not in the collection does nothing. An unsupported node
                // throws after the earlier removals have already taken effect.
                switch (child)
                {
                    case Asset a:
                        Assets.Remove(a);
                        break;
                    case RiskAssessment r:
                        RiskAssessments.Remove(r);
                        break;
                    default:
                        throw new Exception("Unrecognised child type.");
                }
            }
        }

        string IHierarchyNode.TypeName => "Location";
        /// <summary>
        /// Identifier is the raw Name and can be null, unlike ToString, which substitutes text.
        /// </summary>
        string IHierarchyNode.Identifier => Name;
    }
}
