using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZenlaLix.Dal.Attributes;


namespace ZenlaLix.Dal
{
    [MetadataType(typeof(TestMetadata))]

    public class Test : IHierarchyNode, IBaseClass
    {
        /// <summary>
        /// Creates an empty (invalid) test instance to act as a placeholder.
        /// </summary>
        /// <returns>An invalid test instance.</returns>
        public static Test Empty()
        {
            // Both AssetId and Id are Guid.Empty, which marks the instance as a placeholder.
            return new Test { AssetId = Guid.Empty };
        }

        /// <summary>
        /// Calculates the overall result of a test based on the status code returned from every test result item.
        /// </summary>
        /// <returns>The overall test result ("P", "F" or null).</returns>
        public string GetOverallResult()
        {
            // Any "F" result wins over any "P". No results, or only other status codes, gives
            // null. For example, results P, P, F give "F".
            return TestResults.Any(r => r.StatusId == "F")
                ? "F"
                : TestResults.Any(r => r.StatusId == "P")
                    ? "P"
                    : null;
        }

        /// <summary>
        /// Calculates the overall result of a test based on the status code returned from every test result item.
        /// </summary>
        /// <returns>A one-character description of the overall test result ("P", "F" or null).</returns>
        [DoesNotMapToDBDataField]
        [JsonIgnore]
        public string OverallResult => GetOverallResult();

        /// <summary>
        /// Calculates the overall result of a test based on the status code returned from every test result item.
        /// </summary>
        /// <returns>A long-format description of the overall test result ("Pass", "Fail" or "N/A").</returns>
        [DoesNotMapToDBDataField]
        [JsonIgnore]
        public string OverallResultDescription
        {
            get 
            {
                // A null OverallResult falls through to "N/A".
                switch (OverallResult)
                {
                    case "P":
                        return "Pass";

                    case "F":
                        return "Fail";

                    default:
                        return "N/A";
                }
            }
        }
        /// <summary>
        /// Creates a friendly ToString for the object, including the test result counts.
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString() => $@"{(string.IsNullOrEmpty(Name) ? "Test" : Name + " test")} with {TestResults.Count} results on {Date}: {GetOverallResult()}";

        #region IHierarchyNode

        Guid IHierarchyNode.Id { get => Id; set => Id = value; }
        Guid IHierarchyNode.ParentId { get => AssetId; set => AssetId = value; }
        IEnumerable<Type> IHierarchyNode.ChildTypes => new[] { typeof(TestResult) };
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            if (childType == typeof(TestResult))
            {
                return TestResults.ToList<IHierarchyNode>();
            }
            throw new InvalidOperationException("This type does not have children of the requested type " + childType?.Name + ".");
        }
        IHierarchyNode IHierarchyNode.Parent => Asset;

        public void AddChildren(IList<IHierarchyNode> children)
        {
            // Arrays are fixed-size and Add would throw, so TestResults is converted to a list
            // first. RemoveChildren does the same.
            if (TestResults.GetType().IsArray)
                TestResults = TestResults.ToList();
               
            foreach (var c in children)
            {
                TestResults.Add((TestResult)c);
            }
        }

        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            if (TestResults.GetType().IsArray)
                TestResults = TestResults.ToList();
               
             foreach (var c in children)
            {
                TestResults.Remove((TestResult)c);
            }
        }

        string IHierarchyNode.TypeName => "Test";

        [DoesNotMapToDBDataField]
        [JsonIgnore]
        public bool OverwriteExistingName { get; set; }
        /// <summary>
        /// Two tests with equal hashed fields and equal result identifiers get the same Identifier.
        /// HandleDuplicateDescendants then merges them. string.GetHashCode is not guaranteed to be
        /// stable across processes or runtimes, so this value should only be compared within one
        /// run.
        /// </summary>
        string IHierarchyNode.Identifier {
            get {
                // NB: this includes the date.
                return (HashOfTestWithoutResultsOnly() ^ HashOfResults()).ToString();
                
            }
        }

        /// <summary>
        /// Both sides are hashed with other's OverwriteExistingName, so the name is ignored on both
        /// sides or on neither. A null other throws NullReferenceException.
        /// </summary>
        public bool Equals(Test other)
        {
            if (HashOfTestWithoutResultsOnly(other.OverwriteExistingName) != other.HashOfTestWithoutResultsOnly(other.OverwriteExistingName))
                return false;
            if (HashOfResults() != other.HashOfResults())
                return false;
            return true;
        }

        /// <summary>
        /// XOR makes the result order irrelevant. Each TestResult Identifier must parse as a long,
        /// or long.Parse throws.
        /// </summary>
        private long HashOfResults()
        {
            long hash = 0;
            foreach (IHierarchyNode tr in TestResults)
                hash ^= Hashing.ShiftAndWrap(long.Parse(tr.Identifier), 27);
            return hash;
        }
        /// <summary>
        /// Id, AssetId, Image, TestTag, Standard and the audit fields are not hashed, so tests
        /// differing only in those compare equal. ignoreName drops Name as well.
        /// </summary>
        private long HashOfTestWithoutResultsOnly(bool ignoreName = false)
        {
            return
                  Hashing.ShiftAndWrap(InstrumentType == null ? 0 : InstrumentType.GetHashCode(), 0)
                ^ Hashing.ShiftAndWrap(InstrumentSerial == null ? 0 : InstrumentSerial.GetHashCode(), 3)
                  ^ Hashing.ShiftAndWrap(Date.GetHashCode(), 6)
                ^ Hashing.ShiftAndWrap(Notes == null ? 0 : Notes.GetHashCode(), 9)
                ^ Hashing.ShiftAndWrap(Person == null ? 0 : Person.GetHashCode(), 15)
                ^ Hashing.ShiftAndWrap(TestCode1 == null ? 0 : TestCode1.GetHashCode(), 18)
                ^ Hashing.ShiftAndWrap(TestCode2 == null ? 0 : TestCode2.GetHashCode(), 21)
                ^ (ignoreName ? 0 :Hashing.ShiftAndWrap(Name == null ? 0 : Name.GetHashCode(), 24));
        }
        #endregion

        public Test()
        {
            // Both collections start non-null, so Children, the hashes and ToString can use them
            // without null checks.
            TestResults = new HashSet<TestResult>();
            Files = new HashSet<File>();
        }

        public Guid Id { get; set; }
        public Guid AssetId { get; set; }
        public string InstrumentType { get; set; }
        public string InstrumentSerial { get; set; }
        public DateTime Date { get; set; }
        public string Notes { get; set; }
        public byte[] Image { get; set; }
        public string Person { get; set; }
        public string TestCode1 { get; set; }
        public string TestCode2 { get; set; }
        public string TestTag { get; set; }
        public string Name { get; set; }
        public bool ReportComplete { get; set; }
        public int? CategoryId { get; set; }
        public string Standard { get; set; }
        public string ProcedureRef { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public int CustomerId { get; set; }
        public int IsVisual { get; set; }

        public virtual TestCategory TestCategory { get; set; }
        public virtual ICollection<TestResult> TestResults { get; set; }
        public virtual ICollection<File> Files { get; set; }
        public virtual Asset Asset { get; set; }
    }
    /// <summary>
    /// Referenced by the MetadataType attribute on Test, so IsVisual is treated as not mapped to a
    /// database field.
    /// </summary>
    public class TestMetadata
    {
        [DoesNotMapToDBDataField]
        public int IsVisual { get; set; }
    }
}
