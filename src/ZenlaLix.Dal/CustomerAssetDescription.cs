/*
 * Entity holding an integer Id and an integer CustomerId, nothing else.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerAssetDescription
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
