/*
 * Holds one instrument row for the calendar, with its name, serial number and calibration dates;
 * unlike the asset row, none of these dates can be null.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CalendarUnscheduledInstruments_Result
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public System.DateTime LastCalibration { get; set; }
        public System.DateTime NextCalibration { get; set; }
        public DateTime ProposedCalendarDate { get; set; }
    }
}
