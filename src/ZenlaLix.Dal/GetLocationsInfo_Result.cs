/*
 * A flat summary row for one location: id, name, counts of assets, overdue assets, tests,
 * inspections and risks, and the last visit date, with every count and date nullable.
 */
namespace ZenlaLix.Dal
{
    using System;
    
    public class GetLocationsInfo_Result
    {
        public Nullable<System.Guid> id { get; set; }
        public string NAME { get; set; }
        public Nullable<int> NumberAssets { get; set; }
        public Nullable<int> NumberOverdueAssets { get; set; }
        public Nullable<int> NumberOverdueTests { get; set; }
        public Nullable<int> NumberOverdueInspections { get; set; }
        public Nullable<int> NumberRisks { get; set; }
        public Nullable<System.DateTime> DateLastVisit { get; set; }
    }
}
