/*
 * Reads a workbook with "Owners", "Items" and "Tests" sheets into a PatDataset. Owner rows are
 * linked into a tree under a synthetic root, given depth levels and turned into Client, Site and
 * Location nodes. Each item row becomes an Asset under a Location below its owner's node, and each
 * test row is attached to the Asset whose item id it names. The sheets must be read in that order,
 * because items look up owners and tests look up items through dictionaries built by the earlier
 * passes. The in-house flag, set by a constructor or by a fingerprint, decides which owner depth
 * becomes a Client.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Web;
using ZenlaLix.Connect.Core.Interfaces;
using OfficeOpenXml;
using ZenlaLix.Dal;
using System.IO;
using System.Text.RegularExpressions;
using CsvHelper.Configuration;
using ZenlaLix.Dal.Exceptions;
using System.Diagnostics;

namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    /// File format for the xlsx export. The in-house flag is the only instance state, and
    /// ParseStream reads it when it shapes the hierarchy.
    /// </summary>
    public class FastTagFormat : IFileFormat
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// When true, the root owner starts at level 1, so its direct children become Sites inside
        /// one added Client. When false, they become Clients added directly to the dataset. The
        /// parameterless constructor leaves it false.
        /// </summary>
        private bool _isInHouse;

        /// <summary>
        /// <para>Marked as obsolete - use <see cref="FastTagFormat(bool)"/> instead.</para>
        /// <para>Constructor is only needed to render factory compatible with
        /// <see cref="System.Activator.CreateInstance(Type)"/> reflection method.</para>
        /// </summary>
        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public FastTagFormat() { }

        public FastTagFormat(bool isInHouse)
        {
            _isInHouse = isInHouse;
        }

        public string Fingerprint
        {
            // Renders the flag with bool.ToString, so an in-house format gives
            // "FastTagFormat:IsInHouse:True".
            get => string.Format("{0}:IsInHouse:{1}", nameof(FastTagFormat), _isInHouse);
        }

        public string FileExtension { get => "xlsx"; }

        /// <summary>
        /// Sets the flag from a fingerprint, then requires the whole string to equal the rebuilt
        /// Fingerprint. "FastTagFormat:IsInHouse:true" parses through bool.TryParse but fails the
        /// final comparison, because Fingerprint renders "True". The field is assigned before that
        /// comparison, so it keeps the parsed value even when the exception is thrown.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            var isInHouseMatch = Regex.Match(fingerprint, @"FastTagFormat:IsInHouse:(?<IsInHouse>[\w]+)");
            if (!isInHouseMatch.Success) throw new ArgumentOutOfRangeException(nameof(fingerprint));
            if (!bool.TryParse(isInHouseMatch.Groups["IsInHouse"].Value, out bool isInHouse)) throw new ArgumentOutOfRangeException(nameof(fingerprint));
            _isInHouse = isInHouse;
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// Reads the three sheets in a fixed order: owners, then items, then tests. Any exception
        /// other than FriendlyException is rethrown as a FriendlyException that names the sheet and
        /// row being read.
        /// </summary>
        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs>? streamParseProgressEvent = null)
        {
            logger.Info("Read...");
            var results = new PatDataset();
            logger.Info("Read: Begin " + DateTime.Now.ToString());
            using (var package = new ExcelPackage(stream))
            using (var workbook = package.Workbook)
            {
                // These are declared outside the try so the catch block can report where reading
                // stopped.
                int currentLine = 0;
                string currentSheet = null;
                try
                {
                    currentSheet = "Owners";
                    var ownerSheet = GetWorksheet(workbook, currentSheet);
                    // Rows whose parent column holds the empty Guid attach to this root. It is the
                    // only owner with a null ParentId, because every sheet row parses its parent
                    // column into a Guid, and a blank parent cell throws.
                    var rootOwner = new FastTagOwnerInfo() { Id = Guid.Empty, Name = "Root Owner", ParentId = null };
                    var ownersCollection = new List<FastTagOwnerInfo>() { rootOwner };
                    //populate flat collections of owners and items

                    for (currentLine = 2; currentLine < int.MaxValue; currentLine++)
                    {
                        var idValue = ownerSheet.Cells[currentLine, 1].Value;
                        if (idValue == null)
                            break;
                        // Columns 14 to 17 each get a trailing space and are then TrimStart-ed, so
                        // a blank cell adds nothing. For example, "1 Main St", blank, "Town",
                        // "2000", "NSW" gives "1 Main St Town 2000 NSW". Column 17 also supplies
                        // PostCode.
                        ownersCollection.Add(new FastTagOwnerInfo()
                        {
                            Id = new Guid(idValue.ToString()!),
                            Type = ownerSheet.Cells[currentLine, 2].Value?.ToString(),
                            Name = ownerSheet.Cells[currentLine, 13].Value?.ToString(),
                            ParentId = new Guid(ownerSheet.Cells[currentLine, 8].Value.ToString()!),
                            Address = (ownerSheet.Cells[currentLine, 14].Value?.ToString() + " ").TrimStart()
                                + (ownerSheet.Cells[currentLine, 15].Value?.ToString() + " ").TrimStart()
                                + (ownerSheet.Cells[currentLine, 16].Value?.ToString() + " ").TrimStart()
                                + (ownerSheet.Cells[currentLine, 17].Value?.ToString() + " ").TrimStart()
                                + ownerSheet.Cells[currentLine, 18].Value?.ToString().TrimStart(),
                            PostCode = ownerSheet.Cells[currentLine, 17].Value?.ToString(),
                            Contact = ownerSheet.Cells[currentLine, 19].Value?.ToString(),
                            Phone = ownerSheet.Cells[currentLine, 20].Value?.ToString(),
                            Fax = ownerSheet.Cells[currentLine, 21].Value?.ToString(),
                            Email = ownerSheet.Cells[currentLine, 22].Value?.ToString(),
                            Notes = ownerSheet.Cells[currentLine, 23].Value?.ToString(),
                            Abn = ownerSheet.Cells[currentLine, 24].Value?.ToString(),
                        });
                    }

                    var ownersDict = new Dictionary<Guid?, FastTagOwnerInfo>();
                    // Dictionary.Add throws on a duplicate owner id, including a sheet row whose
                    // id is the empty Guid used by the root.
                    foreach (var owner in ownersCollection) ownersDict.Add(owner.Id, owner);

                    // Links each owner to its parent by id, and throws KeyNotFoundException when
                    // the parent id is not in the sheet. ChildOwnerLevels uses each child's value
                    // as it stands at that point in list order.
                    foreach (var owner in ownersCollection)
                        if (owner.ParentId != null)
                        {
                            var ownerParent = ownersDict[owner.ParentId];
                            owner.ParentOwner = ownerParent;
                            ownerParent.ChildOwners.Add(owner);
                            ownerParent.ChildOwnerLevels = Math.Max(ownerParent.ChildOwnerLevels, owner.ChildOwnerLevels + 1);
                        }

                    // The returned dictionary maps owner ids to the nodes built for them. The root
                    // owner itself has no entry.
                    var hierarchyDict = BuildHierarchyFromOwners(_isInHouse, results, rootOwner);


                    currentSheet = "Items";
                    var itemSheet = GetWorksheet(workbook, currentSheet);
                    var itemsCollection = new List<FastTagItemInfo>();
                    // Maps each item id to its Asset so the Tests pass can find it.
                    var nodeDictionary = new Dictionary<Guid, Asset>();
                    for (currentLine = 2; currentLine < int.MaxValue; currentLine++)
                    {
                        var idValue = itemSheet.Cells[currentLine, 1].Value;
                        if (idValue == null)
                            break;
                        var identifier = itemSheet.Cells[currentLine, 4].Value?.ToString();
                        // A blank identifier in column 4 falls back to "[No id] " followed by the
                        // row's id.
                        if (string.IsNullOrWhiteSpace(identifier)) identifier = $"[No id] {idValue}";
                        // Columns 6 and 7 must hold ids of owners already read, or the lookup
                        // throws. Column 19 becomes null when blank and is parsed as a long
                        // otherwise. Column 20 is cast to DateTime, so a blank next-test cell
                        // throws.
                        var itemInfo = new FastTagItemInfo()
                        {
                            Id = new Guid(idValue.ToString()!),
                            EquipmentType = itemSheet.Cells[currentLine, 2].Value?.ToString(),
                            Identifier = identifier,
                            Owner = ownersDict[new Guid(itemSheet.Cells[currentLine, 6].Value.ToString()!)],
                            HoldingCompany = ownersDict[new Guid(itemSheet.Cells[currentLine, 7].Value.ToString()!)],
                            OwnerHierarchyDescription = itemSheet.Cells[currentLine, 8].Value?.ToString(),
                            Description = itemSheet.Cells[currentLine, 11].Value?.ToString(),
                            Brand = itemSheet.Cells[currentLine, 12].Value?.ToString(),
                            Model = itemSheet.Cells[currentLine, 13].Value?.ToString(),
                            SerialNumber = itemSheet.Cells[currentLine, 14].Value?.ToString(),
                            CurrentTagNumber = string.IsNullOrWhiteSpace(itemSheet.Cells[currentLine, 19].Value?.ToString()) ? (long?)null : long.Parse(itemSheet.Cells[currentLine, 19].Value.ToString()!),
                            NextTest = (DateTime)itemSheet.Cells[currentLine, 20].Value,
                            LastTestStatus = itemSheet.Cells[currentLine, 21].Value?.ToString(),
                            TestInterval = itemSheet.Cells[currentLine, 24].Value?.ToString(),
                        };
                        itemsCollection.Add(itemInfo);
                        itemInfo.Owner.ChildItems.Add(itemInfo);
                        // "class ii" is tested before "class i" because the first contains the
                        // second. "Class II Appliance" gives 2, "Class I Lead" gives 1, and
                        // anything else gives null. RetestPeriod takes the number before the first
                        // space, so "12 Months" gives 12. The unit is always months, and an
                        // interval with no space throws.
                        var tempAsset = new Asset()
                        {
                            Description = (itemInfo.Description + " " + itemInfo.EquipmentType).Trim(),
                            Make = (itemInfo.Brand + " " + itemInfo.Model).Trim(),
                            Notes = string.IsNullOrWhiteSpace(itemInfo.CurrentTagNumber?.ToString()) ? null : $"Current tag number: {itemInfo.CurrentTagNumber}",
                            SerialNumber = itemInfo.SerialNumber,
                            AssetId = itemInfo.Identifier,
                            ClassId = itemInfo.EquipmentType == null ? null :
                                itemInfo.EquipmentType.ToLowerInvariant().Contains("class ii") ? 2 :
                                itemInfo.EquipmentType.ToLowerInvariant().Contains("class i") ? 1 : null,
                            RetestPeriod = itemInfo.TestInterval == null ? null : int.Parse(itemInfo.TestInterval.Substring(0, itemInfo.TestInterval.IndexOf(" "))),
                            RetestPeriodUnitId = itemInfo.TestInterval == null ? null : (int)RetestPeriodUnitEnum.Months,
                        };

                        //Find or create the unnamed location below the owner's node
                        var parent = hierarchyDict[itemInfo.Owner.Id];
                        // Walks down from the owner's node. A Client leads to its Site child with
                        // a null Identifier, and a Site leads to its Location child with a null
                        // Identifier. A missing child is created. An owner mapped to a Location
                        // receives the asset directly. More than one matching child makes
                        // SingleOrDefault throw.
                        while (!(parent is Location))
                        {
                            var childType = parent switch
                            {
                                Client _ => typeof(Site),
                                Site _ => typeof(Location),
                                _ => throw new ArgumentOutOfRangeException(),
                            };
                            var child = parent.Children(childType).SingleOrDefault(c => c.Identifier == null);
                            if (child == null)
                            {
                                // Creates the Site or Location through its parameterless
                                // constructor, chosen by the switch above.
                                child = (IHierarchyNode)Activator.CreateInstance(childType)!;
                                parent.AddChildren(new List<IHierarchyNode>() { child });
                            }
                            parent = child;
                        }

                        ((Location)parent).Assets.Add(tempAsset);

                        // Throws on a duplicate item id.
                        nodeDictionary.Add(itemInfo.Id, tempAsset);
                    }
                    currentSheet = "Tests";

                    var testSheet = GetWorksheet(workbook, currentSheet);
                    for (currentLine = 2; currentLine < int.MaxValue; currentLine++)
                    {
                        var idCell = testSheet.Cells[currentLine, 1].Value;
                        if (idCell == null)
                            break;
                        var dateCell = testSheet.Cells[currentLine, 4].Value;
                        // The test date comes from column 4, falling back to column 19. If both
                        // are blank, the cast throws.
                        var testDate = dateCell != null ? (DateTime)dateCell : (DateTime)testSheet.Cells[currentLine, 19].Value;

                        var tempTest = new Test()
                        {
                            Date = testDate,
                            TestTag = testSheet.Cells[currentLine, 5].Value?.ToString(),
                            Notes = testSheet.Cells[currentLine, 8].Value?.ToString(),
                            InstrumentSerial = testSheet.Cells[currentLine, 11].Value?.ToString(),
                            Person = testSheet.Cells[currentLine, 14].Value?.ToString(),
                            InstrumentType = testSheet.Cells[currentLine, 16].Value?.ToString(),
                        };

                        // Columns 9 and 10 must hold booleans. A blank or text cell makes the
                        // unboxing cast throw.
                        bool isVisual = (bool)testSheet.Cells[currentLine, 9].Value;
                        bool isElectrical = (bool)testSheet.Cells[currentLine, 10].Value;

                        // Only the exact, case-sensitive texts "Passed" and "Failed" map to "P"
                        // and "F". Every other status maps to "I". A blank column 6 throws on
                        // ToString.
                        var statusString = testSheet.Cells[currentLine, 6].Value.ToString();
                        string statusChar;
                        if (new string[] { "Passed", "Failed" }.Contains(statusString)) statusChar = statusString.Substring(0, 1);
                        else statusChar = "I";

                        // Every test gets these three results. A false visual or electrical flag
                        // is recorded as "F".
                        tempTest.TestResults.Add(new TestResult()
                        {
                            Description = "Test Status",
                            StatusId = statusChar,
                            Result = statusString,
                        });

                        tempTest.TestResults.Add(new TestResult()
                        {
                            Description = "Visual Test",
                            StatusId = isVisual ? "P" : "F",
                        });

                        tempTest.TestResults.Add(new TestResult()
                        {
                            Description = "Electrical Test",
                            StatusId = isElectrical ? "P" : "F",
                        });

                        // Column 8 also fills Notes. When it is not empty, it is repeated here as
                        // an extra result with status "I".
                        var failureDescription = testSheet.Cells[currentLine, 8].Value;
                        if (failureDescription != null)
                            tempTest.TestResults.Add(new TestResult()
                            {
                                Description = failureDescription.ToString(),
                                StatusId = "I",
                            });

                        // Column 3 holds the item id. An id with no Asset throws
                        // KeyNotFoundException, and a blank cell makes the Guid constructor throw.
                        var parent = nodeDictionary[new Guid(testSheet.Cells[currentLine, 3].Value?.ToString()!)];
                        parent.Tests.Add(tempTest);
                    }
                }
                catch (Exception ex) when (!(ex is FriendlyException))
                {
                    logger.Error(ex);
                    throw new FriendlyException("There was a problem on row {0} of the \"{1}\" sheet.", new object[] { currentLine, currentSheet }, ex, LogLevel.Error);
                }
            }

            logger.Info("Read: Finish: " + DateTime.Now.ToString());
            logger.Info($"Read: Got clients at {DateTime.Now.ToString()}, data has {results.Clients.Count} clients.");

            // The returned dataset is built from the working dataset's Clients collection only.
            return new PatDataset(results.Clients);
        }


        /// <summary>
        /// Looks the sheet up by name and raises a FriendlyException naming the required sheet when
        /// it is absent.
        /// </summary>
        internal static ExcelWorksheet GetWorksheet(ExcelWorkbook workbook, string worksheetName) => workbook.Worksheets[worksheetName] ?? throw new FriendlyException($"FastTag xlsx files must have a sheet called {worksheetName}.", LogLevel.Error);

        /// <summary>
        /// Assigns levels first, because BuildHierarchy picks node types from them. In in-house
        /// mode, a single Client is created to receive every Site, since root children are level 2.
        /// Any failure comes back as one FriendlyException.
        /// </summary>
        private static Dictionary<Guid?, IHierarchyNode> BuildHierarchyFromOwners(bool isInhouse, PatDataset results, FastTagOwnerInfo rootOwner)
        {
            try
            {
                SetLevels(rootOwner, isInhouse ? 1 : 0);

                IHierarchyNode parent;
                if (isInhouse)
                {
                    var client = new Client();
                    results.Clients.Add(client);
                    parent = client;
                }
                else parent = results;

                Dictionary<Guid?, IHierarchyNode> hierarchyDict = new Dictionary<Guid?, IHierarchyNode>();

                // Starts from the root's children, so the root never gets a node.
                BuildHierarchy(parent, rootOwner, hierarchyDict);

                return hierarchyDict;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in BuildHierarchyFromOwners.");
                throw new FriendlyException("Error while building owner hierarchy.", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Converts owners depth first. Level 1 becomes a Client, level 2 a Site, and every other
        /// level a Location. Locations do not nest: a Location's child owners are added to the
        /// Location's own parent. For example, with the flag false, the chain A, B, C, D at levels
        /// 1 to 4 gives Client A, Site B, and Locations C and D as siblings under B.
        /// </summary>
        private static void BuildHierarchy(IHierarchyNode parentNode, FastTagOwnerInfo parentOwner, Dictionary<Guid?, IHierarchyNode> hierarchyDict)
        {
            try
            {
                foreach (var childOwner in parentOwner.ChildOwners)
                {
                    IHierarchyNode tempNode;
                    if (childOwner.Level == 1)
                        tempNode = new Client()
                        {
                            Name = childOwner.Name,
                            Address = childOwner.Address,
                            ContactName = childOwner.Contact,
                            Phone = childOwner.Phone,
                            Fax = childOwner.Fax,
                            Email = childOwner.Email,
                            Notes = childOwner.Notes,
                            ABN = childOwner.Abn,
                        };
                    else if (childOwner.Level == 2)
                        tempNode = new Site()
                        {
                            Name = childOwner.Name,
                            Address = childOwner.Address,
                            Postcode = childOwner.PostCode,
                            Contact = childOwner.Contact,
                            Telephone = childOwner.Phone,
                            Fax = childOwner.Fax,
                            Email = childOwner.Email,
                            Notes = childOwner.Notes,
                        };
                    else
                        tempNode = new Location()
                        {
                            Name = childOwner.Name,
                            Notes = childOwner.Notes,
                        };
                    parentNode.AddChildren(new List<IHierarchyNode>() { tempNode });
                    hierarchyDict.Add(childOwner.Id, tempNode);

                    // Recursing with parentNode instead of the Location flattens deeper owners
                    // onto the same Site or Client.
                    if (tempNode is Location) BuildHierarchy(parentNode, childOwner, hierarchyDict);
                    else BuildHierarchy(tempNode, childOwner, hierarchyDict);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in BuildHierarchy. ParentNode: " + (parentNode == null ? "Null" : parentNode.TypeName + ": " + parentNode.Identifier) + ". ParentOwner: " + (parentOwner == null ? "Null" : $"{parentOwner.Id}: {parentOwner.Name}"));
                throw ex;
            }

        }

        /// <summary>
        /// Gives each owner reachable from the starting owner its depth, counting from the given
        /// level. Owners not reachable from the root keep Level 0 and receive no node.
        /// </summary>
        private static void SetLevels(FastTagOwnerInfo owner, int level)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            owner.Level = level;
            try
            {
                foreach (var childOwner in owner.ChildOwners)
                {
                    if (childOwner == null) throw new ArgumentNullException(nameof(childOwner));
                    SetLevels(childOwner, level + 1);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in SetLevels. Owner: " + (owner == null ? "Null" : $"{owner.Id}: {owner.Name}"));
                throw ex;
            }
        }

        /// <summary>
        /// Maps column numbers to the header texts in row 1, stopping at the first empty header
        /// cell.
        /// </summary>
        private static Dictionary<int, string> GetHeaderDictionary(ExcelWorksheet worksheet)
        {
            var dictionary = new Dictionary<int, string>();
            foreach (var headerCell in worksheet.Cells["1:1"])
            {
                if (string.IsNullOrEmpty(headerCell.Value.ToString()))
                {
                    break;
                }
                dictionary.Add(headerCell.Start.Column, headerCell.Value.ToString()!);
            }

            return dictionary;
        }
    }

    /// <summary>
    /// One Owners row, together with the parent, child and item links added by ParseStream. Level
    /// is set by SetLevels. ChildOwnerLevels is the depth below this owner as it stood during
    /// linking.
    /// </summary>
    [DebuggerDisplay("{Name} [{Type}] Children: {ChildOwners.Count} owners, {ChildItems.Count} items, level: {Level}, max depth: {ChildOwnerLevels}")]
    public class FastTagOwnerInfo
    {
        public FastTagOwnerInfo()
        {
            ChildOwners = new List<FastTagOwnerInfo>();
            ChildOwnerLevels = 0;
            ChildItems = new List<FastTagItemInfo>();
        }

        public Guid Id { get; set; }
        public string? Type { get; set; }
        public Guid? ParentId { get; set; }
        public FastTagOwnerInfo ParentOwner { get; set; }
        public IList<FastTagOwnerInfo> ChildOwners { get; set; }
        public string Name { get; set; }
        public int ChildOwnerLevels { get; set; }
        public int Level { get; set; }
        public IList<FastTagItemInfo> ChildItems { get; set; }
        public string Address { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public string Abn { get; set; }
        public string PostCode { get; set; }
    }

    /// <summary>
    /// One Items row. Owner and HoldingCompany refer to entries in the owners dictionary.
    /// </summary>
    [DebuggerDisplay("{Description}")]
    public class FastTagItemInfo
    {
        public FastTagItemInfo()
        {
            Tests = new List<Test>();
        }

        public Guid Id { get; set; }
        public string EquipmentType { get; set; }
        public string Identifier { get; set; }
        public FastTagOwnerInfo Owner { get; set; }
        public FastTagOwnerInfo HoldingCompany { get; set; }
        public string OwnerHierarchyDescription { get; set; }
        public string Description { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public long? CurrentTagNumber { get; set; }
        public DateTime NextTest { get; set; }
        public string LastTestStatus { get; set; }
        public string TestInterval { get; set; }
        public IList<Test> Tests { get; set; }
    }

    public class FastTagTestInfo
    {
        public Guid Id { get; set; }
        public string Identifier { get; set; }
    }
}
