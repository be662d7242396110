/*
 * Entity holding only an integer Id, with no other members or behaviour.
 */
using System;

namespace ZenlaLix.Dal
{
    public class AssetAction
    {
        public int Id { get; set; }
    }
}
