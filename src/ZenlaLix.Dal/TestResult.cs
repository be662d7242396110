/*
 * A single measured item inside a test, holding description, reading, unit, limit, output and a
 * status code, and acting as a leaf of the hierarchy through IHierarchyNode. Its parent is the
 * Test, reached through TestId and the Test navigation property. It has no children and no Guid
 * id, so those interface members throw. Its Identifier is a hash of content fields, which Test
 * parses with long.Parse and combines when comparing result sets.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    public class TestResult : IHierarchyNode, IBaseClass
    {
        /// <summary>
        /// Creates a friendly ToString for the object, excluding the time.
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString() => (StatusId + ": " + Description + " " + Result + Unit + (Limit == null ? "" : " (Limit " + Limit + ")") + (Output == null ? "" : " (Output " + Output + ")")).Trim();

        #region IHierarchyNode

        /// <summary>
        /// Results use an integer Id, not a Guid, so both getter and setter throw and hierarchy
        /// code must not read or write the id of a TestResult.
        /// </summary>
        Guid IHierarchyNode.Id { get => throw new InvalidOperationException("TestResult does not implement id."); set => throw new InvalidOperationException("TestResult does not implement id."); }
        /// <summary>
        /// Setting ParentId through the interface rewrites TestId, moving the result under a
        /// different test id.
        /// </summary>
        Guid IHierarchyNode.ParentId { get => TestId; set => TestId = value; }
        /// <summary>
        /// An empty array marks a leaf, so a caller that only asks for listed child types will not
        /// call Children.
        /// </summary>
        IEnumerable<Type> IHierarchyNode.ChildTypes => new Type[] {  };
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType) => throw new InvalidOperationException();
        IHierarchyNode IHierarchyNode.Parent => Test;

        /// <summary>
        /// Both child methods always throw, unlike Test, which turns an array into a list before
        /// changing its results.
        /// </summary>
        public void AddChildren(IList<IHierarchyNode> children)
        {
            throw new InvalidOperationException("TestResult has no child items.");
        }

        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            throw new InvalidOperationException("TestResult has no child items.");
        }

        string IHierarchyNode.TypeName => "TestResult";
        string IHierarchyNode.Identifier {
            get {
                    // Only Description, Result, Unit, StatusId and Limit feed the hash, so two
                    // results that differ only in Output, Id, TestId or audit fields get the same
                    // identifier; the text must stay integer-formatted because Test parses it as a
                    // long.
                    return (
                          Hashing.ShiftAndWrap(Description == null ? 0 : Description.GetHashCode(), 0)
                        ^ Hashing.ShiftAndWrap(Result == null ? 0 : Result.GetHashCode(), 3)
                        ^ Hashing.ShiftAndWrap(Unit == null ? 0 : Unit.GetHashCode(), 6)
                        ^ Hashing.ShiftAndWrap(StatusId == null ? 0 : StatusId.GetHashCode(), 9)
                        ^ Hashing.ShiftAndWrap(Limit == null ? 0 : Limit.GetHashCode(), 15)
                        ).ToString();
            }
        }

        #endregion

        public int Id { get; set; }
        public Guid TestId { get; set; }
        public string Description { get; set; }
        public string Result { get; set; }
        public string Output { get; set; }
        public string Unit { get; set; }
        public string StatusId { get; set; }
        public string Limit { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public int CustomerId { get; set; }

        public virtual TestStatus TestStatus { get; set; }
        public virtual Test Test { get; set; }
    }
}
