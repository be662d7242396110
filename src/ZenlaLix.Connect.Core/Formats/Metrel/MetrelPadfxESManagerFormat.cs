/*
 * Turns a padfx package into a PatDataset of clients, sites, locations, assets and tests.
 * ParseStream buffers the input, extracts its entries with the base class's TryExtract, and
 * deserializes the single ".padf" XML entry into a Database. It then links the structure objects
 * into a tree, walks that tree into TreePath groups of assets, and normalizes every path to
 * client, site and location levels. _allFiles and _instrumentsById are filled inside ParseStream
 * before the tree walk, and ReadAsset and ParseAttachments read them from there, so those helpers
 * only work once ParseStream has set them up.
 */
using Ion.Sdk.Ddr;
using ZenlaLix.Connect.Core.Formats.Metrel.Xml;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Xml = ZenlaLix.Connect.Core.Formats.Metrel.Xml;
using System.Xml.Linq;
using Humanizer;
using Measurement = ZenlaLix.Connect.Core.Formats.Metrel.Xml.Measurement;
using Result = ZenlaLix.Connect.Core.Formats.Metrel.Xml.Result;
using DateTime = System.DateTime;

namespace ZenlaLix.Connect.Core.Formats.Metrel
{
    /// <summary>
    /// Implements IFileFormat for the "padfx" extension and builds on MetrelBaseFormat for stream
    /// handling and entry extraction.
    /// </summary>
    public class MetrelPadfxESManagerFormat : MetrelBaseFormat, IFileFormat
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps each instrument's InstrumentGuId to its instrument so ReadAsset can fill in serial,
        /// type and user. It is set in ParseStream before GetAssetPaths runs, and it is null when
        /// the database has no Instruments element. ToDictionary throws if two instruments share an
        /// id.
        /// </summary>
        private Dictionary<string, Xml.Instrument> _instrumentsById;

        public string FileExtension => "padfx";

        public string Fingerprint => "MetrelPadfxESManagerFormat";

        /// <summary>
        /// Holds the raw bytes of every extracted entry, keyed by entry name with backslashes
        /// turned into forward slashes. ParseAttachments reads image and text attachments from
        /// here. A later entry with the same normalized name overwrites an earlier one.
        /// </summary>
        private Dictionary<string, byte[]> _allFiles = new Dictionary<string, byte[]>();

        public MetrelPadfxESManagerFormat()
        {
        }

        /// <summary>
        /// Accepts only this format's own fingerprint and throws for any other value.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        public override PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // A MemoryStream is used as passed. Any other stream is copied from its current
            // position and rewound, so extraction always works on a seekable buffer.
            var ms = stream as MemoryStream;

            if (ms == null)
            {
                ms = new MemoryStream();
                stream.CopyTo(ms);
                ms.Position = 0;
            }

            var allFileStreams = TryExtract(ms, out IList<Attachment> attachments);

            // The database is the first entry whose name ends with ".padf", and the match is
            // case-sensitive.
            var padfx = attachments.FirstOrDefault(a => a.FileName.EndsWith(".padf"));

            // Rejects the package when no such entry exists, when the entry has no stream, or when
            // that stream is zero bytes long. The nullable comparison turns each of these cases
            // into a non-true value.
            if (padfx?.Stream?.Length > 0 != true)
                throw new Dal.Exceptions.FriendlyException("Not a valid ES manager padfx database, missing a padf entry", Dal.Exceptions.LogLevel.Error);

            // Every entry, including the .padf itself, is kept so that attachments can be looked
            // up by relative path later.
            foreach (var att in attachments)
                _allFiles[att.FileName.Replace("\\", "/")] = att.Stream.ToArray();

            var xml = XDocument.Load(padfx.Stream);
            var serializer = new XmlSerializer(typeof(Database));

