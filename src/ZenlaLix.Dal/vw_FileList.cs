/*
 * Flat row shape for a file listing, combining the file's own details (name, blob reference,
 * location, storage and content type, size) with the names of its folder, client, file type and
 * decommission reason, and optional asset, test and location ids. Unlike the entity classes it
 * implements no IBaseClass and has no navigation properties, so each row carries only plain
 * values.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_FileList
    {
        /// <summary>
        /// A string column repeated on every row, as in the other row classes here.
        /// </summary>
        public string HierarchyAccess { get; set; }
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public Nullable<int> FolderId { get; set; }
        public Nullable<System.Guid> ClientId { get; set; }
        public string ClientName { get; set; }
        public string FolderName { get; set; }
        public string Filename { get; set; }
        public string BlobReference { get; set; }
        public string Location { get; set; }
        public string StorageType { get; set; }
        public string ContentType { get; set; }
        public Nullable<System.Guid> AssetId { get; set; }
        public Nullable<int> AssetTypeId { get; set; }
        public Nullable<System.Guid> TestId { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Size is a nullable long, so it can be absent on a row and still hold values beyond the
        /// int range.
        /// </summary>
        public Nullable<long> TotalBytes { get; set; }
        /// <summary>
        /// The decommission date, reason id and reason text are all nullable and are null on rows
        /// without decommission data.
        /// </summary>
        public Nullable<System.DateTime> DecommissionDate { get; set; }
        public Nullable<int> DecommissionReasonId { get; set; }
        public string DecommissionReason { get; set; }
        public string FullFilename { get; set; }
        public string FileTypeName { get; set; }
        public Nullable<System.Guid> LocationId { get; set; }
        public Nullable<int> CustomerFileTypeId { get; set; }
        public string CustomerFileTypeName { get; set; }
    }
}
