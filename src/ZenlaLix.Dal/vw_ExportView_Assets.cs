/*
 * One flattened asset row: customer and client keys, a modified timestamp, the client, site and
 * location names, the asset's descriptive fields, and its next test date and last result.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ExportView_Assets
    {
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public DateTime ModifiedDate { get; set; }

        public string ClientName { get; set; }
        public string SiteName { get; set; }
        public string LocationName { get; set; }

        public string AssetId { get; set; }
        public string Description { get; set; }
        public string AssetType { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// RetestPeriod, RetestPeriodVisual, Fuse and NextTestDate are nullable, and Fuse is a
        /// double, so it can hold fractional values.
        /// </summary>
        public Int32? RetestPeriod { get; set; }
        public Int32? RetestPeriodVisual { get; set; }
        public string Notes { get; set; }
        public string SerialNumber { get; set; }
        public Double? Fuse { get; set; }
        public string Class { get; set; }
        public string CustomFieldValues { get; set; }

        public DateTime? NextTestDate { get; set; }
        public string LastTestResult { get; set; }
    }
}
