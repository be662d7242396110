/*
 * Entity with a single integer Id property and nothing else.
 */
using System;

namespace ZenlaLix.Dal
{
    public class AssetActionLog
    {
        public int Id { get; set; }
    }
}
