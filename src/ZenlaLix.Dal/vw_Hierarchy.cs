/*
 * One node of a hierarchy listing, holding a Guid id, name, type text, an optional parent id, a
 * HasChildren flag, test dates and state as text, a sort order, an optional class id and a
 * customer id.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_Hierarchy
    {
        public string HierarchyAccess { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public Guid? ParentId { get; set; }
        public int CustomerId { get; set; }
        public bool HasChildren { get; set; }
        public string TestDates { get; set; }
        public string State { get; set; }
        public string SortOrder { get; set; }
        public int? ClassId { get; set; }
    }
}
