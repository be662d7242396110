/*
 * One instrument row: device id and serial as text, with last and next calibration dates that are
 * both required, non-nullable DateTimes.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ExportView_Instruments
    {
        public int CustomerId { get; set; }
        public DateTime ModifiedDate { get; set; }

        public String DeviceId { get; set; }
        public String SerialNumber { get; set; }
        public DateTime LastCalibration { get; set; }
        public DateTime NextCalibration { get; set; }
    }
}
