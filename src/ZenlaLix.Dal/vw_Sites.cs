/*
 * A flat row with no logic for one site. It holds the site's contact details, postcode, image
 * bytes, notes and created and modified audit fields, plus four count columns.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_Sites
    {
        public Guid Id { get; set; }

        public Guid ClientId { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string Contact { get; set; }

        public string Telephone { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string Postcode { get; set; }

        public byte[] Image { get; set; }

        public string Notes { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }

        /// <summary>
        /// NumberLocations, NumberAssets and NumberOverdueAssets are nullable, but NumberRisks is a
        /// plain int, so it cannot hold a null count.
        /// </summary>
        public int? NumberLocations { get; set; }

        public int? NumberAssets { get; set; }

        public int? NumberOverdueAssets { get; set; }

        public int NumberRisks { get; set; }
    }
}
