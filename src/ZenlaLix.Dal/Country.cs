/*
 * Country reference data keyed by a string Id. It holds per-country labels and texts for business
 * numbers, invoices, certificates and address regions, plus VAT naming and an optional VAT rate.
 * The MasterCustomers collection starts empty.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    using System;
    using System.Collections.Generic;
    
    public class Country : IBaseClass
    {
        public Country()
        {
            MasterCustomers = new HashSet<MasterCustomer>();
        }
    
        public string Id { get; set; }
        public string Name { get; set; }
        public string CurrencySymbol { get; set; }
        public string BusinessIdentificationNumberName { get; set; }
        public string InvoiceNote { get; set; }
        public string CertificateText { get; set; }
        public string AddressRegionName { get; set; }
        public string VatName { get; set; }
        /// <summary>
        /// A null value leaves the rate unset, which is not the same as a rate of zero.
        /// </summary>
        public Nullable<decimal> VatRateInPercent { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    
        public virtual ICollection<MasterCustomer> MasterCustomers { get; set; }
    }

}
