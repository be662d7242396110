/*
 * Audit row that holds a snapshot of an Asset's columns together with AuditId, AuditType and
 * AuditDate. Unlike on Asset, most columns here are nullable, including Id, LocationId, CustomerId
 * and both dates. It has no SortOrder or InspectionCategoriesJson column. The IBaseClass dates are
 * implemented explicitly to bridge the nullable columns.
 */
using System;

namespace ZenlaLix.Dal
{
    public class Assets_log : IBaseClass
    {
        public long AuditId { get; set; }
        public Nullable<System.Guid> Id { get; set; }
        public string AssetId { get; set; }
        public string Description { get; set; }
        public string Make { get; set; }
        public Nullable<System.Guid> LocationId { get; set; }
        public Nullable<int> RetestPeriod { get; set; }
        public Nullable<int> RetestPeriodUnitId { get; set; }
        public Nullable<int> RetestPeriodVisual { get; set; }
        public Nullable<int> RetestPeriodVisualUnitId { get; set; }
        public string Notes { get; set; }
        public string SerialNumber { get; set; }
        public Nullable<int> ClassId { get; set; }
        public Nullable<double> Fuse { get; set; }
        public byte[] Image { get; set; }
        public Nullable<int> TypeId { get; set; }
        public Nullable<System.DateTime> DecommissionDate { get; set; }
        public byte[] TestSequence { get; set; }
        public string TestGroup { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public Nullable<int> CustomerId { get; set; }
        public Nullable<System.DateTime> EndOfLifeDate { get; set; }
        public string Model { get; set; }
        public string AuditType { get; set; }
        public System.DateTime AuditDate { get; set; }
        public string CustomFieldValues { get; set; }
        public Nullable<int> InspectionPeriod { get; set; }
        public Nullable<int> InspectionPeriodUnitId { get; set; }

        /// <summary>
        /// IBaseClass needs a non-nullable DateTime, so a null column reads as default(DateTime),
        /// which is 0001-01-01. Setting the date through the interface always stores a value.
        /// </summary>
        System.DateTime IBaseClass.CreatedDate
        {
            get
            {
                return CreatedDate.GetValueOrDefault();
            }

            set
            {
                CreatedDate = value;
            }
        }

        /// <summary>
        /// Follows the same rule as CreatedDate: null reads as default(DateTime), and a value
        /// written through the interface is stored as non-null.
        /// </summary>
        System.DateTime IBaseClass.ModifiedDate
        {
            get
            {
                return ModifiedDate.GetValueOrDefault();
            }

            set
            {
                ModifiedDate = value;
            }
        }
    }
}
