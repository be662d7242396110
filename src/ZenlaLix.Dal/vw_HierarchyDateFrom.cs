/*
 * One node of a typed hierarchy, with a nullable parent Guid, a HasChildren flag, a state string
 * and the latest test date.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_HierarchyDateFrom
    {
        public Guid Id { get; set; }
        public String Name { get; set; }
        public String Type { get; set; }
        /// <summary>
        /// A null ParentId marks a top-level node.
        /// </summary>
        public Guid? ParentId { get; set; }
        public int CustomerId { get; set; }
        public bool HasChildren { get; set; }
        public DateTime? LatestTestDate { get; set; }
        public String State { get; set; }
        public string SortOrder { get; set; }
        public int? ClassId { get; set; }
    }
}
