/*
 * A flat row with no logic that puts client, site and location ids and names, including the site
 * address, alongside risk fields and action fields.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ReportView_Risk
    {
        public Guid ClientId { get; set; }

        public string ClientName { get; set; }

        public Guid SiteId { get; set; }

        public string SiteName { get; set; }

        public string SiteAddress { get; set; }

        public Guid LocationId { get; set; }

        public string LocationName { get; set; }

        /// <summary>
        /// A string here, while vw_TestTagView_Export_Actions holds RiskId as a Guid.
        /// </summary>
        public string RiskId { get; set; }

        public string RiskDescription { get; set; }

        public string WhoMightBeHarmed { get; set; }

        public string CurrentControls { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Impact and Probability are plain strings, so no numeric scale is enforced.
        /// </summary>
        public string Impact { get; set; }

        public string Probability { get; set; }

        public string Action { get; set; }

        public string ByWhom { get; set; }

        /// <summary>
        /// ByWhen and Completed are both nullable, so a row need carry neither.
        /// </summary>
        public DateTime? ByWhen { get; set; }

        public bool? Completed { get; set; }
    }
}
