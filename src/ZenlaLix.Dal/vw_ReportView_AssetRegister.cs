/*
 * One asset register line: client, site and location keys and names, the site address, and the
 * asset's code, description, make, serial, type and authorised value as text.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ReportView_AssetRegister
    {
        public Guid ClientId { get; set; }
        public String ClientName { get; set; }
        public Guid SiteId { get; set; }
        public String SiteName { get; set; }
        public String SiteAddress { get; set; }
        public Guid LocationId { get; set; }
        public String LocationName { get; set; }
        public String AssetCode { get; set; }
        public String AssetDescription { get; set; }
        public String AssetMake { get; set; }
        public String AssetSerialNumber { get; set; }
        /// <summary>
        /// LastTest, NextTest and DecommissionDate are nullable, so an asset with no decommission
        /// date has a null DecommissionDate.
        /// </summary>
        public DateTime? LastTest { get; set; }
        public DateTime? NextTest { get; set; }
        public DateTime? DecommissionDate { get; set; }
        public String AssetType { get; set; }
        public String Authorised { get; set; }
    }
}
