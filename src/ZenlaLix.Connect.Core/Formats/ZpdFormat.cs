/*
 * Reads and writes the zpd format, a zip archive holding one entry, PatDataset.json, with the
 * whole dataset serialised by Json.NET. ParseStream opens the archive and deserialises that entry.
 * Write serialises a dataset, builds the archive in memory, and copies it to a file named from the
 * base name and the zpd extension. PrepareForSerialization clears the child-to-parent links that
 * would make loops in the object graph. EnsureUniqueIds fills empty Ids on clients, sites and
 * locations.
 */
using System;
using System.IO;
using System.IO.Compression;
using ZenlaLix.Dal;
using ZenlaLix.Connect.Core.Interfaces;
using Newtonsoft.Json;

namespace ZenlaLix.Connect.Core.Formats
{
    public class ZpdFormat : IFileFormat, IWritableFormat
    {
        const string EntryName = "PatDataset.json";

        /// <summary>
        /// Constant, so ConfigureFromFingerprint only checks for an exact match and has nothing to
        /// set.
        /// </summary>
        public string Fingerprint => "ZpdFormat";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint) { throw new ArgumentOutOfRangeException(nameof(fingerprint)); }
        }

        public string FileExtension => "zpd";

        public PatDatasetCompletenessDescriptor DatasetCompletenessRequiredForWrite => PatDatasetCompletenessDescriptor.Full;

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // The archive is opened without leaveOpen, so disposing it also closes the caller's
            // stream.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                var patJson = archive.GetEntry(EntryName);
                if (patJson == null) { throw new Exception($"PatDataset.json missing from archive file."); }
                using (var entryStream = patJson.Open())
                {
                    using (var streamReader = new StreamReader(entryStream))
                    {
                        var serialiser = new JsonSerializer();
                        // Replace makes the serializer assign collections read from the JSON
                        // instead of adding items to lists a constructor already created, so lists
                        // are neither doubled nor mixed with defaults.
                        serialiser.ObjectCreationHandling = ObjectCreationHandling.Replace;
                        return (PatDataset)serialiser.Deserialize(streamReader, typeof(PatDataset));
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure that Id is populated for all nodes. All relationships are defined by object references so only Id needs validating.
        /// </summary>
        public static void EnsureUniqueIds(PatDataset dataset)
        {
            // Only clients, sites and locations are handled; assets and tests keep whatever Id
            // they have, and non-empty Ids are left as they are.
            foreach (var client in dataset.Clients)
            {
                if (client.Id == Guid.Empty)
                    client.Id = Guid.NewGuid();
                foreach (var site in client.Sites)
                {
                    if (site.Id == Guid.Empty)
                        site.Id = Guid.NewGuid();
                    foreach (var location in site.Locations)
                    {
                        if (location.Id == Guid.Empty)
                            location.Id = Guid.NewGuid();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the dataset as a zpd file.
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="directory"></param>
        /// <param name="fileNameBase"></param>
        /// <returns></returns>
        public string Write(PatDataset dataSet, string directory, string fileNameBase)
        {
            string filePath = Path.Combine(directory, fileNameBase + "." + FileExtension);

            // Serialised up front; child-to-parent links that are still set would form loops for
            // the serializer, so a dataset carrying them needs PrepareForSerialization first.
            string json = JsonConvert.SerializeObject(dataSet);

            using (var ms = new MemoryStream())
            {
                // write archive to memory stream first
                using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    // The archive keeps the memory stream open after disposal, and disposal is
                    // when the zip's central directory is written; so the copy below must run
                    // after this block ends.
                    var entry = archive.CreateEntry(EntryName);
                    using (var entryStream = entry.Open())
                    {
                        using (var writer = new StreamWriter(entryStream))
                        {
                            writer.Write(json);
                        }
                    }
                }

                // write file
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    // Rewinds past what the archive wrote; FileMode.Create overwrites any existing
                    // file at the same path.
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.CopyTo(fs);
                }
            }
            return filePath;
        }

        /// <summary>
        /// Removes references to self from child objects to prevent circular references which break serialisation.
        /// </summary>
        /// <param name="dataset"></param>
        public static void PrepareForSerialization(PatDataset dataset)
        {
            // After this runs, code that walks from a site, location, asset or test up to its
            // parent finds null until those links are set again.
            foreach (var client in dataset.Clients)
            {
                foreach (var site in client.Sites)
                {
                    site.Client = null;
                    foreach (var location in site.Locations)
                    {
                        location.Site = null;
                        foreach (var asset in location.Assets)
                        {
                            asset.Location = null;
                            foreach (var test in asset.Tests)
                                test.Asset = null;
                        }
                    }
                }
            }
        }
    }
}