            // The handlers only log, so unknown elements, nodes or attributes in the XML never
            // stop deserialization.
            var eventHandler = new XmlDeserializationEvents
            {
                OnUnknownElement = (sender, args) =>
                {
                    logger.Warn("Unexpected element {0} (parent {1})", args.Element?.OuterXml, args.Element?.ParentNode?.Name ?? args.ObjectBeingDeserialized);
                },
                OnUnknownNode = (sender, args) =>
                {
                    logger.Warn("Unexpected node {0} ({1}, {2})", args.NodeType, args.Name, args.ObjectBeingDeserialized);
                },
                OnUnknownAttribute = (sender, args) =>
                {
                    logger.Warn("Unexpected attribute {0} at line {1}", args.Attr?.OuterXml, args.Attr?.OwnerElement?.Name);
                },
                OnUnreferencedObject = (sender, args) =>
                {
                    logger.Warn("Unreferenced object {0}, Id {1}", args.UnreferencedObject?.ToString(), args.UnreferencedId);
                },
            };

            var database = (Database)serializer.Deserialize(xml.CreateReader(), eventHandler);


            var root = ReadAssetTree(database);

            // Instruments that are null or have no id are left out before the dictionary is built.
            _instrumentsById = database.Instruments?.List.Where(i => i?.InstrumentGuId != null).ToDictionary(i => i.InstrumentGuId);

            var path = new List<string>();
            // The walk starts from the synthetic root with an empty path, and names are appended
            // only as nodes with a usable name are entered.
            var assetPaths = GetAssetPaths(root, path);

