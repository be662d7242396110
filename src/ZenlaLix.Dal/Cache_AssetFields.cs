/*
 * Per-asset row of stored derived values: calendar start, next test date, the last test's id, date
 * and failure flag, the retest period as text, and a quarantine flag. Alongside these is a
 * Processed flag.
 */
using System;

namespace ZenlaLix.Dal
{
    public class Cache_AssetFields : IBaseClass
    {
        public System.Guid AssetId { get; set; }
        public int CustomerId { get; set; }
        public Nullable<System.DateTime> Cache_CalendarStartDate { get; set; }
        public Nullable<System.DateTime> Cache_NextTestDate { get; set; }
        public Nullable<System.Guid> Cache_LastTestId { get; set; }
        public Nullable<System.DateTime> Cache_LastTestDate { get; set; }
        public Nullable<bool> Cache_LastTestFailed { get; set; }
        public string Cache_RetestPeriod { get; set; }
        public Nullable<bool> Cache_IsQuarantined { get; set; }
        /// <summary>
        /// Unlike the nullable cached fields, this is a plain bool, so a new instance starts as
        /// false.
        /// </summary>
        public bool Processed { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }

    }
}
