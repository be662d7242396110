/*
 * Asset entity that is also an IHierarchyNode. Its parent is its Location, because ParentId reads
 * and writes LocationId, and its children are its Tests and Repairs. The constructor starts every
 * collection empty, so a new asset can take children before it is loaded from anywhere. Most
 * hierarchy members are explicit, so they are reachable only through the interface. AddChildren
 * and RemoveChildren are public and edit the same Tests and Repairs collections that Children and
 * LatestTest read. LatestTest and HasActiveQuarantine are computed only from whatever is in the
 * in-memory collections, and both are excluded from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZenlaLix.Dal.Attributes;

namespace ZenlaLix.Dal
{
    [MetadataType(typeof(HierarchyNodeMetadata))]
    public class Asset : IBaseClass, IHierarchyNode
    {
        /// <summary>
        /// Empty HashSets mean callers can call Add or Any without a null check on a newly created
        /// asset.
        /// </summary>
        public Asset()
        {
            AssetDecommissions = new HashSet<AssetDecommission>();
            AssetQuarantines = new HashSet<AssetQuarantine>();
            Files = new HashSet<Dal.File>();
            ImportMappings = new HashSet<ImportMapping>();
            Repairs = new HashSet<Repair>();
            Tests = new HashSet<Test>();
            Calendars = new HashSet<Calendar>();
            DataTags = new HashSet<DataTag>();
        }

        public System.Guid Id { get; set; }
        public string AssetId { get; set; }
        public string Description { get; set; }
        public string Make { get; set; }
        public System.Guid LocationId { get; set; }
        public Nullable<int> RetestPeriod { get; set; }
        public Nullable<int> RetestPeriodUnitId { get; set; }
        public Nullable<int> RetestPeriodVisual { get; set; }
        public Nullable<int> RetestPeriodVisualUnitId { get; set; }
        public string Notes { get; set; }
        public string SerialNumber { get; set; }
        public Nullable<int> ClassId { get; set; }
        public Nullable<double> Fuse { get; set; }
        public byte[] Image { get; set; }
        public Nullable<int> TypeId { get; set; }
        public Nullable<System.DateTime> DecommissionDate { get; set; }
        public byte[] TestSequence { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public Nullable<int> InspectionPeriod { get; set; }
        public Nullable<int> InspectionPeriodUnitId { get; set; }
        public string TestGroup { get; set; }
        public int CustomerId { get; set; }
        public Nullable<System.DateTime> EndOfLifeDate { get; set; }
        public string Model { get; set; }
        public string CustomFieldValues { get; set; }
        public string SortOrder { get; set; }
        public string InspectionCategoriesJson { get; set; }

        public virtual AssetClass AssetClass { get; set; }
        public virtual ICollection<AssetDecommission> AssetDecommissions { get; set; }
        public virtual ICollection<AssetQuarantine> AssetQuarantines { get; set; }
        public virtual Location Location { get; set; }
        public virtual RetestPeriodUnit RetestPeriodUnit { get; set; }
        public virtual RetestPeriodUnit RetestPeriodUnit1 { get; set; }
        public virtual ICollection<File> Files { get; set; }
        public virtual ICollection<ImportMapping> ImportMappings { get; set; }
        public virtual ICollection<Repair> Repairs { get; set; }
        public virtual ICollection<Test> Tests { get; set; }
        public virtual ICollection<Calendar> Calendars { get; set; }
        public virtual ICollection<DataTag> DataTags { get; set; }
        public virtual CustomerAssetType CustomerAssetType { get; set; }


        /// <summary>
        /// Gives the business identifier followed by the quoted description, for example A17
        /// "Drill".
        /// </summary>
        public override string ToString()
        {
            return AssetId + " \"" + Description + "\"";
        }

        #region IHierarchyNode implementation

        /// <summary>
        /// Forwards to the Guid Id, so the hierarchy and the entity share a single key.
        /// </summary>
        Guid IHierarchyNode.Id
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
            }
        }

        /// <summary>
        /// Setting ParentId writes LocationId, which moves the asset to another location.
        /// </summary>
        Guid IHierarchyNode.ParentId
        {
            get
            {
                return LocationId;
            }
            set
            {
                LocationId = value;
            }
        }

        /// <summary>
        /// Lists exactly the two types that Children accepts, and returns a new array on each call.
        /// </summary>
        IEnumerable<Type> IHierarchyNode.ChildTypes
        {
            get
            {
                return new[] { typeof(Test), typeof(Repair) };
            }
        }

        /// <summary>
        /// Returns a new list copied from the collection, so editing the result does not change
        /// Tests or Repairs. Any other type, or null, falls to the default branch and throws.
        /// </summary>
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            switch (childType)
            {
                case var t when (t == typeof(Test)):
                    return Tests.ToList<IHierarchyNode>();
                case var t when (t == typeof(Repair)):
                    return Repairs.ToList<IHierarchyNode>();
                default:
                    throw new InvalidOperationException("This type does not have children of the requested type " + childType?.Name + ".");
            }
        }

        /// <summary>
        /// Read-only; it returns the Location navigation property and is null when that property is
        /// unset.
        /// </summary>
        IHierarchyNode IHierarchyNode.Parent
        {
            get
            {
                return Location;
            }
        }

        // This method is called when child entities are added to the parent
        // collection. If that happens while the parent entity was not 
        // attached to a context, any child collections will always be empty.
        public void AddChildren(IList<IHierarchyNode> children)
        {
            // If the child collection hasn't been properly initialised then do so.
            if (Tests.GetType().IsArray)
                Tests = Tests.ToList();
            // An array cannot grow, and its ICollection Add and Remove throw
            // NotSupportedException, so an array is copied into a List before the loop.
            if (Repairs.GetType().IsArray)
                Repairs = Repairs.ToList();

            // Each child is routed by its runtime type. If an unrecognised child appears partway
            // through, the children before it have already been added when the exception is
            // thrown.
            foreach (var child in children)
            {
                switch (child)
                {
                    case Test test:
                        Tests.Add(test);
                        break;
                    case Repair repair:
                        Repairs.Add(repair);
                        break;
                    default:
                        throw new Exception("Unrecognised child type.");
                }
            }
        }

        /// <summary>
        /// Mirrors AddChildren, converting arrays and routing by type. Removing a child that is not
        /// present is silently ignored, because the bool result of Remove is discarded.
        /// </summary>
        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            // If the child collection hasn't been properly initialised then do so.
            if (Tests.GetType().IsArray)
                Tests = Tests.ToList();
            if (Repairs.GetType().IsArray)
                Repairs = Repairs.ToList();

            foreach (var child in children)
            {
                switch (child)
                {
                    case Test test:
                        Tests.Remove(test);
                        break;
                    case Repair repair:
                        Repairs.Remove(repair);
                        break;
                    default:
                        // Children earlier in the list have already been removed by the time this
                        // exception is thrown.
                        throw new Exception("Unrecognised child type.");
                }
            }
        }

        /// <summary>
        /// A fixed label that stays the same whatever the asset's data.
        /// </summary>
        string IHierarchyNode.TypeName
        {
            get
            {
                return "Asset";
            }
        }

        /// <summary>
        /// Exposes the business AssetId string rather than the Guid key.
        /// </summary>
        string IHierarchyNode.Identifier
        {
            get
            {
                return AssetId;
            }
        }

        /// <summary>
        /// Orders by Date descending, then OverallResult descending, then CreatedDate descending.
        /// For two tests with the same Date and the same result, the one created later wins.
        /// Returns null when Tests is empty.
        /// </summary>
        [JsonIgnore]
        [DoesNotMapToDBDataField]
        public Test LatestTest
        {
            get
            {
                return Tests.OrderByDescending(m => m.Date).ThenByDescending(m => m.OverallResult).ThenByDescending(m => m.CreatedDate).FirstOrDefault();
            }
        }

        #endregion IHierarchyNode implementation

        /// <summary>
        /// True when at least one quarantine has no ReturnDate; false when there are no quarantines
        /// at all.
        /// </summary>
        [JsonIgnore]
        [DoesNotMapToDBDataField]
        public bool HasActiveQuarantine
        {
            get
            {
                return AssetQuarantines.Any() && AssetQuarantines.Any(a => !a.ReturnDate.HasValue);
            }
        }
    }
}
