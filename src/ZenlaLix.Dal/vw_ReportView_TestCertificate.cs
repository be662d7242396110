/*
 * A flat row with no logic for one test on one asset. It adds the site address and postcode, a
 * signature, a validity date and a certificate number to the usual client, site, location and
 * asset ids.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ReportView_TestCertificate
    {
        public Guid ClientId { get; set; }

        public string ClientName { get; set; }

        public Guid SiteId { get; set; }

        public string SiteName { get; set; }

        public string SiteAddress { get; set; }

        public string SitePostCode { get; set; }

        public Guid LocationId { get; set; }

        public string LocationName { get; set; }

        public Guid AssetId { get; set; }

        public string AssetCode { get; set; }

        public string AssetDescription { get; set; }

        public byte[] AssetImage { get; set; }

        public Guid TestId { get; set; }

        public byte[] TestImage { get; set; }

        /// <summary>
        /// The signature is a string, while both images are byte arrays.
        /// </summary>
        public string TestSignature { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so every row must carry one.
        /// </summary>
        public DateTime ValidUntil { get; set; }

        public string CertificateNumber { get; set; }

        public string Make { get; set; }

        public string SerialNumber { get; set; }

        public string TestTag { get; set; }

        /// <summary>
        /// A nullable bool, so a row can hold true, false or no result at all, while the other
        /// report rows hold results as strings.
        /// </summary>
        public bool? Result { get; set; }
        
        public string CountryOverride { get; set; }
    }
}
