/*
 * Risk assessment entity that sits in the hierarchy under a Location, with ParentId mapped onto
 * LocationId, and has RiskAssessmentActions as its only child type. Children hands out a new list
 * copied from that collection, while AddChildren and RemoveChildren throw, so actions are changed
 * through RiskAssessmentActions directly.
 */
namespace ZenlaLix.Dal
{
    using System;
	using System.Collections.Generic;
    using System.Linq;

	public class RiskAssessment : IHierarchyNode, IBaseClass
    {
        #region implementation of IHierarchyNode
        Guid IHierarchyNode.Id { get => Id; set { Id = value; } }
        public Guid ParentId { get => LocationId; set { LocationId = value; } }
        IEnumerable<Type> IHierarchyNode.ChildTypes => new[] { typeof(RiskAssessmentAction)};
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            switch (childType)
            {
                case Type t when t == typeof(RiskAssessmentAction):
                    // ToList copies, so adding to or removing from the returned list leaves
                    // RiskAssessmentActions unchanged.
                    return RiskAssessmentActions.ToList<IHierarchyNode>();
                default:
                    // Any other type, null included, throws; the ?. keeps a null type from raising
                    // a NullReferenceException while the message is built.
                    throw new InvalidOperationException($"This type does not have children of the requested type {childType?.Name}.");
            }
        }

        public IHierarchyNode Parent { get => Location; }

        public void AddChildren(IList<IHierarchyNode> children)
        {
            throw new NotImplementedException();
        }

        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// "Risk" is not among the keys PatDataset.GetItemCounts seeds, so if a count walk reaches
        /// this node AddItemCounts adds a new "Risk" entry rather than failing.
        /// </summary>
        public string TypeName { get => "Risk"; }

        public string Identifier { get => RiskId; }
        #endregion

        public RiskAssessment()
        {
            this.RiskAssessmentActions = new HashSet<RiskAssessmentAction>();
        }

        public System.Guid Id { get; set; }
        public string RiskId { get; set; }
    	public System.Guid LocationId { get; set; }
        public Nullable<int> UserId { get; set; }
        public string Description { get; set; }
        public string WhoMightBeHarmed { get; set; }
        public string CurrentControls { get; set; }
        public int ImpactId { get; set; }
        public int ProbabilityId { get; set; }
        public byte[] Image { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public int CustomerId { get; set; }

        public virtual Impact Impact { get; set; }
        public virtual Location Location { get; set; }
        public virtual Probability Probability { get; set; }
        public virtual ICollection<RiskAssessmentAction> RiskAssessmentActions { get; set; }
        public virtual User User { get; set; }
    }
}
