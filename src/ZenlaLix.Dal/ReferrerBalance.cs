/*
 * One entry in a customer's referrer balance history: transaction date and amount, the balance
 * before and after, a type and description, audit fields, and the linked MasterCustomer.
 */
using System;

namespace ZenlaLix.Dal
{
    public class ReferrerBalance : IBaseClass
    {
        public long Id { get; set; }
        public System.DateTime TransactionDate { get; set; }
        /// <summary>
        /// Balance and PreviousBalance are nullable while Amount is required, so code reading the
        /// two balances must handle null.
        /// </summary>
        public Nullable<decimal> Balance { get; set; }
        public Nullable<decimal> PreviousBalance { get; set; }
        public decimal Amount { get; set; }
        public bool IsLatest { get; set; }
        public int CustomerId { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
    }
}
