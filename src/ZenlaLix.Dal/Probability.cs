/*
 * Lookup record with an integer id and a description plus audit fields, linked to the risk
 * assessments that refer to it.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    public class Probability : IBaseClass
    {
        public Probability()
        {
            // Starting with an empty set means RiskAssessments is never null on a new instance, so
            // items can be added at once.
            this.RiskAssessments = new HashSet<RiskAssessment>();
        }

        public int Id { get; set; }
        public string Description { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public virtual ICollection<RiskAssessment> RiskAssessments { get; set; }
    }
}
