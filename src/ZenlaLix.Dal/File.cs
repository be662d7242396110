/*
 * Describes a stored file by name, content type, blob reference and size, and links it to a
 * customer, folder, asset, test and other records. It also adds helpers for building one from raw
 * bytes. Create fills in the name, bytes, size and content type, taking the type from
 * InferContentType. InferImageExtension works from the bytes themselves rather than from a name.
 */
using ZenlaLix.Dal.Attributes;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenlaLix.Dal
{
    public class File : IBaseClass
    {
        /// <summary>
        /// Empty HashSets for the four collection navigations let callers add related rows straight
        /// away.
        /// </summary>
        public File()
        {
            this.ArchivedReports = new HashSet<ArchivedReport>();
            this.EmailHistories = new HashSet<EmailHistory>();
            this.Instruments = new HashSet<Instrument>();
            this.DataTags = new HashSet<DataTag>();
        }

        public int Id { get; set; }
        public int CustomerId { get; set; }
        public Nullable<int> FolderId { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
        public string BlobReference { get; set; }
        public Nullable<System.Guid> ClientId { get; set; }
        public Nullable<System.Guid> AssetId { get; set; }
        public Nullable<int> AssetTypeId { get; set; }
        public Nullable<System.Guid> TestId { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string StorageType { get; set; }
        public string Location { get; set; }
        public Nullable<int> FileSize { get; set; }
        public Nullable<System.DateTime> DecommissionDate { get; set; }
        public Nullable<int> DecommissionReasonId { get; set; }
        public Nullable<System.Guid> LocationId { get; set; }
        public Nullable<int> TypeId { get; set; }

        public virtual ICollection<ArchivedReport> ArchivedReports { get; set; }
        public virtual Client Client { get; set; }
        public virtual FileDecommissionReason FileDecommissionReason { get; set; }
        public virtual Folder Folder { get; set; }
        public virtual Test Test { get; set; }
        public virtual ICollection<EmailHistory> EmailHistories { get; set; }
        public virtual ICollection<Instrument> Instruments { get; set; }
        public virtual Asset Asset { get; set; }
        public virtual ICollection<DataTag> DataTags { get; set; }
        public virtual CustomerFileType CustomerFileType { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }
        public virtual CustomerAssetType CustomerAssetType { get; set; }

        /// <summary>
        /// Holds the raw content handed to Create; it is the only property here that carries this
        /// attribute.
        /// </summary>
        [DoesNotMapToDBDataField]
        public byte[] IncomingBytes { get; set; }

        /// <summary>
        /// bytes must not be null, since its Length is read for FileSize. For a 2,048-byte array
        /// named "scan.PNG", the result has FileSize 2048 and ContentType "image/png". Id,
        /// CustomerId and the other fields keep their defaults.
        /// </summary>
        public static File Create(string fileName, byte[] bytes)
        {
            return new File()
            {
                IncomingBytes = bytes,
                Filename = fileName,
                FileSize = bytes.Length,
                ContentType = InferContentType(fileName)
            };
        }

        public static string InferContentType(string fileName)
        {
            // Path.GetExtension keeps the leading dot and returns an empty string when there is no
            // extension. Lowering the case makes "photo.JPG" match ".jpg". A name with no
            // extension, or one not listed, falls through to application/octet-stream.
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            return extension switch
            {
                ".jpeg" or ".jpg" => "image/jpeg",
                ".png" => "image/png",
                _ => "application/octet-stream",
            };
        }

        public static string? InferImageExtension(byte[] bytes)
        {
            // Only the leading bytes are inspected, never a name, and arrays shorter than four
            // bytes return null. The result has no leading dot, unlike the extensions
            // InferContentType matches.
            if (bytes.Length >= 4 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47) return "png";
            if (bytes.Length >= 4 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF) return "jpg";
            return null;
        }
    }
}
