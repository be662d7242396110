/*
 * One test within a Megger group, tied to its group and test type by int ids and matching
 * navigations. Duration, repetition, subtype and limit are all optional, and null leaves that
 * setting unset for this test.
 */
using System;

namespace ZenlaLix.Dal
{
    using System;
    
    public class MeggerGroupTest : IBaseClass
    {
        public int Id { get; set; }
        public int GroupId { get; set; }
        public int TestType { get; set; }
        public Nullable<int> Duration { get; set; }
        public Nullable<int> Repetition { get; set; }
        public Nullable<int> SubType { get; set; }
        /// <summary>
        /// A double, so the limit can be fractional; null means no limit is set.
        /// </summary>
        public Nullable<double> Limit { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    
        public virtual MeggerGroup MeggerGroup { get; set; }
        public virtual MeggerTestType MeggerTestType { get; set; }
    }

}
