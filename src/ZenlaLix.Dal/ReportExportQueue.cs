/*
 * Queue entry for a report export requested by a user, holding the export parameters as JSON text,
 * the output blob reference and file name, a processed flag, the last download time and a Hangfire
 * job id, plus audit fields and the owning User.
 */
using System;

namespace ZenlaLix.Dal
{
    public class ReportExportQueue : IBaseClass
    {
        public long Id { get; set; }
        public int CustomerId { get; set; }
        public string Description { get; set; }
        public string ParametersJson { get; set; }
        public string BlobReference { get; set; }
        public string Filename { get; set; }
        public bool Processed { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string ModifiedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public int UserId { get; set; }
        public Nullable<System.DateTime> LastDownloadedDate { get; set; }
        public string HangfireJobId { get; set; }
        public virtual User User { get; set; }
    }
}
