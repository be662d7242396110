/*
 * One test row with client, site and location names, the asset's text id, the test's Guid Id,
 * instrument type and serial, the date, notes, person, two test codes, a name, a ReportComplete
 * flag and a tag.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ExportView_Tests
    {
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public DateTime ModifiedDate { get; set; }

        public string ClientName { get; set; }
        public string SiteName { get; set; }
        public string LocationName { get; set; }

        public string AssetId { get; set; }
        public Guid Id { get; set; }
        public string InstrumentType { get; set; }
        public string InstrumentSerial { get; set; }
        public DateTime Date { get; set; }
        public string Notes { get; set; }
        public string Person { get; set; }
        public string TestCode1 { get; set; }
        public string TestCode2 { get; set; }
        public string Name { get; set; }
        public bool ReportComplete { get; set; }
        public string TestTag { get; set; }
    }
}
