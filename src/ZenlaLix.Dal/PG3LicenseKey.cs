/*
 * Data record for a license key, holding the key text, an optional customer id and redeemed date,
 * and audit fields recording who created and last changed it.
 */
using System;

namespace ZenlaLix.Dal
{
    public class PG3LicenseKey : IBaseClass
    {
        public string LicenseKey { get; set; }
        public Nullable<int> CustomerId { get; set; }
        public Nullable<System.DateTime> RedeemedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string ModifiedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
    }
}
