using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// Defines the behaviour for a class that defines a test status.
    /// </summary>
    public class TestStatus : IBaseClass
    {
        public TestStatus()
        {
            // Only this constructor creates the collections; the id constructor does not chain
            // here, so DefaultTestTypes and TestResults stay null on those instances.
            DefaultTestTypes = new HashSet<DefaultTestType>();
            TestResults = new HashSet<TestResult>();
        }

        /// <summary>
        /// Creates a TestStatus based on a simple one-character code string.
        /// </summary>
        /// <param name="id">The simple test status code string to associate with.</param>
        public TestStatus(string id)
        {
            this.Id = id;
            // Codes are case-sensitive: "f" throws here, even though Parse accepts a description
            // in any casing.
            switch (id)
            {
                case "F":
                    Description = "Fail";
                    break;

                case "P":
                    Description = "Pass";
                    break;

                case "I":
                    Description = "Information";
                    break;

                case "R":
                    Description = "Repair";
                    break;

                case "S":
                    Description = "Skip";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(id), id, "Unrecognised id.");
            }
        }

        /// <summary>
        /// Gets a test status instance representing a failed test.
        /// </summary>
        public static TestStatus Fail { get => new TestStatus("F"); }

        /// <summary>
        /// Gets a test status instance representing a passed test.
        /// </summary>
        public static TestStatus Pass { get => new TestStatus("P"); }

        /// <summary>
        /// Gets a test status instance representing an information status.
        /// </summary>
        public static TestStatus Information { get => new TestStatus("I"); }

        /// <summary>
        /// Gets a test status instance representing a repair required.
        /// </summary>
        public static TestStatus Repair { get => new TestStatus("R"); }

        /// <summary>
        /// Gets a test status instance representing a skipped test.
        /// </summary>
        public static TestStatus Skip { get => new TestStatus("S"); }

        /// <summary>
        /// Returns the description of the test status.
        /// </summary>
        /// <returns>The description of the test status.</returns>
        public override string ToString()
        {
            // Null for an instance made by the parameterless constructor until Description is
            // assigned.
            return Description;
        }

        /// <summary>
        /// Parses the description from a test status and returns the shorthand code.
        /// </summary>
        /// <param name="description">The description of a test status.</param>
        /// <returns>The simple, one-character code (P, F, I, R, S) associated with the string, or an exception is thrown.</returns>
        public static string Parse(string description)
        {
            // Matching ignores case, so "PASS" and "pass" both return "P"; a null description
            // throws before the switch is reached.
            switch (description.ToLowerInvariant())
            {
                case "pass":
                    return "P";

                case "fail":
                    return "F";

                case "information":
                    return "I";

                case "repair":
                    return "R";

                case "skip":
                    return "S";

                default:
                    throw new ArgumentException("Unrecognised test status.");
            }
        }

        #region Equality overrides

        /// <summary>
        /// Equality compares Id ordinally and ignores Description and audit fields. Each access to
        /// Fail, Pass and the other static properties builds a new object, so two of them are equal
        /// by == but not by ReferenceEquals.
        /// </summary>
        public static bool operator == (TestStatus left, TestStatus right)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return string.Equals(left.Id, right.Id, StringComparison.Ordinal);
        }

        public static bool operator != (TestStatus left, TestStatus right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // Null and objects of any other type give false.
            return obj is TestStatus && this == (TestStatus)obj;
        }

        public override int GetHashCode()
        {
            // Hashes Id only, matching ==, so statuses equal by Id hash alike; a null Id hashes to
            // 0.
            return Id?.GetHashCode() ?? 0;
        }

        #endregion

        public string Id { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }

        public virtual ICollection<DefaultTestType> DefaultTestTypes { get; set; }
        public virtual ICollection<TestResult> TestResults { get; set; }
    }
}
