/*
 * A reduced asset row: Guid keys for the asset, client, site and location, an int CustomerId and
 * two text fields.
 */
using System;
namespace ZenlaLix.Dal
{
    public class vw_AssetsSimple
    {
        public Guid Id
        {
            get; set;
        }
        public int CustomerId
        {
            get; set;
        }
        public Guid ClientId
        {
            get; set;
        }
        public Guid SiteId
        {
            get; set;
        }
        public Guid LocationId
        {
            get; set;
        }
        public String Description
        {
            get; set;
        }
        /// <summary>
        /// AssetId is text and distinct from the Guid Id, so the two must not be mixed up when
        /// matching.
        /// </summary>
        public String AssetId
        {
            get; set;
        }
    }
}
