/*
 * A customer's asset type that holds default settings: test type, result group, asset class,
 * voltage, and test and visual periods. Each period is stored as a count plus a separate unit id,
 * and every one of these defaults can be null. Two navigations point to RetestPeriodUnit, one per
 * period unit id. Assets and Files start as empty sets.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    using System;
    using System.Collections.Generic;
    
    public class CustomerAssetType : IBaseClass
    {
        public CustomerAssetType()
        {
            Assets = new HashSet<Asset>();
            this.Files = new HashSet< File>();
        }
    
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public bool IsAuthorised { get; set; }
        public string Name { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string DefaultTestType { get; set; }
        public string DefaultTestResultGroup { get; set; }
        public Nullable<int> DefaultAssetClassId { get; set; }
        public Nullable<int> DefaultVoltage { get; set; }
        /// <summary>
        /// A count means something only together with its unit id, yet either can be null on its
        /// own, so code using them should check both.
        /// </summary>
        public Nullable<int> DefaultTestPeriod { get; set; }
        public Nullable<int> DefaultTestPeriodUnitId { get; set; }
        public Nullable<int> DefaultVisualPeriod { get; set; }
        public Nullable<int> DefaultVisualPeriodUnitId { get; set; }
    
        public virtual AssetClass AssetClass { get; set; }
        public virtual ICollection<Asset> Assets { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
        public virtual RetestPeriodUnit RetestPeriodUnit { get; set; }
        public virtual RetestPeriodUnit RetestPeriodUnit1 { get; set; }
        public virtual ICollection< File> Files { get; set; }
    }

}
