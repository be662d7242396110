/*
 * A queued import entry with an import type and its data stored as a string. ImportDate and
 * ImportResult are nullable, so an entry can exist with neither a date nor a result recorded.
 */
using System;

namespace ZenlaLix.Dal
{
    using System;
    
    public class CurrentRmsLinkQueue : IBaseClass
    {
        public long Id { get; set; }
        public int CustomerId { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public string ImportType { get; set; }
        public Nullable<System.DateTime> ImportDate { get; set; }
        public Nullable<bool> ImportResult { get; set; }
        public string ImportData { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    }

}
