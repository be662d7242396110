/*
 * One risk assessment row with client, site and location names, the assessment's Guid key, its
 * text fields and integer impact and probability ids.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ExportView_RiskAssessments
    {
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public DateTime ModifiedDate { get; set; }

        public string ClientName { get; set; }
        public string SiteName { get; set; }
        public string LocationName { get; set; }

        /// <summary>
        /// The key property is the lowercase id, not Id as in the other export rows.
        /// </summary>
        public Guid id { get; set; }
        public string User { get; set; }
        public string Description { get; set; }
        public string WhoMightBeHarmed { get; set; }
        public string CurrentControls { get; set; }
        /// <summary>
        /// ImpactId and ProbabilityId are required ints, so every row has both.
        /// </summary>
        public int ImpactId { get; set; }
        public int ProbabilityId { get; set; }
    }
}
