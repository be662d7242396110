/*
 * Holds one settable integer Id, with no further members.
 */
using System;

namespace ZenlaLix.Dal
{
    public class GaTrackingLog
    {
        public int Id { get; set; }
    }
}
