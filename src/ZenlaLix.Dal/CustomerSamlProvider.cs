/*
 * Holds a settable integer Id and CustomerId; no behaviour is attached.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerSamlProvider
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
    }
}
