/*
 * Mirrors SearchAssetTotalCount_Result field for field: a nullable Id and a nullable TotalCount.
 */
using System;
namespace ZenlaLix.Dal
{
    public class SearchSiteTotalCount_Result
    {
        public Nullable<int> Id
        {
            get; set;
        }
        public Nullable<int> TotalCount
        {
            get; set;
        }
    }
}
