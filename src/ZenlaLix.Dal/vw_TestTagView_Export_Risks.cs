/*
 * A flat row with no logic for one risk under its client, site and location, keyed by an integer
 * MasterCustomerId.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_TestTagView_Export_Risks
    {
        public int MasterCustomerId { get; set; }

        public Guid ClientId { get; set; }

        public string Client { get; set; }

        public Guid SiteId { get; set; }

        public string Site { get; set; }

        public Guid LocationId { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// A string here, while vw_TestTagView_Export_Actions holds RiskId as a Guid.
        /// </summary>
        public string RiskId { get; set; }

        public string Description { get; set; }

        public string Impact { get; set; }

        public string Probability { get; set; }

        public string WhoMightBeHarmed { get; set; }

        public string CurrentControls { get; set; }

        /// <summary>
        /// Nullable, so a risk may carry no count rather than zero.
        /// </summary>
        public int? ActionsCount { get; set; }
    }
}
