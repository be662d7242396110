/*
 * Action item belonging to one RiskAssessment, exposed as a leaf IHierarchyNode whose ParentId
 * reads and writes RiskAssessmentId and whose parent is the RiskAssessment navigation property.
 */
namespace ZenlaLix.Dal
{
    using System;
	using System.Collections.Generic;

	public class RiskAssessmentAction : IHierarchyNode, IBaseClass
    {
        #region implementation of IHierarchyNode
        Guid IHierarchyNode.Id { get => Id; set => Id = value; }
        public Guid ParentId { get => RiskAssessmentId; set => RiskAssessmentId = value; }
        /// <summary>
        /// An empty ChildTypes array means walkers such as PatDataset.PopulateCustomerId and
        /// AddItemCounts stop here without calling Children.
        /// </summary>
        IEnumerable<Type> IHierarchyNode.ChildTypes => new Type[0];
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            // Throws for any argument; callers are expected to consult ChildTypes, which is empty,
            // before asking.
            throw new System.InvalidOperationException();
        }

        public IHierarchyNode Parent { get => RiskAssessment; }

        public void AddChildren(IList<IHierarchyNode> children)
        {
            throw new NotImplementedException();
        }

        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            throw new NotImplementedException();
        }

        public string TypeName { get => "RiskAction"; }

        public string Identifier { get => throw new NotImplementedException(); }
        #endregion

        public System.Guid Id { get; set; }
    	public System.Guid RiskAssessmentId { get; set; }
        public string Action { get; set; }
        public string ByWhom { get; set; }
        public System.DateTime ByWhen { get; set; }
        public bool Completed { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// When a PatDataset walk reaches this node, PopulateCustomerId overwrites this with the
        /// dataset's CustomerId.
        /// </summary>
        public int CustomerId { get; set; }
    
        public virtual RiskAssessment RiskAssessment { get; set; }
    }
}
