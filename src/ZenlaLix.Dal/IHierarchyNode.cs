using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// A node of the Client > Site > Location > Asset > Test > TestResult hierarchy.
    /// </summary>
    public interface IHierarchyNode
    {
        Guid Id { get; set; }

        /// <summary>
        /// For an asset this is its LocationId.
        /// </summary>
        Guid ParentId { get; set; }

        int CustomerId { get; set; }

        IEnumerable<Type> ChildTypes { get; }

        /// <summary>
        /// Asset throws for a type not listed in ChildTypes.
        /// </summary>
        IList<IHierarchyNode> Children(Type childType);

        IHierarchyNode Parent { get; }

        void AddChildren(IList<IHierarchyNode> children);

        void RemoveChildren(IList<IHierarchyNode> children);

        string TypeName { get; }

        string Identifier { get; }
    }
}
