/*
 * Lookup entity for asset classes. It starts its override, asset and asset-type collections empty
 * so they can be added to at once. Its CustomerId may be null, unlike the int CustomerId on Asset.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    public class AssetClass : IBaseClass
    {
        public AssetClass()
        {
            CustomerAssetClassesOverrides = new HashSet<CustomerAssetClassesOverride>();
            Assets = new HashSet<Asset>();
            CustomerAssetTypes = new HashSet<CustomerAssetType>();
        }

        public int Id { get; set; }
        public string Description { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public Nullable<int> CustomerId { get; set; }

        public virtual ICollection<CustomerAssetClassesOverride> CustomerAssetClassesOverrides { get; set; }
        public virtual ICollection<Asset> Assets { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
        public virtual ICollection<CustomerAssetType> CustomerAssetTypes { get; set; }
    }
}
