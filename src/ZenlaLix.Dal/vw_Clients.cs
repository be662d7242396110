/*
 * Pairs a client's identity with three nullable counts for its sites, locations and assets.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_Clients
    {
        public int CustomerId
        {
            get; set;
        }
        public Guid ClientId
        {
            get; set;
        }
        public String ClientName
        {
            get; set;
        }
        /// <summary>
        /// SortOrder is a string, so ordering by it is textual: digit values would put "10" before
        /// "9".
        /// </summary>
        public String SortOrder
        {
            get; set;
        }
        public Nullable<int> SitesCount
        {
            get; set;
        }
        public Nullable<int> LocationsCount
        {
            get; set;
        }
        public Nullable<int> AssetsCount
        {
            get; set;
        }
    }
}
