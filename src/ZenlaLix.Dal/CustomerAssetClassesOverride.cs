/*
 * Entity holding an integer Id, an integer CustomerId and an integer ClassId.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerAssetClassesOverride
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int ClassId { get; set; }
    }
}
