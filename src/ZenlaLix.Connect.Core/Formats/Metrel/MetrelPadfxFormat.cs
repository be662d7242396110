/*
 * Exports a PatDataset as a zip archive holding one XML entry named DataSource.padf.
 * BuildAndroidPadfXmlDoc flattens the client/site/location/asset tree into a list of "SO" elements
 * that point to their parent through PID, using a random 24-character Id for each node. Write and
 * WritePadfx save that document and zip it into a file, while BuildPadf returns the same XML
 * unzipped. Random ids come from a per-thread Random, and the timestamps come from
 * GetUtcNowOverride so that the clock can be swapped out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Formats.Metrel
{
    /// <summary>
    /// Pairs a sequence of hierarchy names with the assets found under it; ToString prints the
    /// asset count followed by the names joined with " | ".
    /// </summary>
    class TreePath
    {
        public IEnumerable<string> Path { get; set; }
        public List<Asset> Assets { get; set; } = new List<Asset>();

        public override string ToString() => $"{Assets.Count()} assets: {string.Join(" | ", Path)}";
    }

    public class MetrelPadfxFormat : MetrelBaseFormat, IFormat, IFileFormat, IWritableFormat
    {
        public string FileExtension => "padfx";
        /// <summary>
        /// ConfigureFromFingerprint parses this value back, so the prefix text must match the regex
        /// there.
        /// </summary>
        public string Fingerprint => "MetrelPadfxFormat:" + DeviceNameDefault;
        /// <summary>
        /// Writing needs at least one test per dataset, but not the test results.
        /// </summary>
        public PatDatasetCompletenessDescriptor DatasetCompletenessRequiredForWrite => new PatDatasetCompletenessDescriptor()
        {
            IncludesTests = IncludesTestsEnum.OneOrMore,
            IncludesTestResults = false
        };
        
        /// <summary>
        /// Leaves DeviceNameDefault unset until ConfigureFromFingerprint is called.
        /// </summary>
        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public MetrelPadfxFormat()
        {
        }

        public MetrelPadfxFormat(string deviceNameDefault)
        {
            DeviceNameDefault = deviceNameDefault;
        }

        /// <summary>
        /// The regex is unanchored and greedy, so it takes everything after the first
        /// "MetrelPadfxFormat:" as the device name. The final comparison then rejects input with
        /// extra leading text. For example, "xMetrelPadfxFormat:A" matches the regex, but
        /// Fingerprint rebuilds as "MetrelPadfxFormat:A", so it throws. DeviceNameDefault has
        /// already been assigned by then.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            var m = Regex.Match(fingerprint, @"MetrelPadfxFormat:(?<DeviceNameDefault>.*)");

            if (!m.Success)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));

            DeviceNameDefault = m.Groups["DeviceNameDefault"].Value;

            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        public string Write(PatDataset dataset, string directory, string fileNameBase)
        {
            // ChangeExtension replaces any existing extension or appends one: "report" and
            // "report.txt" both become "report.padfx".
            var filename = Path.Combine(directory, Path.ChangeExtension(fileNameBase, FileExtension));
            var padfXmlDoc = BuildAndroidPadfXmlDoc(dataset);
            // File.Create overwrites an existing file of the same name.
            using (var fileStream = System.IO.File.Create(filename))
            {
                WritePadfx(padfXmlDoc, fileStream);
                return filename;
            }
        }

        /// <summary>
        /// Supplies both the header LastSavedDate and the zip entry time; tests can replace it to
        /// get fixed output.
        /// </summary>
        internal static Func<DateTime> GetUtcNowOverride = () => DateTime.UtcNow;

        private const string MetrelDateFormat = "dd.MM.yyyy HH:mm:ss";

        /// <summary>
        /// Adds the retest period to the latest test date; 3 weeks becomes 21 days. Returns null
        /// when there is no latest test, when the unit is neither months nor weeks, or when the
        /// period is null or not positive, because a lifted comparison with null is false.
        /// </summary>
        private static DateTime? NextTestDate(Asset a) =>
            (a.RetestPeriodUnitId == (int)RetestPeriodUnitEnum.Months && a.RetestPeriod > 0) ? a.LatestTest?.Date.AddMonths(a.RetestPeriod.Value) :
            (a.RetestPeriodUnitId == (int)RetestPeriodUnitEnum.Weeks && a.RetestPeriod > 0) ? a.LatestTest?.Date.AddDays(a.RetestPeriod.Value * 7) :
            (null as DateTime?);

        /// <summary>
        /// Random is not thread-safe, so each thread gets its own instance. The property creates it
        /// lazily because a field initializer on a thread-static field would run only for the first
        /// thread.
        /// </summary>
        [ThreadStatic] internal static Random _randomValue;
        internal static Random _random => _randomValue ?? (_randomValue = new Random());

        private XDocument BuildAndroidPadfXmlDoc(PatDataset dataset)
        {
            // Only the name is needed here; it labels the root SO node and is the fallback
            // location name for assets.
            GetCommonAncestor(dataset, out _, out var commonAncestorName);

            var ancestorId = GetRandomMetrelIdString(24);

            // The root node uses OID 0 and PID -1, and every other node chains up to it through
            // PID.
            var data = new XElement("Data",
                // the "ancestor" root for the metrel data hierarchy
                new XElement("SO",
                    new XAttribute("Id", ancestorId),
                    new XElement("OID", 0),
                    new XElement("N", commonAncestorName), // Name
                    new XElement("PID", -1), // Parent ID
                    new XElement("Ps"),
                    new XElement("Ms"),
                    new XElement("As"))); // Assets

            // and nodes for each client/site/location
            foreach (var client in dataset.Clients)
            {
                string clientId;
                // With a single client, or an unnamed one, no client node is added and its sites
                // hang directly off the root.
                if (dataset.Clients.Count == 1 || client.Name == null)
                    clientId = ancestorId;
                else
                {
                    clientId = GetRandomMetrelIdString(24);
                    data.Add(new XElement("SO",
                        new XAttribute("Id", clientId),
                        new XElement("OID", 36),
                        new XElement("N", client.Name),
                        new XElement("PID", ancestorId),
                        new XElement("Ps", XParam(237, client.Name)),
                        new XElement("As"))); // Assets
                }

                foreach (var site in client.Sites)
                {
                    string siteId;
                    // An unnamed site adds no node, so its locations attach to the client's id (or
                    // the root's).
                    if (site.Name == null)
                        siteId = clientId;
                    else
                    {
                        siteId = GetRandomMetrelIdString(24);
                        data.Add(new XElement("SO",
                            new XAttribute("Id", siteId),
                            new XElement("OID", 37),
                            new XElement("N", site.Name),
                            new XElement("PID", clientId),
                            new XElement("Ps", XParam(237, site.Name)),
                            new XElement("As"))); // Assets
                    }

                    foreach (var location in site.Locations)
                    {
                        string locationParentId;
                        // An unnamed location adds no node, so its assets attach straight to the
                        // site's id.
                        if (location.Name == null)
                            locationParentId = siteId;
                        else
                        {
                            locationParentId = GetRandomMetrelIdString(24);
                            data.Add(new XElement("SO",
                                new XAttribute("Id", locationParentId),
                                new XElement("OID", 37),
                                new XElement("N", location.Name),
                                new XElement("PID", siteId),
                                new XElement("Ps", XParam(237, location.Name), XParam(238, location.Description)),
                                new XElement("As")));
                        }

                        // Each asset becomes an OID 42 node. XParam wraps null values, such as a
                        // missing latest test, as an empty V element, so the parameter is still
                        // written. Dates use MetrelDateFormat, for example 05.03.2024 14:07:00.
                        data.Add(location.Assets.Select(a =>
                            new XElement("SO",
                                new XAttribute("Id", GetRandomMetrelIdString(24)),
                                new XElement("OID", 42),
                                new XElement("N", a.AssetId),
                                new XElement("PID", locationParentId),
                                new XElement("Ps",
                                    XParam(194, a.AssetId),
                                    XParam(195, a.Description),
                                    XParam(212, location.Name ?? commonAncestorName),
                                    XParam(259, a.LatestTest?.Person),
                                    XParam(215, GetRetestPeriodMonths(a)),
                                    XParam(257, NextTestDate(a)?.ToString(MetrelDateFormat)),
                                    XParam(261, a.LatestTest?.Date.ToString(MetrelDateFormat))
                                ),
                                new XElement("Ms"),
                                new XElement("As"),
                                new XElement("C", a.Notes)
                            )
                        ));
                    }
                }
            }

            // The header values are fixed apart from LastSavedDate, and the Data element built
            // above follows the header.
            var xDocument = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("Database",
                    new XElement("Header",
                        new XElement("Version", "1.0"),
                        new XElement("RegionId"),
                        new XElement("ChildRegionId"),
                        new XElement("FileCreator", "ANDROID"),
                        new XElement("FileOwner"),
                        new XElement("AssemblyVersion"),
                        new XElement("LastUsedDatabaseVersion", "1.15.5632.24297"),
                        new XElement("LastSavedDate", GetUtcNowOverride().ToString(MetrelDateFormat))),
                    data,
                    new XElement("Is")));

            return xDocument;
        }

        /// <summary>
        /// Months pass through as an int, while weeks are converted to a fractional month count as
        /// a double: 26 weeks gives 26*12/52 = 6.0. Anything else yields null, which XParam writes
        /// as an empty value.
        /// </summary>
        private static object GetRetestPeriodMonths(Asset a) => 
            (a.RetestPeriodUnitId == (int)RetestPeriodUnitEnum.Months && a.RetestPeriod > 0) ? a.RetestPeriod.Value :
            (a.RetestPeriodUnitId == (int)RetestPeriodUnitEnum.Weeks && a.RetestPeriod > 0) ? (a.RetestPeriod.Value * 12.0) / 52.0 :
            (null as object);

        /// <summary>
        /// Descends from the dataset while the current level has a single, unnamed member. It stops
        /// at a level that is named or that branches into several children. For example, one
        /// unnamed client with one unnamed site holding two locations picks the site and names it
        /// "Root". An empty Clients collection makes First throw.
        /// </summary>
        private static void GetCommonAncestor(PatDataset dataset, out IHierarchyNode commonAncestor, out string commonAncestorName)
        {
            if (dataset.Clients.Count > 1)
            {
                commonAncestor = dataset;
                commonAncestorName = "Root";
            }
            else
            {
                var client = dataset.Clients.First();
                if (client.Name != null || client.Sites.Count() > 1)
                {
                    commonAncestor = client;
                    commonAncestorName = client.Name ?? "Root";
                }
                else
                {
                    var site = client.Sites.First();
                    if (site.Name != null || site.Locations.Count() > 1)
                    {
                        commonAncestor = site;
                        commonAncestorName = site.Name ?? "Root";
                    }
                    else
                    {
                        var location = site.Locations.First();
                        commonAncestor = location;
                        commonAncestorName = location.Name ?? "Root";
                    }
                }
            }
        }

        /// <summary>
        /// Builds a Metrel parameter as a P element with a numeric Id attribute and a V child
        /// holding the value.
        /// </summary>
        private static XElement XParam(int id, object value) => new XElement("P", new XAttribute("Id", id), new XElement("V", value));

        /// <summary>
        /// Returns the uncompressed XML with the stream position left at the end, so a caller must
        /// seek to 0 before reading it.
        /// </summary>
        internal MemoryStream BuildPadf(PatDataset dataset)
        {
            var xml = BuildAndroidPadfXmlDoc(dataset);

            var padfxStream = new MemoryStream();
            xml.Save(padfxStream);
            return padfxStream;
        }

        /// <summary>
        /// The document is saved to memory first because it has to be copied into a zip entry
        /// rather than written to the file directly.
        /// </summary>
        private static void WritePadfx(XDocument padfXmlDoc, Stream targetStream)
        {
            using (var padfStream = new MemoryStream())
            {
                padfXmlDoc.Save(padfStream);

                // Rewinds after Save; without this the copy would start at the end and the entry
                // would be empty.
                padfStream.Seek(0, SeekOrigin.Begin);
                

                // With SharpZipLib's default stream ownership, closing the zip stream also closes
                // targetStream.
                using (ZipOutputStream z = new ZipOutputStream(targetStream))
                {
                    var ze = new ZipEntry("DataSource.padf")
                    {
                        DateTime = GetUtcNowOverride()
                    };
                    z.PutNextEntry(ze);
                    
                    // StreamUtils.Copy moves the XML into the entry in 4096-byte chunks.
                    byte[] buffer = new byte[4096];
                    StreamUtils.Copy(padfStream, z, buffer);
                    z.CloseEntry();
                    z.Close();
                }
            }
        }

        /// <summary>
        /// Each random byte yields two uppercase hex digits, and an odd count adds one extra
        /// nibble. For example, 5 digits means 2 bytes (4 characters) plus one hex digit, giving 5.
        /// </summary>
        public static string GetRandomHexString(int digits)
        {
            var buffer = new byte[digits / 2];
            _random.NextBytes(buffer);
            string result = String.Concat(buffer.Select(x => x.ToString("X2")).ToArray());
            if (digits % 2 == 0)
                return result;
            return result + _random.Next(16).ToString("X");
        }
        
        /// <summary>
        /// Picks each of the length characters independently from 62 letters and digits using the
        /// per-thread Random.
        /// </summary>
        private string GetRandomMetrelIdString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[_random.Next(s.Length)])
                .ToArray());
        }
    }
    
}
