/*
 * Carries one settable integer, Id, with no behaviour of its own.
 */
using System;

namespace ZenlaLix.Dal
{
    public class DefaultAssetTestType
    {
        public int Id { get; set; }
    }
}
