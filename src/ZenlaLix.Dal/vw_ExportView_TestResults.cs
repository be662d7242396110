/*
 * One result line that belongs to a test through the Guid TestId, with description, result, unit,
 * status and limit.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_ExportView_TestResults
    {
        public int CustomerId { get; set; }
        public Guid ClientId { get; set; }
        public DateTime ModifiedDate { get; set; }

        public Guid TestId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Result, Limit and even StatusId are strings, so comparing them numerically needs parsing
        /// first.
        /// </summary>
        public string Result { get; set; }
        public string Unit { get; set; }
        public string StatusId { get; set; }
        public string Limit { get; set; }
    }
}
