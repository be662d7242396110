/*
 * Entity for a retest period unit with a description and audit fields, linked to assets and
 * customer asset types through two collections of each.
 */
namespace ZenlaLix.Dal
{
    using System;
    using System.Collections.Generic;

    public class RetestPeriodUnit : IBaseClass
    {
        /// <summary>
        /// Starts all four navigation collections as empty HashSets so a new instance can take Add
        /// calls without null checks.
        /// </summary>
        public RetestPeriodUnit()
        {
            this.Assets = new HashSet<Asset>();
            this.Assets1 = new HashSet<Asset>();
            this.CustomerAssetTypes = new HashSet<CustomerAssetType>();
            this.CustomerAssetTypes1 = new HashSet<CustomerAssetType>();
        }

        public int Id { get; set; }
        public string Description { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }

        public virtual ICollection<Asset> Assets { get; set; }
        public virtual ICollection<Asset> Assets1 { get; set; }
        public virtual ICollection<CustomerAssetType> CustomerAssetTypes { get; set; }
        public virtual ICollection<CustomerAssetType> CustomerAssetTypes1 { get; set; }
    }
}
