/*
 * One action row linked to its assessment by RiskAssessmentId, with action text, ByWhom, a
 * required ByWhen date and a Completed flag.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ExportView_RiskAssessmentActions
    {
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public DateTime ModifiedDate { get; set; }

        public Guid RiskAssessmentId { get; set; }
        public string Action { get; set; }
        public string ByWhom { get; set; }
        public DateTime ByWhen { get; set; }
        public bool Completed { get; set; }
    }
}