            return MapToPatDataset(root, assetPaths);
        }

        /// <summary>
        /// Links the flat StructureObjects list into a tree under a new, unnamed root registered as
        /// id "-1". A parent must come earlier in the list than its child. For example, A(id 1,
        /// parent -1) followed by B(id 2, parent 1) gives root→A→B, but if B is listed before A, B
        /// is logged as having an invalid parent and is left out of the tree.
        /// </summary>
        private Xml.StructureObject ReadAssetTree(Database database)
        {
            var patDataset = new PatDataset();

            var structureObjects = new Dictionary<string, Xml.StructureObject>();
            var root = new Xml.StructureObject();
            structureObjects.Add("-1", root);
            foreach (var structObj in database.Data.StructureObjects)
            {
                var id = structObj.Id;
                // A duplicate id replaces the dictionary entry, so later children attach to the
                // newer object while the older one stays wherever it was already linked.
                structureObjects[structObj.Id] = structObj;

                structureObjects.TryGetValue(structObj.ParentId, out Xml.StructureObject parent);
                if (parent != null && parent != structObj)
                    parent.Children.Add(structObj);
                else
                    logger.Warn("Invalid parent id {parentId}", structObj.ParentId);
            }

            return root;
        }


        private IEnumerable<TreePath> GetAssetPaths(Xml.StructureObject structObj, List<string> nodePath)
        {
            // A node's path segment is its trimmed Name unless that name is blank or just "Node",
            // in which case the comment is used. For example, Name "Node" with comment "Kitchen"
            // gives "Kitchen". When both are empty, the node adds no segment.
            var nodeName = !string.IsNullOrWhiteSpace(structObj.Name) && structObj.Name.Trim() != "Node"
                ? structObj.Name?.Trim()
                : structObj.Comment?.Value?.Trim();

            if (!string.IsNullOrEmpty(nodeName))
                nodePath = nodePath.Concat(new[] { nodeName }).ToList();

            // The first entry always stands for this node's own path and is the default home for
            // assets that have no room.
            var retVal = new List<TreePath>() { new TreePath { Path = nodePath } };

            var childCounter = 0;
            foreach (var item in structObj.Children)
            {
                var objInfo = Ion.Sdk.Ddr.DataDisplayInfos.StructureObjectInfoList.FirstOrDefault(o => o.Id == item.ObjectId);

                // A child counts as an asset when its object info is one of the two appliance
                // descriptions or when it has measurements. Every other child is treated as a
                // folder and walked recursively.
                if (objInfo?.Name == "APPLIANCE_full_description" || objInfo?.Name == "APPLIANCE_short_description" || item.Measurements?.List?.Any() == true)
                {
                    var asset = ReadAsset(item, out string roomName);

                    // With no room, the asset goes into retVal[0]. With a room, it goes into the
                    // first path gathered so far that contains the room name, ignoring case, and
                    // that includes paths added by earlier sibling folders. If no path matches, a
                    // new path is made from this node's path plus the room.
                    var treePath = retVal.FirstOrDefault(t => roomName == null || t.Path.Any(p => string.Equals(p, roomName, StringComparison.InvariantCultureIgnoreCase)));
                    if (treePath == null)
                        retVal.Add(treePath = new TreePath { Path = retVal[0].Path.Concat(new[] { roomName }) });

                    // Assets with the same AssetId in the same path are merged. Missing retest and
                    // description values are filled from the newer record, and its single test is
                    // appended.
                    var existingAsset = treePath.Assets.FirstOrDefault(a => a.AssetId == asset.AssetId);
                    if (existingAsset != null)
                    {
                        if (existingAsset.RetestPeriod is null) existingAsset.RetestPeriod = asset.RetestPeriod;
                        if (existingAsset.RetestPeriodUnitId is null) existingAsset.RetestPeriodUnitId = asset.RetestPeriodUnitId;
                        if (existingAsset.Description is null) existingAsset.Description = asset.Description;
                        if (asset.Tests.Any()) existingAsset.Tests.Add(asset.Tests.First());
                    }
                    else
                        treePath.Assets.Add(asset);
                }
                else
                    retVal.AddRange(GetAssetPaths(item, nodePath));

                // Logs progress every 25 children so that long sibling lists can be followed in
                // the log.
                if (++childCounter % 25 == 0)
                {
                    logger.Debug("Processed {ctr} out of {count} children: {name}", childCounter, structObj.Children.Count, structObj.Name);
                }
            }

            // Drops entries that have neither path segments nor assets, such as the unnamed root
            // when nothing sits directly under it.
            return retVal.Where(tp => tp.Path.Any() || tp.Assets.Any());
        }

        /// <summary>
        /// Fits every path to exactly three levels (client, site, location) before building the
        /// dataset. Max throws if no path survived the filter. The TreePath objects are changed in
        /// place, so every later pass over assetPaths sees the adjusted paths.
        /// </summary>
        private PatDataset MapToPatDataset(Xml.StructureObject tree, IEnumerable<TreePath> assetPaths)
        {
            var longestPath = assetPaths.Max(i => i.Path.Count());

            // When the deepest path is shorter than three, nulls are inserted after the client.
            // For example, with a longest path of 2, [Client, Room] becomes [Client, null, Room]
            // and [Client] becomes [Client, null].
            if (longestPath < 3)
            {
                var padding = new List<string>(new string[3 - longestPath]);
                foreach (var item in assetPaths)
                    item.Path = item.Path.Take(1).Concat(padding).Concat(item.Path.Skip(1));
            }

            // Deeper paths keep their first two levels and join the rest into one location name.
            // For example, [C, S, Block, Floor, Room] becomes [C, S, "Block / Floor / Room"].
            if (longestPath > 3)
            {
                foreach (var item in assetPaths)
                    if (item.Path.Count() > 3)
                        item.Path = item.Path.Take(2).Concat(new[] { string.Join(" / ", item.Path.Skip(2)) });
            }


            // Any path that holds assets and is still shorter than three gets trailing nulls. For
            // example, [C, null] becomes [C, null, null], so assets always get a location.
            foreach (var item in assetPaths)
            {
                if (!item.Assets.Any())
                    continue;

                var assetPathLength = item.Path.Count();
                if (assetPathLength < 3)
                    item.Path = item.Path.Take(assetPathLength).Concat(new string[3 - assetPathLength]);
            }

            var retVal = new PatDataset();

            foreach (var path in assetPaths)
            {
                var clientName = path.Path.First();
                var siteName = path.Path.Skip(1).FirstOrDefault();
                var locationName = path.Path.Skip(2).FirstOrDefault();

                // Paths without assets still create their client, and their site or location when
                // those names exist. Their null return is harmless because their asset loop does
                // not run.
                var location = GetOrCreateLocation(retVal, clientName, siteName, locationName, path.Assets.Any());

                foreach (var asset in path.Assets)
                    location.Assets.Add(asset);
            }

            return retVal;
        }

        /// <summary>
        /// Finds or creates each level by name, ignoring case through ToLower, and a null name
        /// matches a null name. It returns null, after creating what is needed, when the remaining
        /// names are missing and no location is required. A site or location can therefore be
        /// created with a null name when a deeper level or assets require it.
        /// </summary>
        private static Location GetOrCreateLocation(PatDataset patDataset, string clientName, string siteName, string locationName, bool locationRequired)
        {
            var client = patDataset.Clients.SingleOrDefault(i => i.Name?.ToLower() == clientName?.ToLower());
            if (client == null)
            {
                client = new Client { Name = clientName };
                patDataset.Clients.Add(client);
            }

            if (siteName is null && locationName is null && !locationRequired)
                return null;

            var site = client.Sites.SingleOrDefault(i => i.Name?.ToLower() == siteName?.ToLower());
            if (site == null)
            {
                site = new Site { Name = siteName };
                client.Sites.Add(site);
            }

            if (locationName is null && !locationRequired)
                return null;

            var location = site.Locations.SingleOrDefault(i => i.Name?.ToLower() == locationName?.ToLower());
            if (location == null)
            {
                location = new Location { Name = locationName };
                site.Locations.Add(location);
            }
            return location;
        }

        /// <summary>
        /// Builds one asset and at most one test from a structure object's parameters,
        /// measurements, inspection, auto test and attachments. The room name is returned
        /// separately for placing the asset in a path. The instrument and attachment steps depend
        /// on state set in ParseStream.
        /// </summary>
        private Asset ReadAsset(Xml.StructureObject structureObject, out string locationRoom)
        {
            locationRoom = structureObject.ParameterValue("Location_of_appliance");
            // A missing, non-numeric or zero retest period leaves both RetestPeriod and its unit
            // null. Otherwise the value counts in months.
            int.TryParse(structureObject.ParameterValue("Retest_period_in_months"), out int retestPeriodMonths);

            var asset = new Asset
            {
                AssetId = structureObject.ParameterValue("Inventary_No_of_appliance") ?? structureObject.Name ?? structureObject.Id,
                Description = structureObject.ParameterValue("Appliance_name") ?? structureObject.Name,
                RetestPeriod = retestPeriodMonths != 0 ? retestPeriodMonths : (int?)null,
                RetestPeriodUnitId = retestPeriodMonths != 0 ? (int?)RetestPeriodUnitEnum.Months : null,
                Notes = structureObject.Comment?.Value,
            };

            var test = new Test
            {
                Person = structureObject.ParameterValue("Inspector") ?? structureObject.ParameterValue("User_Name"),
                Date = new DateTime(2000, 1, 1)
            };

            var testDateStr = structureObject.ParameterValue("Test_Date");
            // Tries the German-style full timestamp first, such as "05.03.2021 14:30:00", and then
            // the date alone. If both fail, the placeholder date stays.
            if (DateTime.TryParseExact(testDateStr, "dd.MM.yyyy HH:mm:ss", new CultureInfo("de-DE"), DateTimeStyles.None, out DateTime testDateTime))
                test.Date = testDateTime;
            else if (DateTime.TryParseExact(testDateStr, "dd.MM.yyyy", new CultureInfo("de-DE"), DateTimeStyles.None, out DateTime testDate))
                test.Date = testDate;

            asset.Tests.Add(test);

            var instrumentIds = new List<string>();

            if (structureObject.Measurements?.List == null)
            {
                logger.Info("Asset has no measurements");
            } 
            else
            {
                foreach (var measurement in structureObject.Measurements.List)
                {
                    ReadMeasurement(test, measurement, out IEnumerable<string> measurementInstrumentIds);
                    // Union keeps the ids in first-seen order and drops duplicates and nulls. Only
                    // the first id is used later.
                    instrumentIds = instrumentIds.Union(measurementInstrumentIds.Where(v => v != null)).ToList();
                }

                var inspectionTest = structureObject.Measurements.InspectionTest;
                if (inspectionTest != null)
                {
                    // An inspection adds its own result and replaces the test date when its
                    // timestamp parses. It names the test "Visual Only" only when no measurement
                    // has already named it.
                    test.TestResults.Add(ReadInspectionTestResult(inspectionTest));
                    if (DateTime.TryParseExact(inspectionTest.DateTime.Value, "dd.MM.yyyy HH:mm:ss", new CultureInfo("de-DE"), DateTimeStyles.None, out DateTime inspectionTestDate))
                        test.Date = inspectionTestDate;
                    test.Name = test.Name ?? "Visual Only";
                }

                var autoTest = structureObject.Measurements.AutoTest;
                if (autoTest != null)
                    ReadAutoTestResults(test, autoTest);
            }

            // When only one measurement type named the test, so the name has no ", ", the type
            // prefix is cut from every description. For example, "Insulation resistance - Riso"
            // becomes "Riso".
            if (test.Name?.Contains(", ") != true)
            {
                foreach (var tr in test.TestResults)
                {
                    tr.Description = tr.Description.Split(new[] { " - " }, StringSplitOptions.RemoveEmptyEntries).Last();
                }
            }
        
            // OrderBy is stable and false sorts before true. Info rows with no unit and no limit
            // therefore move to the end, and all other rows keep their order.
            test.TestResults = test.TestResults.OrderBy(t => t.StatusId == "I" && string.IsNullOrEmpty(t.Unit) && string.IsNullOrEmpty(t.Limit)).ToList();

            // Humanizer shortens the name to a fixed 100 characters, cutting from the right and
            // marking the cut with "...".
            test.Name = test.Name?.Truncate(100, "...", Truncator.FixedLength, TruncateFrom.Right);

            if (instrumentIds.Any())
            {
                // The indexer requires the first id to exist in _instrumentsById, or it throws. A
                // person already found in the parameters takes precedence over the instrument's
                // user.
                var instrument = _instrumentsById[instrumentIds.FirstOrDefault()];
                test.InstrumentSerial = instrument.InstrumentSerial;
                test.InstrumentType = instrument.InstrumentName + " " + instrument.InstrumentMiName;
                test.Person = test.Person ?? instrument.InstrumentUser;
            }

            if (structureObject.Attachments != null)
                ParseAttachments(test, structureObject.Attachments);

            // A test that still has only its default values and no results is removed, so the
            // asset can end up with no tests.
            if (test.Name == null && test.Person == null && test.Date == new DateTime(2000, 1, 1) && test.Image == null && test.Notes == null && !test.TestResults.Any())
            {
                asset.Tests.Remove(test);
            }

            return asset;
        }

        /// <summary>
        /// Walks the auto test's steps, then commands, then measurements, and adds each
        /// measurement's rows to the same test. Instrument ids from auto-test measurements are not
        /// used, so only top-level measurements choose the instrument.
        /// </summary>
        private void ReadAutoTestResults(Test test, ATest autoTest)
        {
            if (autoTest.Steps?.List?.Any() != true)
            {
                logger.Info("AutoTest has no steps");
                return;
            }

            foreach (var step in autoTest.Steps.List)
            {
                if (step?.Commands?.List?.Any() != true)
                {
                    logger.Info("AutoTest step has no commands");
                    continue;
                }

                foreach (var command in step.Commands.List)
                {
                    if (command?.Measurements?.List == null)
                    {
                        // A missing measurement list is logged only for commands of type
                        // "measurement". Other command types are skipped without a log entry.
                        if (command.Type == "measurement")
                            logger.Info("AutoTest command has no measurements");

                        continue;
                    }

                    foreach (var measurement in command.Measurements.List)
                    {
                        ReadMeasurement(test, measurement, out IEnumerable<string> instrumentIds);
                    }
                }
            }
        }

        private void ParseAttachments(Test test, Attachments attachments)
        {
            if (attachments?.List == null)
                return;

            foreach (var attachment in attachments.List)
            {
                // The extension match is case-sensitive, so for example ".JPG" falls through to
                // the unsupported branch.
                switch (Path.GetExtension(attachment.Value))
                {
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                        // Only the first image found becomes the test image, and later images are
                        // skipped.
                        if (test.Image != null)
                            continue;

                        // The lookup uses the attachment value exactly as written, against keys
                        // whose backslashes were changed to forward slashes when extracted.
                        if (_allFiles.TryGetValue(attachment.Value, out byte[] attachmentBytes))
                            test.Image = attachmentBytes;
                        else
                            logger.Warn("Couldn't find attachment {0}", attachment.Value);
                        break;
                    case ".txt":
                        if (_allFiles.TryGetValue(attachment.Value, out byte[] attachmentTxtBytes))
                        {
                            // Text attachments are decoded as UTF-8 and added to the notes, with a
                            // CRLF between successive pieces.
                            if (!string.IsNullOrEmpty(test.Notes))
                                test.Notes += "\r\n";

                            test.Notes += Encoding.UTF8.GetString(attachmentTxtBytes);
                        }
                        else
                            logger.Warn("Couldn't find attachment {0}", attachment.Value);
                        break;
                    default:
                        logger.Warn("Unsupported attachment {0}", attachment.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// The description is the humanized inspection type name, or "Visual" when the IID is
        /// unknown. The status is the first character of the status description.
        /// </summary>
        private static TestResult ReadInspectionTestResult(Xml.InspectionTest inspectionTest)
        {
            var testResultType = Ion.Sdk.Ddr.DataDisplayInfos.MeasurementInspectionInfoList.FirstOrDefault(li => li.Id == inspectionTest.IID.Value)?.Name;
            var testResult = new TestResult
            {
                Description = (testResultType ?? "Visual").Humanize(),
                StatusId = inspectionTest.Status.Description[0].ToString()
            };

            return testResult;
        }

        /// <summary>
        /// Adds one measurement's rows to the test and reports its instrument ids. The ids come
        /// from the id list, or from the single InstrumentGuId when there is no list.
        /// </summary>
        private static void ReadMeasurement(Test test, Measurement measurement, out IEnumerable<string> instrumentIds)
        {
            instrumentIds = measurement?.InstrumentGuIds?.List ?? new List<string> { measurement.InstrumentGuId };

            if (measurement == null)
                return;

            var testResultTypeDisplayName = Ion.Sdk.Ddr.DataDisplayInfos.MeasurementInfoList.FirstOrDefault(li => li.Id == measurement.MeasurementId.Value)?.Name?.Humanize();
            // The test name collects the measurement type names, joined with ", ". A name already
            // contained in it as a substring is not added again. For example, "Insulation
            // resistance" followed by "Earth bond" gives "Insulation resistance, Earth bond".
            if (test.Name == null)
                test.Name = testResultTypeDisplayName;
            else if (testResultTypeDisplayName != null && !test.Name.Contains(testResultTypeDisplayName))
                test.Name += ", " + testResultTypeDisplayName;

            if (measurement.Limits != null)
            {
                foreach (var limit in measurement.Limits.List)
                {

                    var limitInfo = Ion.Sdk.Ddr.DataDisplayInfos.MeasurementResultLimitInfoList.FirstOrDefault(li => li.Id == limit.Id);
                    // A limit whose unit name matches the unit of one of this measurement's
                    // results is skipped here, because that limit is attached to the matching
                    // result row further down. Limits that match no result become info rows of
                    // their own.
                    if (limitInfo?.Unit != null && measurement.Results?.List?.Any(r => Ion.Sdk.Ddr.DataDisplayInfos.MeasurementResultInfoList.FirstOrDefault(ri => ri.Id == r.Id)?.Unit?.Name == limitInfo.Unit?.Name) == true)
                        continue;

                    var displayName = $"{testResultTypeDisplayName} - {(limitInfo?.Name ?? "Unknown").Humanize()}";
                    // Rows are skipped when a row with the same description and limit already
                    // exists, so repeated measurements do not duplicate them.
                    if (!test.TestResults.Any(t => t.Description == displayName && t.Limit == limit.Value.Val))
                    {
                        test.TestResults.Add(new TestResult { StatusId = "I", Description = displayName, Limit = limit.Value.Val });
                    }
                }
            }

            var testResultDescr = testResultTypeDisplayName;
            if (measurement.MeasurementParameters?.List == null)
            {
                logger.Info("Measurement {name} has no parameters", measurement.Name);
            }
            else
            {
                foreach (var measurementParameter in measurement.MeasurementParameters.List)
                {

                    var val = measurementParameter.Value.Val;
                    var parameterInfo = Ion.Sdk.Ddr.DataDisplayInfos.MeasurementParameterInfoList.FirstOrDefault(m => m.Id == measurementParameter.Id);

                    // A DateTime parameter replaces the test date, parsed with the invariant
                    // culture. Measurement_ID parameters are dropped. Every other parameter
                    // becomes an info row.
                    switch (parameterInfo?.Name)
                    {
                        case "DateTime":
                            if (DateTime.TryParseExact(val, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime measurementDateTime))
                                test.Date = measurementDateTime;
                            continue;
                        case "Measurement_ID":
                            continue;
                    }

                    if (parameterInfo?.Name == "Comment_1")
                    {
                        // A Comment_1 value replaces the type name as the prefix of the result
                        // descriptions below. The comment is still recorded as its own row.
                        testResultDescr = val;
                    }

                    var displayName = $"{testResultTypeDisplayName} - {(parameterInfo?.Name ?? "Unknown").Humanize()}";
                    if (!test.TestResults.Any(t => t.Description == displayName && t.Result == val))
                    {
                        test.TestResults.Add(new TestResult { StatusId = "I", Description = displayName, Result = val });
                    }
                }
            }


            if (!(measurement.Results?.List?.Count > 0))
            {
                // With no results, the measurement is recorded as one row carrying its own status,
                // or "I" when it has none. The row is added only when the type is known and no
                // identical row exists.
                var statusId = measurement.Status?.Description ?? "I";
                var newTestResult = new TestResult { Description = testResultTypeDisplayName, StatusId = statusId };

                if (testResultTypeDisplayName != null && !test.TestResults.Any(t => t.Description == testResultTypeDisplayName && t.StatusId == statusId))
                {
                    test.TestResults.Add(newTestResult);
                }
            }
            else
            {
                foreach (var result in measurement.Results.List)
                {
                    var val = result.Value?.Val;

                    var resultInfo = Ion.Sdk.Ddr.DataDisplayInfos.MeasurementResultInfoList.FirstOrDefault(r => r.Id == result.Id);

                    // Result types that are missing from the display-info table are logged as JSON
                    // and left out.
                    if (resultInfo == null)
                    {
                        logger.Warn("Skipping unknown result type: {result}", Newtonsoft.Json.JsonConvert.SerializeObject(result));
                        continue;
                    }

                    var unit = resultInfo.Unit?.Name;
                    // The limit is chosen by matching unit names before the unit is adjusted
                    // below. It is the first limit whose limit info has the result's unit name.
                    var limit = measurement.Limits?.List?.FirstOrDefault(l => Ion.Sdk.Ddr.DataDisplayInfos.MeasurementResultLimitInfoList.FirstOrDefault(li => li.Id == l.Id)?.Unit?.Name == unit)?.Value?.Val;

                    // A value reported in MOhm under an Ohm result type keeps MOhm as its unit, so
                    // stripping the unit later leaves only the number.
                    if (unit == "Ohm" && val?.EndsWith("MOhm") == true)
                        unit = "MOhm";

                    if (resultInfo.Name == "Visual_inspection_result")
                        if (val == "0")
                            val = "OK";


                    var description = $"{testResultDescr} - {resultInfo.Name.Humanize()}";
                    // The unit text is removed from the value. For example, "2.5 MOhm" with unit
                    // "MOhm" becomes "2.5", and with no unit the raw value, or an empty string, is
                    // kept.
                    var resultVal = !string.IsNullOrEmpty(unit) ? (val ?? "").Replace(unit, "").Trim() : (val ?? "");
                    // A result without a value gets status "S". Otherwise the result's own status
                    // is used, falling back to the measurement's status.
                    var statusId = val != null ? result.Status?.Description ?? measurement.Status?.Description : "S";

                    // A row is added only if no existing row matches it on description, result,
                    // status, unit and limit.
                    if (!test.TestResults.Any(t => t.Description == description && t.Result == resultVal && t.StatusId == statusId && t.Unit == unit && t.Limit == limit))
                        test.TestResults.Add(new TestResult
                        {
                            Description = description,
                            Result = resultVal,
                            StatusId = statusId,
                            Unit = unit,
                            Limit = limit,
                        });
                }
            }
        }
    }
}
