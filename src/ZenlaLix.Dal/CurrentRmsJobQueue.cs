/*
 * Entity with just an integer Id property and no behaviour.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CurrentRmsJobQueue
    {
        public int Id { get; set; }
    }
}
