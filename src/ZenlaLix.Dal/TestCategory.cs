/*
 * Test category entity with audit fields, linked to tests and per-customer overrides; CustomerId
 * is nullable, so a category may have no customer set.
 */
namespace ZenlaLix.Dal
{
    using System;
    using System.Collections.Generic;

    public class TestCategory : IBaseClass
    {
        public override string ToString()
        {
            // Returns Name as is, which may be null.
            return Name;
        }

        public TestCategory()
        {
            // Both collections start as empty HashSets so a new category can take Add calls at
            // once.
            this.CustomerTestCategoriesOverrides = new HashSet<CustomerTestCategoriesOverride>();
            this.Tests = new HashSet<Test>();
        }
    
        public int Id { get; set; }
        public Nullable<int> CustomerId { get; set; }
        public string Name { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    
        public virtual ICollection<CustomerTestCategoriesOverride> CustomerTestCategoriesOverrides { get; set; }
        public virtual ICollection<Test> Tests { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
    }
}
