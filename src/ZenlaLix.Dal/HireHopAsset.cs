/*
 * A plain holder of a single integer Id.
 */
using System;

namespace ZenlaLix.Dal
{
    public class HireHopAsset
    {
        public int Id { get; set; }
    }
}
