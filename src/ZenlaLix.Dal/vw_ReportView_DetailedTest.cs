/*
 * A flat row with no logic that spans the client, site, location, asset and test levels. It has a
 * Guid id for each level plus the asset's string code. The measurement fields TestType, Result,
 * Unit, Limit and Status are all strings, so values arrive as text with no numeric typing.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ReportView_DetailedTest
    {
        public Guid ClientId { get; set; }

        public string ClientName { get; set; }

        public Guid SiteId { get; set; }

        public string SiteName { get; set; }

        public string SiteAddress { get; set; }

        public Guid LocationId { get; set; }


        public string LocationName { get; set; }

        public Guid AssetId { get; set; }

        public Guid TestId { get; set; }

        public string AssetCode { get; set; }

        public string AssetDescription { get; set; }

        public string Make { get; set; }

        public string SerialNumber { get; set; }

        public string AssetNotes { get; set; }

        public string TestTag { get; set; }

        public DateTime TestDate { get; set; }

        public string TestNotes { get; set; }

        public string OverallResult { get; set; }

        public string TestType { get; set; }

        public string Result { get; set; }

        public string Unit { get; set; }

        public string Limit { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Both images are raw byte arrays carried on each row.
        /// </summary>
        public byte[] TestImage { get; set; }

        public byte[] AssetImage { get; set; }

        public string User { get; set; }

        /// <summary>
        /// Nullable, while TestDate is required on every row.
        /// </summary>
        public DateTime? DecommissionDate { get; set; }

        public string Category { get; set; }

        public string Standard { get; set; }

        public string ProcedureRef { get; set; }
    }
}
