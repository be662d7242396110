using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Models
{
    /// <summary>
    /// Class representing a formatted test (Dal.TestResult before comparison char is removed, and units added)
    /// </summary>
    public class TestDetail
    {
        /// <summary>
        /// Marks the detail as Full.
        /// </summary>
        public TestDetail(string testType, TestStatus status, string value, string unit = "", string limit = null)
        {
            TestType = testType;
            Result = value;
            Unit = unit;
            Status = status;
            FullOrVisual = FullOrVisual.Full;
            Limit = limit;
        }

        /// <summary>
        /// A visual check has no value, unit or limit.
        /// </summary>
        public TestDetail(string testType, TestStatus status)
        {
            TestType = testType;
            Result = "";
            Unit = "";
            Status = status;
            FullOrVisual = FullOrVisual.Visual;
            Limit = null;
        }

        public TestDetail(TestType testType, TestStatus status, string value, string unit = "", string limit = null) : this(testType.ToString(), status, value, unit, limit)
        {
        }

        /// <summary>
        /// result must not be null. Its comparer and value go into Result and its unit into Unit;
        /// the limit is stored as its ToString text.
        /// </summary>
        public TestDetail(TestType testType, TestStatus status, Measurement result, Measurement limit = null) : this(testType.ToString(), status, result.ComparerAndValue(), result.Unit, limit?.ToString())
        {
        }

        public TestDetail(TestType testType, TestStatus status) : this(testType.ToString(), status)
        {
        }

        public string TestType { get; set; }
        public string Result { get; set; }
        public string Unit { get; set; }
        public TestStatus Status { get; set; }
        public FullOrVisual FullOrVisual { get; set; }
        public string Limit { get; set; }

        /// <summary>
        /// For example, status "R", type "Insulation", result "&gt;299", unit "M" and limit "1"
        /// give "R: Insulation &gt;299M (Limit 1)". Trim drops the space when Result and Unit are
        /// both empty.
        /// </summary>
        public override string ToString() => $"{Status.Id}: {TestType} {Result}{Unit}{((Limit == null) ? "" : " (Limit " + Limit + ")")}".Trim();
    }
}
