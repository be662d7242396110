/*
 * Entity holding only an integer Id, without further members or logic.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CurrentRmsInspectionResult
    {
        public int Id { get; set; }
    }
}
