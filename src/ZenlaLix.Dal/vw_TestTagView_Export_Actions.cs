/*
 * A flat row with no logic for one action. It is keyed by an integer MasterCustomerId and by Guid
 * client, site, location and risk ids, each given with its name.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_TestTagView_Export_Actions
    {
        public int MasterCustomerId { get; set; }

        public Guid ClientId { get; set; }

        public string Client { get; set; }

        public Guid SiteId { get; set; }

        public string Site { get; set; }

        public Guid LocationId { get; set; }

        public string Location { get; set; }

        public Guid RiskId { get; set; }

        public string Risk { get; set; }

        public string RiskDescription { get; set; }

        public string Action { get; set; }

        public string ByWhom { get; set; }

        /// <summary>
        /// ByWhen and Completed are non-nullable here, while vw_ReportView_Risk holds both as
        /// nullable.
        /// </summary>
        public DateTime ByWhen { get; set; }

        public bool Completed { get; set; }
    }
}
