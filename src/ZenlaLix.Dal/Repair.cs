/*
 * Stores one repair record for an asset and exposes it as a leaf IHierarchyNode whose parent is
 * Asset, with ParentId reading and writing AssetId. It declares no child types, so Children,
 * AddChildren and RemoveChildren all throw; recursive walkers that iterate ChildTypes first never
 * reach them.
 */
namespace ZenlaLix.Dal
{
    using System;
	using System.Collections.Generic;
    using Attributes;

	public class Repair : IHierarchyNode, IBaseClass
    {
        /// <summary>
        /// Builds a content key by XOR-ing the hash codes of Date, EquipmentFault, ActionTaken,
        /// Person, Notes and Image, each passed through ShiftAndWrap, with a null field adding 0;
        /// Id, AssetId, Cost and the audit fields do not count. Image is a byte array, whose hash
        /// code is per instance, so two equal images held in separate arrays give different keys.
        /// </summary>
        public string Identifier { get => (Date.GetHashCode().ShiftAndWrap(0) ^ (EquipmentFault == null ? 0 : EquipmentFault.GetHashCode()).ShiftAndWrap(3) ^ (ActionTaken == null ? 0 : ActionTaken.GetHashCode()).ShiftAndWrap(6) ^ (Person == null ? 0 : Person.GetHashCode()).ShiftAndWrap(9)  ^  (Notes == null ? 0 : Notes.GetHashCode()).ShiftAndWrap(15) ^ (Image == null ? 0 : Image.GetHashCode()).ShiftAndWrap(18)).ToString(); }

        #region implementation of IHierarchyNode
        Guid IHierarchyNode.ParentId { get => AssetId; set => AssetId = value; }
        IEnumerable<Type> IHierarchyNode.ChildTypes => new Type[0];
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            throw new System.InvalidOperationException();
        }
        IHierarchyNode IHierarchyNode.Parent { get => Asset; }

        string IHierarchyNode.TypeName { get => "Repair"; }

        void IHierarchyNode.AddChildren(IList<IHierarchyNode> children)
        {
            throw new System.InvalidOperationException("Repair has no child items.");
        }

        void IHierarchyNode.RemoveChildren(IList<IHierarchyNode> children)
        {
            throw new System.InvalidOperationException("Repair has no child items.");
        }

        #endregion

        public System.Guid Id { get; set; }

        public System.Guid AssetId { get; set; }

        public System.DateTime Date { get; set; }

        public string EquipmentFault { get; set; }

        public string ActionTaken { get; set; }

        public string Person { get; set; }

        public Nullable<decimal> Cost { get; set; }

        public string Notes { get; set; }

        public byte[] Image { get; set; }

        public System.DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public System.DateTime ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }
        public int CustomerId { get; set; }

        public virtual Asset Asset { get; set; }
    }
}
