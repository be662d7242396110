/*
 * Holds an integer Id and CustomerId; it has no methods or validation.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerAssetTestType
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
