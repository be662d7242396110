/*
 * A flat row with no logic that links the client, site, location and asset ids and names with one
 * repair's fault, action, cost, user, date and notes. Asset and repair images are carried as raw
 * bytes.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ReportView_Repair
    {
        public Guid ClientId { get; set; }

        public string ClientName { get; set; }

        public Guid SiteId { get; set; }

        public string SiteName { get; set; }

        public string SiteAddress { get; set; }

        public Guid LocationId { get; set; }

        public string LocationName { get; set; }

        public Guid AssetId { get; set; }

        public string AssetCode { get; set; }

        public string AssetDescription { get; set; }

        public byte[] AssetImage { get; set; }

        public byte[] RepairImage { get; set; }

        public string EquipmentFault { get; set; }

        public string ActionTaken { get; set; }

        /// <summary>
        /// Nullable, so a missing cost stays null rather than becoming zero.
        /// </summary>
        public decimal? Cost { get; set; }

        public string User { get; set; }

        /// <summary>
        /// RepairDate is required, while DecommissionDate is nullable.
        /// </summary>
        public DateTime RepairDate { get; set; }

        public string Notes { get; set; }

        public DateTime? DecommissionDate { get; set; }
    }
}
