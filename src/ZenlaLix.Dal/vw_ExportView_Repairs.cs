/*
 * One repair row with customer and client keys, client, site and location names, and the repair's
 * date, fault, action, cost, person and notes.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ExportView_Repairs
    {
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public DateTime ModifiedDate { get; set; }

        public string ClientName { get; set; }
        public string SiteName { get; set; }
        public string LocationName { get; set; }

        public string AssetId { get; set; }
        public DateTime Date { get; set; }
        public string EquipmentFault { get; set; }
        public string ActionTaken { get; set; }
        /// <summary>
        /// Cost is a nullable decimal, so a repair may carry no cost at all.
        /// </summary>
        public Decimal? Cost { get; set; }
        public string Person { get; set; }
        public string Notes { get; set; }
    }
}
