/*
 * A flat row with no logic that pairs one test with a single set of TestType, Result, Unit, Limit,
 * Output and Status values. It repeats the client, site, location, asset and test ids and names on
 * every row.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_TestTagView_Export_TestResults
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

        public Guid TestId { get; set; }

        public string TestTag { get; set; }

        public DateTime TestDate { get; set; }

        public string TestType { get; set; }

        /// <summary>
        /// All of these measurement columns are strings, so numeric values arrive as text.
        /// </summary>
        public string Result { get; set; }

        public string Unit { get; set; }

        public string Limit { get; set; }

        public string Output { get; set; }

        public string Status { get; set; }
    }
}
