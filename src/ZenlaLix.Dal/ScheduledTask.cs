/*
 * Stores one scheduled task record as mutable auto-properties with no behaviour of its own, so
 * retry counting, run order and error recording are all left to the code that sets them.
 */
using System;
namespace ZenlaLix.Dal
{
    public class ScheduledTask : IBaseClass
    {
        public int Id
        {
            get; set;
        }
        /// <summary>
        /// Nullable, so a task with no recorded run can be told apart from one with a real
        /// timestamp.
        /// </summary>
        public DateTime? LastRunDateTime
        {
            get; set;
        }
        public String AssemblyName
        {
            get; set;
        }
        /// <summary>
        /// Nothing here keeps Retries at or below MaxRetries.
        /// </summary>
        public int Retries
        {
            get; set;
        }
        public int MaxRetries
        {
            get; set;
        }
        public String LastErrorMessage
        {
            get; set;
        }
        public Boolean Recurring
        {
            get; set;
        }
        public int RunOrder
        {
            get; set;
        }
        public DateTime CreatedDate
        {
            get; set;
        }
        public String CreatedBy
        {
            get; set;
        }
        public DateTime ModifiedDate
        {
            get; set;
        }
        public String ModifiedBy
        {
            get; set;
        }
        public String Method
        {
            get; set;
        }
    }
}
