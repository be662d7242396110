/*
 * Entity with an integer Id and an integer CustomerId only.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerAssetDecommissionReasonsOverride
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
