/*
 * Holds three settable integers, Id, CustomerId and TestCategoryId, without validation.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerTestCategoriesOverride
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int TestCategoryId { get; set; }
    }
}
