/*
 * Imports an Excel workbook into an in-memory hierarchy of clients, sites, locations, assets,
 * tests and test results. ParseStream reads the sheets in a fixed order, and ReadWorksheets turns
 * each data row into a model through ReadRow. The first columns of a row name its ancestors, and
 * AddToHierarchy uses them to find or create the parent chain through the GetOrCreate helpers,
 * then attaches the model to its parent's collection. The lookup dictionaries are fields shared by
 * all sheets, so a later sheet can reach parents created by an earlier one. Only the root clients
 * are returned; everything else is reachable through their collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Extensions;
using ZenlaLix.Connect.Core.Interfaces;
using OfficeOpenXml;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Formats
{
    public class ExcelTemplateFormat : IFileFormat
    {
        /// <summary>
        /// Keyed by client name; a null name is stored under "", so blank and missing client names
        /// share one entry.
        /// </summary>
        private Dictionary<string, Client> clients = new Dictionary<string, Client>();
        /// <summary>
        /// The key is (client name, site name), with the client part null when the cell was blank,
        /// so the same site name under different clients stays separate.
        /// </summary>
        private Dictionary<Tuple<string, string>, Site> sites = new Dictionary<Tuple<string, string>, Site>();
        /// <summary>
        /// The key is (client, site, location); it follows the same null-client rule as sites.
        /// </summary>
        private Dictionary<Tuple<string, string, string>, Location> locations = new Dictionary<Tuple<string, string, string>, Location>();
        /// <summary>
        /// The key is (client, site, location, AssetId); a blank AssetId is keyed as "".
        /// </summary>
        private Dictionary<Tuple<string, string, string, string>, Asset> assets = new Dictionary<Tuple<string, string, string, string>, Asset>();
        /// <summary>
        /// Keyed by the Guid that ReadRow assigns to each Tests row, so TestResults rows can find
        /// their parent test.
        /// </summary>
        private Dictionary<Guid, Test> tests = new Dictionary<Guid, Test>();
        /// <summary>
        /// Maps the Id text typed on the Tests sheet to its generated Guid, and TestResults look up
        /// their TestId text here, so Tests must be read before TestResults.
        /// </summary>
        private Dictionary<string, Guid> testIdMapping = new Dictionary<string, Guid>();
        /// <summary>
        /// Keyed by lowercased, trimmed text, so "Pump " and "pump" resolve to the same AssetClass.
        /// </summary>
        private Dictionary<string, AssetClass> assetClasses = new Dictionary<string, AssetClass>();
        /// <summary>
        /// Uses the same lowercased, trimmed keys as assetClasses, so each type name is created
        /// only once.
        /// </summary>
        private Dictionary<string, CustomerAssetType> assetTypes = new Dictionary<string, CustomerAssetType>();


        public string Fingerprint
        {
            get { return "ExcelTemplateFormat"; }
        }
        public string FileExtension
        {
            get { return "xlsx"; }
        }

        public void ConfigureFromFingerprint(string fingerprint)
        {
            // Only this format's own fingerprint is accepted; any other value throws.
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException("fingerprint");
            //Nothing to configure here
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            logger.Info("ReadFromExcel: Begin " + DateTime.Now.ToString());

            // The order matters: Tests must come before TestResults. A parent that a child row has
            // already created implicitly would also collide with its own later row in AddItem's
            // duplicate check.
            using (var package = new ExcelPackage(stream))
            {
                var workbook = package.Workbook;
                ReadWorksheets<Client>(workbook, "Clients");
                ReadWorksheets<Site>(workbook, "Sites");
                ReadWorksheets<Location>(workbook, "Locations");
                ReadWorksheets<Asset>(workbook, "Assets");
                ReadWorksheets<Test>(workbook, "Tests");
                ReadWorksheets<TestResult>(workbook, "TestResults");
            }
            logger.Info("ReadFromExcel: Finish: " + DateTime.Now.ToString());
            // Only top-level clients are collected; sites, locations, assets, tests and results
            // hang off their collections.
            var data = clients.Values.ToList();
            logger.Info($"ReadFromExcel: Got Clients List at {DateTime.Now.ToString()}, data has {data.Count} clients.");
            return new PatDataset(data);
        }

        private void ReadWorksheets<T>(ExcelWorkbook workbook, string sheetName) where T : IHierarchyNode, new()
        {
            // Matches the exact sheet name or the name followed by a space, so "Assets 2" is read
            // too, but "Assets2" is not.
            var worksheets = workbook.Worksheets.Where(s => (s.Name == sheetName || s.Name.StartsWith(sheetName + " ")));
            if (!worksheets.Any()) return;

            // Keep the properties (of the T item) to go into each column in the worksheets.
            var properties = typeof(T).GetModelDataProperties();

            // Eliminate data in those spreadsheet columns to go into the parent properties...
            var numLevels = GetParentLevelsCount<T>();

            // For each worksheet that we've been sent - read each row, and create the item together with the parent stuff
            foreach (var worksheet in worksheets)
            {
                // Maps each column number to its header text; parent columns and model properties
                // are both found by these names.
                var headerRowDictionary = GetHeaderDictionary(worksheet);
                var rowNum = 2; // skip the header row
                // Rows are read until the stop condition below is met; starting at 2 skips the
                // header row.
                while (rowNum < int.MaxValue)
                {
                    try
                    {
                        bool dataFound;
                        T model;
                        Dictionary<string, string> parentage;

                        ReadRow(worksheet, sheetName, properties, numLevels, headerRowDictionary, rowNum, out dataFound, out model, out parentage);

                        // EPPlus is only asked for the next row when the attempt to read this row returned no data...
                        if (!dataFound && ((worksheet.Cells[rowNum + 1, 1]).Value == null))
                        {
                            break;
                        }
                        if (dataFound) AddToHierarchy(model, parentage);
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure in the row, including a FriendlyException from a column, is
                        // wrapped with the 1-based Excel row number and the sheet name.
                        throw new FriendlyException("There was a problem on row {0} of the \"{1}\" sheet.", new object[2] { rowNum, sheetName }, ex, LogLevel.Exception);
                    }
                    rowNum++;
                }
            }
            logger.Info("Got " + sheetName + ": " + DateTime.Now.ToString());
        }

        private void AddToHierarchy<T>(T model, Dictionary<String, String> parentage) where T : IHierarchyNode, new()
        {
            // Branches on TypeName from a fresh T. Each case normalises a blank client name to
            // null, gets or creates the parent chain, then attaches the model.
            switch (new T().TypeName)
            {
                case "Client":
                    var tClient = model as Client;
                    // A client row is only a root: there is no parent collection, and its key
                    // falls back to "" like GetOrCreateClient.
                    AddItem(tClient, clients, tClient.Name ?? "", (ICollection<Client>)null);
                    break;

                case "Site":
                    var tSite = model as Site;
                    // Parentage keys are the header texts, so a sheet without a "ClientName"
                    // header throws KeyNotFoundException here, which ReadWorksheets wraps with the
                    // row number.
                    var lclientName = parentage["ClientName"];
                    if (string.IsNullOrWhiteSpace(lclientName)) lclientName = null;
                    var tSiteClient = GetOrCreateClient(lclientName);
                    AddItem(tSite, sites, new Tuple<string, string>(lclientName, tSite.Name), tSiteClient.Sites);
                    break;
                case "Location":
                    var tLocation = model as Location;
                    var clientName = parentage["ClientName"];
                    if (string.IsNullOrWhiteSpace(clientName)) clientName = null;
                    var siteName = parentage["SiteName"];
                    var tLocationSite = GetOrCreateSite(clientName, siteName);
                    AddItem(tLocation, locations, new Tuple<string, string, string>(clientName, siteName, tLocation.Name), tLocationSite.Locations);
                    break;
                case "Asset":
                    var tAsset = model as Asset;
                    // A retest period given without a unit defaults to months; the inspection
                    // period unit defaults to id 1.
                    if (tAsset.RetestPeriod.HasValue && !tAsset.RetestPeriodUnitId.HasValue) tAsset.RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
                    if (tAsset.RetestPeriodVisual.HasValue && !tAsset.RetestPeriodVisualUnitId.HasValue) tAsset.RetestPeriodVisualUnitId = (int)RetestPeriodUnitEnum.Months;
                    if (tAsset.InspectionPeriod.HasValue && !tAsset.InspectionPeriodUnitId.HasValue) tAsset.InspectionPeriodUnitId = 1;
                    var aclientName = parentage["ClientName"];
                    if (string.IsNullOrWhiteSpace(aclientName)) aclientName = null;
                    var aSiteName = parentage["SiteName"];
                    var aLocationName = parentage["LocationName"];
                    var tAssetLocation = GetOrCreateLocation(aclientName, aSiteName, aLocationName);

                    // A blank AssetId becomes "" so it matches the "" that ReadRow stores for an
                    // empty AssetId cell on the Tests sheet.
                    if (tAsset.AssetId == null) tAsset.AssetId = "";
                    AddItem(tAsset, assets, new Tuple<string, string, string, string>(aclientName, aSiteName, aLocationName, tAsset.AssetId), tAssetLocation.Assets);
                    break;
                case "Test":
                    var tTest = model as Test;
                    var testClientName = parentage["ClientName"];
                    if (string.IsNullOrWhiteSpace(testClientName)) testClientName = null;
                    // Asset parentage uses four columns, so a test can create its whole
                    // client-to-asset chain when no earlier sheet did.
                    var testAsset = GetOrCreateAsset(testClientName, parentage["SiteName"], parentage["LocationName"], parentage["AssetId"]);
                    // Tests are keyed by the Guid from ReadRow; repeating an Id text reuses the
                    // same Guid and fails here as a duplicate.
                    AddItem(tTest, tests, tTest.Id, testAsset.Tests);
                    break;
                case "TestResult":
                    var tTestResult = model as TestResult;
                    // The TestId has already been turned into a Guid through testIdMapping, so
                    // this finds the test from the Tests sheet.
                    var relatedTest = tests[tTestResult.TestId];
                    // Results have no lookup dictionary, so there is no duplicate check; they are
                    // only added to their test's collection.
                    AddItem(tTestResult, (Dictionary<object, TestResult>)null, (object)null, relatedTest.TestResults);
                    break;
                default:
                    throw new ArgumentException("Import type not supported");
            }
        }

        private AssetClass GetOrCreateAssetClass(string classDescription)
        {
            // The lookup is case- and space-insensitive, but a new class keeps the text as typed:
            // " Pump" and then "pump" give one class described as " Pump".
            var explicitClassCasingAndTrimming = classDescription.ToLower().Trim();
            if (assetClasses.TryGetValue(classDescription.ToLower().Trim(), out var assetClass))
                return assetClass;

            assetClass = new AssetClass() { Description = classDescription };
            assetClasses[explicitClassCasingAndTrimming] = assetClass;
            return assetClass;
        }

        private CustomerAssetType GetOrCreateAssetType(string typeName)
        {
            // Same rule as asset classes: matched on lowercased, trimmed text, with the name
            // stored as first seen.
            var explicitAssetTypeCasingAndTrimming = typeName.ToLower().Trim();
            if (assetTypes.TryGetValue(typeName.ToLower().Trim(), out var assetType))
                return assetType;

            assetType = new CustomerAssetType() { Name = typeName };
            assetTypes[explicitAssetTypeCasingAndTrimming] = assetType;
            return assetType;
        }

        /// <summary>
        /// Reads columns 1 to the header count. The first parentLevelsCount columns go into
        /// parentage by header name, and the rest are matched to model properties by name.
        /// dataFound is true if any cell, parent columns included, holds a value.
        /// </summary>
        private void ReadRow<T>(ExcelWorksheet worksheet, string sheetName, IEnumerable<PropertyInfo> properties, int parentLevelsCount, Dictionary<int, string> headerDict, int rowNum, out bool dataFound, out T model, out Dictionary<string, string> parentage) where T : IHierarchyNode, new()
        {
            dataFound = false;
            model = new T();
            parentage = new Dictionary<string, string>();

            for (int colNum = 1; colNum <= headerDict.Count; colNum++)
            {
                try
                {
                    var modelCell = worksheet.Cells[rowNum, colNum];

                    var val = modelCell.Value;
                    if (val != null)
                        dataFound = true;
                    // For example, an Assets row has three parent columns (client, site,
                    // location), and a Tests row has four, adding the AssetId.
                    if (colNum <= parentLevelsCount) //Read in ParentName stuff for [row] in [worksheet]
                    {
                        // Set a default value if the cell is empty:
                        parentage.Add(headerDict[colNum], val == null ? "" : val.ToString());
                    }
                    else
                    {
                        var prop = properties.FirstOrDefault(w => w.Name == headerDict[colNum]);
                        // Headers with no matching property are ignored, except Class and
                        // AssetType text on Asset rows, which resolve to shared objects.
                        if (prop == null)
                        {
                            string helperText = val as string;
                            if (helperText != null && helperText.Length > 0 && model is Asset asset)
                            {
                                if (headerDict[colNum] == "Class")
                                    asset.AssetClass = GetOrCreateAssetClass(helperText);
                                else if (headerDict[colNum] == "AssetType")
                                    asset.CustomerAssetType = GetOrCreateAssetType(helperText);
                            }
                        }
                        else
                        {
                            if (val != null && prop != null)
                            {
                                // The user's Id text is replaced by a Guid. The first sight of
                                // "T1" creates a new Guid, and any later "T1" gets the same one
                                // back.
                                if (prop.Name == "Id" && sheetName == "Tests")
                                {
                                    var testId = val.ToString(); // Existing user entered id (OPTIONAL)
                                    if (testIdMapping.ContainsKey(testId))
                                    {
                                        val = testIdMapping[testId];
                                    }
                                    else
                                    {
                                        val = Guid.NewGuid(); // New XMLPAT style guid...
                                        testIdMapping.Add(testId, (Guid)val);
                                    }
                                }
                                else if (prop.Name == "TestId" && sheetName == "TestResults")
                                {
                                    // A TestId with no matching Id on the Tests sheet becomes a
                                    // readable error instead of a bare KeyNotFoundException.
                                    var testId = val.ToString(); // Old style testid (String) looked up in the (Test) testidmapping dictionary.
                                    try
                                    {
                                        val = testIdMapping[testId];
                                    }
                                    catch (KeyNotFoundException knf)
                                    {
                                        throw new FriendlyException("The TestId {0} was not found on the \"Tests\" sheet.", testId, knf, LogLevel.Exception);
                                    }
                                }
                                // For non-string properties an empty text is skipped, so the
                                // property keeps its default instead of failing to convert. String
                                // properties are set even when empty.
                                if (prop.PropertyType == typeof(string) || !string.IsNullOrEmpty(val.ToString()))
                                    SetModelPropertyValue(model, val, prop);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    var col = headerDict[colNum];
                    // Wraps the failure with the column number and header text; ReadWorksheets
                    // then adds the row and sheet.
                    throw new FriendlyException("There was a problem while reading column {0} (\"{1}\").", colNum, col, ex, LogLevel.Exception);
                }
            }
        }

        private void AddItem<TItem, TDict, TKey, TColl>(TItem item, TDict dictionary, TKey key, TColl collection) where TItem : IHierarchyNode where TDict : Dictionary<TKey, TItem> where TColl : class, ICollection<TItem>
        {
            // The item goes into the parent's collection before the duplicate-key check below.
            if (collection != null)
                collection.Add(item);
            if (dictionary != null)
            {
                try
                {
                    // A null dictionary, as used for test results, skips indexing entirely.
                    dictionary.Add(key, item);
                }
                catch (ArgumentException ae) when (dictionary.ContainsKey(key))
                {
                    throw new FriendlyException("There is already a {0} with this id in one of the preceding rows.", item.TypeName, ae, LogLevel.Exception);
                }
            }
        }

        private static int GetParentLevelsCount<T>() where T : IHierarchyNode, new()
        {
            // Returns how many leading columns hold ancestor names. TestResult has none because it
            // links to its test through the TestId column.
            switch (new T().TypeName)
            {
                case "Client":
                    return 0;
                case "Site":
                    return 1;
                case "Location":
                    return 2;
                case "Asset":
                    return 3;
                case "Test":
                    return 4;
                case "TestResult":
                    return 0;
                default:
                    throw new ArgumentException("Unhandled type.");
            }
        }

        //Helper methods for creating entities with ICollection link chains in place
        private Client GetOrCreateClient(string name)
        {
            // A null name is looked up and stored under "", while the new client keeps Name as
            // null.
            if (clients.ContainsKey(name ?? ""))
                return clients[name ?? ""];

            var client = new Client() { Name = name };
            clients.Add(name ?? "", client);
            return client;
        }

        private Site GetOrCreateSite(string clientName, string name)
        {
            // Creating a site also gets or creates its client and links the site into it, so
            // parents always exist before children are attached.
            var key = new Tuple<string, string>(clientName, name);
            if (sites.ContainsKey(key))
                return sites[key];

            var site = new Site() { Name = name };
            var client = GetOrCreateClient(clientName);
            client.Sites.Add(site);

            sites.Add(key, site);
            return site;
        }

        private Location GetOrCreateLocation(string clientName, string siteName, string name)
        {
            var key = new Tuple<string, string, string>(clientName, siteName, name);
            if (locations.ContainsKey(key))
                return locations[key];

            var location = new Location() { Name = name };
            // Each GetOrCreate call reaches up one level, so a missing location also creates its
            // site and client as needed.
            var site = GetOrCreateSite(clientName, siteName);
            site.Locations.Add(location);

            locations.Add(key, location);
            return location;
        }

        private Asset GetOrCreateAsset(string clientName, string siteName, string locationName, string assetId)
        {
            var key = new Tuple<string, string, string, string>(clientName, siteName, locationName, assetId);
            if (assets.ContainsKey(key))
                return assets[key];

            // The new asset carries only its AssetId; other fields stay at their defaults unless
            // an Assets row supplies them.
            var asset = new Asset() { AssetId = assetId };
            var location = GetOrCreateLocation(clientName, siteName, locationName);
            location.Assets.Add(asset);

            assets.Add(key, asset);
            return asset;
        }


        private static void SetModelPropertyValue<T>(T model, object value, PropertyInfo prop) where T : new()
        {
            object val;
            try
            {
                // A date-formatted Excel cell arrives as an OLE Automation double, which
                // FromOADate converts; other values go through Convert.ToDateTime.
                if (prop.PropertyType == typeof(DateTime))
                {
                    if (value.GetType() == typeof(System.Double))
                        val = DateTime.FromOADate((double)value);
                    else
                        val = Convert.ToDateTime(value);
                }
                else if (prop.PropertyType == typeof(string))
                    val = value.ToString();
                else if (prop.PropertyType == typeof(int?) || prop.PropertyType == typeof(int))
                    val = Convert.ToInt32(value);
                else if (prop.PropertyType == typeof(double?) || prop.PropertyType == typeof(double))
                    val = Convert.ToDouble(value);
                else if (prop.PropertyType == typeof(bool?) || prop.PropertyType == typeof(bool))
                    val = Convert.ToBoolean(value);
                else if (prop.PropertyType == typeof(Guid?) || prop.PropertyType == typeof(Guid))
                    val = new Guid(value.ToString());
                else
                    val = value;
            }
            catch (FormatException fe)
            {
                // Only FormatException gets this message, for example Convert.ToInt32("abc")
                // reports "Whole Number". Other conversion failures reach ReadRow's wrapper.
                var underlyingType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                var readableTypeMap = new Dictionary<Type, string>
                    {
                        {typeof(DateTime), "Date/Time"},
                        {typeof(string), "Text"},
                        {typeof(int), "Whole Number"},
                        {typeof(double), "Decimal"},
                        {typeof(bool), "True or False"},
                        {typeof(Guid), "Globally Unique Identifier (Guid)"}
                    };
                var readableType = readableTypeMap[underlyingType];
                throw new FriendlyException("Could not interpret \"{0}\" as a value of type \"{1}\".", value, readableType, fe, LogLevel.Exception);
            }
            prop.SetValue(model, val);
        }

        private static Dictionary<int, string> GetHeaderDictionary(ExcelWorksheet worksheet)
        {
            var headerRowDict = new Dictionary<int, string>();
            // Header keys are the real column numbers; reading stops at the first empty header, so
            // columns after a gap are ignored.
            foreach (var cell in worksheet.Cells["1:1"])
            {
                if (string.IsNullOrEmpty(cell.Value?.ToString()))
                {
                    break;
                }
                headerRowDict.Add(cell.Start.Column, cell.Value.ToString());
            }
            return headerRowDict;
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
