/*
 * Holds one queued import of a customer's file: its path and MD5 hash bytes, who asked for it and
 * how to reach them, the detected format and options JSON, progress flags and audit fields.
 */
using System;

namespace ZenlaLix.Dal
{
    public class ImportQueue : IBaseClass
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string FilePath { get; set; }
        public byte[] FileMD5Hash { get; set; }
        public Nullable<int> UserId { get; set; }
        public string FirstName { get; set; }
        public string EmailAddress { get; set; }
        public bool Processed { get; set; }
        /// <summary>
        /// Processed is a plain flag, while ProcessedSuccessfully and StartedDate are nullable, so
        /// a null there means no outcome or start time has been recorded yet.
        /// </summary>
        public Nullable<bool> ProcessedSuccessfully { get; set; }
        public string FriendlyErrorMessage { get; set; }
        public string DatabaseType { get; set; }
        public string FormatFingerprint { get; set; }
        public string ImportOptionsJson { get; set; }
        public string ModifiedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public Nullable<System.DateTime> StartedDate { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
    }
}
