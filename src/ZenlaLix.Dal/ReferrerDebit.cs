/*
 * A request to debit a customer's referrer account: requested amount and date, whether and when it
 * was processed with a message, a payment Guid, and audit fields.
 */
using System;

namespace ZenlaLix.Dal
{
    public class ReferrerDebit : IBaseClass
    {
        public long Id { get; set; }
        public System.DateTime RequestDate { get; set; }
        public decimal Amount { get; set; }
        public int CustomerId { get; set; }
        public bool IsProcessed { get; set; }
        /// <summary>
        /// ProcessDate stays null until it is set; nothing in this class ties it to IsProcessed.
        /// </summary>
        public Nullable<System.DateTime> ProcessDate { get; set; }
        public string Message { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// PaymentIdentifier is a non-nullable Guid, so an unassigned one reads as Guid.Empty.
        /// </summary>
        public Guid PaymentIdentifier { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
    }
}
