/*
 * Log record of one user access attempt, holding the email used, time, IP address, access type
 * text, success flag and message, plus optional customer id, role text and audit fields.
 */
using System;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// Contains information about a user login attempt.
    /// </summary>
    public class UserAccessHistory : IBaseClass
    {
        /// <summary>
        /// The parameterless constructor leaves AccessType null, so callers that use it must set
        /// AccessType themselves.
        /// </summary>
        public UserAccessHistory()
        {
        }

        public UserAccessHistory(UserAccessTypes type)
        {
            // The "g" format stores the enum member's name rather than its number; a value that
            // matches no member is written as its number instead.
            AccessType = type.ToString("g");
        }

        public long Id { get; set; }
        public string EmailAddress { get; set; }
        public DateTime TransactionDate { get; set; }
        public string IpAddress { get; set; }
        public string AccessType { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public int? CustomerId { get; set; }
        public string UserAttributeIdentity { get; set; }
        public string Role { get; set; }
    }
}
