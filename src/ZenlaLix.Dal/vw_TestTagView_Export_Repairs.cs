/*
 * A flat row with no logic for one repair on one asset. It holds the integer MasterCustomerId and
 * the Guid ids of the client, site, location and asset next to their names.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_TestTagView_Export_Repairs
    {
        public int MasterCustomerId { get; set; }

        public Guid ClientId { get; set; }

        public string Client { get; set; }

        public Guid SiteId { get; set; }

        public string Site { get; set; }

        public Guid LocationId { get; set; }

        public string Location { get; set; }

        public Guid AssetId { get; set; }

        public string Asset { get; set; }

        public string AssetDescription { get; set; }

        /// <summary>
        /// Date is required, while Cost is a nullable decimal, so a missing cost stays null rather
        /// than zero.
        /// </summary>
        public DateTime Date { get; set; }

        public string EquipmentFault { get; set; }

        public string ActionTaken { get; set; }

        public string RepairedBy { get; set; }

        public decimal? Cost { get; set; }

        public string Notes { get; set; }
    }
}
