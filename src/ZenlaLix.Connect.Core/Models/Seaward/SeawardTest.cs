/*
 * Defines the flat record for one Seaward test row and the retest interval it carries. The
 * constructor gives both intervals a null number with unit Today, so code that reads Number and
 * Unit, as Mapper does, never meets a null interval unless one is assigned later.
 */
using System;
using System.Collections.Generic;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Models.Seaward
{
    public class SeawardTest
    {
        public DateTime Date { get; set; }
        public string AssetId { get; set; }
        public string Site { get; set; }
        public string Location { get; set; }
        public string Person { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string SerialNumber { get; set; }
        public string Notes { get; set; }
        public string Repair { get; set; }
        public string TestCode1 { get; set; }
        public string TestCode2 { get; set; }
        public string TestInstrumentType { get; set; }
        public string TestInstrumentSerialNumber { get; set; }
        public RetestInterval RetestIntervalFull { get; set; }
        public RetestInterval RetestIntervalVisual { get; set; }
        public FullOrVisual FullOrVisual { get; set; }
        public string TestName { get; set; }
        public byte[] TestSequence { get; set; }
        public List<TestDetail> TestDetails { get; set; }

        public SeawardTest()
        {
            RetestIntervalVisual = new RetestInterval(null, RetestPeriodUnitEnum.Today);
            RetestIntervalFull = new RetestInterval(null, RetestPeriodUnitEnum.Today);
        }

        /// <summary>
        /// Returns only the asset id, so rows for the same asset print identically.
        /// </summary>
        public override string ToString() => AssetId;
    }

    public class RetestInterval
    {
        /// <summary>
        /// Null means no interval; Mapper stores the visual unit only when this is set.
        /// </summary>
        public int? Number;
        public RetestPeriodUnitEnum Unit;

        public RetestInterval(int? number, RetestPeriodUnitEnum unit)
        {
            Number = number;
            Unit = unit;
        }

        /// <summary>
        /// For example, 12 with Months gives "12 Months", and a null number gives " Today" with a
        /// leading space.
        /// </summary>
        public override string ToString() => $"{Number} {Unit}";
    }

}
