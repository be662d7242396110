/*
 * A flat row with no logic for one test. It holds instrument details, date, notes, image, person,
 * two test codes, tag, name, category, standard, procedure reference and audit fields. It adds
 * three columns: IsLatest, IsOverallFail and NextTestDate.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_Tests
    {
        public Guid Id { get; set; }

        public Guid AssetId { get; set; }

        public string InstrumentType { get; set; }

        public string InstrumentSerial { get; set; }

        public DateTime Date { get; set; }

        public string Notes { get; set; }

        public byte[] Image { get; set; }

        public string Person { get; set; }

        public string TestCode1 { get; set; }

        public string TestCode2 { get; set; }

        public string TestTag { get; set; }

        public string Name { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }

        /// <summary>
        /// CategoryId is nullable, while CustomerId is required.
        /// </summary>
        public int? CategoryId { get; set; }

        public string Standard { get; set; }

        public string ProcedureRef { get; set; }

        public int CustomerId { get; set; }

        /// <summary>
        /// IsLatest and IsOverallFail are ints rather than bools, so callers compare them as
        /// numbers.
        /// </summary>
        public int IsLatest { get; set; }
        public int IsOverallFail { get; set; }
        public DateTime? NextTestDate { get; set; }
    }
}
