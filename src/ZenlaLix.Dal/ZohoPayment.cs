using System;
using ZenlaLix.Dal.Exceptions;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// Logs one Zoho event alongside local processing state. ZohoCreatedTime comes from Zoho's
    /// clock; CreatedDate, ModifiedDate and ProcessDate come from ours. IsProcessed and ProcessDate
    /// together tell a processed payment from one that is still pending or archived.
    /// </summary>
    public class ZohoPayment : IBaseClass
    {
        /// <summary>
        /// Long key, unlike the int CustomerId this payment points to.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Zoho provided guid for the event
        /// </summary>
        public string ZohoEventId { get; set; }
        
        /// <summary>
        /// Zoho provided description of the event type relating to the payment. Should always be "payment.succeeded"
        /// </summary>
        public string ZohoEventType { get; set; }

        /// <summary>
        /// The date and time this event was created in Zoho's system (not necessarily here)
        /// </summary>
        public DateTime ZohoCreatedTime { get; set; }

        /// <summary>
        /// The payment JSON provided by Zoho
        /// </summary>
        public string ZohoDataJson { get; set; }

        /// <summary>
        /// Amount in local currency. For example, USD 4.95 is represented as 4.95
        /// </summary>
        public decimal? ZohoPaymentAmount { get; set; }

        /// <summary>
        /// ISO 4217 currency code. For example, USD for US dollars
        /// </summary>
        public string ZohoPaymentCurrencyCode { get; set; }

        /// <summary>
        /// Zoho guid for the payment
        /// </summary>
        public string ZohoPaymentId { get; set; }

        /// <summary>
        /// Zoho guid for the related customer
        /// </summary>
        public string ZohoCustomerId { get; set; }

        /// <summary>
        /// The email address for the related customer
        /// </summary>
        public string ZohoEmail { get; set; }

        /// <summary>
        /// Zoho provided description of the status of the payment. Should always be "succeeded"
        /// </summary>
        public string ZohoPaymentStatus { get; set; }

        /// <summary>
        /// The ID of the customer in the local database that this payment corresponds to.
        /// </summary>
        public int? CustomerId { get; set; }

        /// <summary>
        /// Boolean telling us whether or not this payment has been turned into a MasterCustomerSubscription record with the
        /// appropriate results.
        /// </summary>
        public bool IsProcessed { get; set; }

        /// <summary>
        /// CustomerId is nullable, so a payment can exist before it is tied to a customer. Code
        /// reading this reference must allow for none.
        /// </summary>
        public virtual MasterCustomer MasterCustomer { get; set; }

        /// <summary>
        /// The date and time this event was added to our log of payment events
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// The user who created this event. Should always be "System"
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// The date and time this event was modified in our database
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// The user who last modified this event. Should always be "System"
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// The date and time we processed this payment (created MasterCustomerSubscription and linked subscriptions). May be null
        /// because some payments are deliberately archived without being processed.
        /// </summary>
        public DateTime? ProcessDate { get; set; }
    }
}
