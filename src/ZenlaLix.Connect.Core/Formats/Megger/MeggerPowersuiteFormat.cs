using Humanizer;
using NLog;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DBExtensions = ZenlaLix.Connect.Core.Extensions.DBExtensions;

namespace ZenlaLix.Connect.Core.Formats.Megger
{
    /// <summary>
    /// Reads a PowerSuite Access database through the ACE OLE DB provider into client, site,
    /// location, asset and tests.
    /// </summary>
    public class MeggerPowersuiteFormat : IFileFormat
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public string Fingerprint => "MeggerPowersuiteFormat";

        public string FileExtension => "mdb";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// OLE DB opens Access data by path, so parsing works on a file name rather than the
        /// stream.
        /// </summary>
        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // We need to keep the DB open the entire time we work with it to ensure nothing else changes.
            return CommonStream.FunctionOfTempFileFromStream(stream, ParseFile);
        }

        /// <summary>
        /// Builds the contact tree first. Assets hang off contact numbers, and test results hang
        /// off asset numbers, so the steps must run in this order.
        /// </summary>
        private PatDataset ParseFile(string filename)
        {
            logger.Info("Begin read");
            var clients = new List<Client>();
            using (var conn = new System.Data.OleDb.OleDbConnection($"Provider=Microsoft.ACE.OLEDB.16.0;Data Source={filename}"))
            {
                conn.Open();

                // Because of how these files are constructed (as an Access backend to a Visual Basic 6 app from 1998),
                // we need to build the bridge between ContactNumber and AssetNumber.
                var tree = ReadTree(conn);
                // Move all the clients out to be the root clients of the data. Named sites need extra work to make
                // sure they are unique.
                foreach (var entry in tree.Select(i => i.Value))
                {
                    if (entry.Item1 is Client c)
                    {
                        clients.Add(c);
                    }
                    else if (entry.Item1 is Site s)
                    {
                        // Walks up the parents until a non-site node, which is cast to Client. A
                        // parent number absent from the tree throws.
                        var item = tree[entry.Item2];
                        var names = new List<string> { s.Name };
                        while (item.Item1 is Site parentSite)
                        {
                            // It pretty much always has to be a site, but if something is modified in the DB it may mean a client has a named site as a parent.
                            names.Add(parentSite.Name);
                            item = tree[item.Item2];
                        }
                        // Names are collected leaf first and reversed to root first. For example,
                        // site "Ward 2" under an unrenamed site "Block A" becomes "Block A / Ward
                        // 2", attached to the root client.
                        names.Reverse();
                        s.Name = string.Join(" / ", names);
                        ((Client)item.Item1).Sites.Add(s);
                    }
                    else throw new NotImplementedException();
                }

                var assetTypeDict = new Dictionary<int, (string, int[])>();
                conn.EachTableRow("AssetTypes", (reader) =>
                {
                    var assetType = (int)reader["AssetTypeNumber"];
                    var assetTypeDescription = reader["AssetTypeDescription"].ToString();
                    // Note that if the nth test is null, there is no n+1th test.
                    var assetTypeTests = new int[10];
                    // Zero entries are dropped, so each array holds only the set test type
                    // numbers, in column order.
                    for (int i = 0; i < 10; ++i)
                        assetTypeTests[i] = (int)reader[$"TestType{i + 1}"];
                    assetTypeDict.Add(assetType, (assetTypeDescription, assetTypeTests.Where(t => t != 0).ToArray()));
                });

                var testTypeDict = new Dictionary<int, TestTypeInfo>();
                conn.EachTableRow("TestTypes", (reader) =>
                {
                    {
                        // A null, non-numeric or zero DefaultTestInterval is stored as null,
                        // meaning no default.
                        int.TryParse(DBExtensions.GetNullableString(reader, "DefaultTestInterval"), out int defaultTestInterval);
                        testTypeDict.Add((int)reader["TestTypeNumber"], new TestTypeInfo
                        {
                            Description = DBExtensions.GetNullableString(reader, "TestTypeDescription"),
                            ExtendedDescriptionTable = DBExtensions.GetNullableString(reader, "ExtendedDescriptionTable"),
                            ResultsTable = DBExtensions.GetNullableString(reader, "ResultsTable"),
                            DefaultTestInterval = defaultTestInterval == 0 ? null : (int?)defaultTestInterval,
                            TestIntervalUnit = DBExtensions.GetNullableString(reader, "TestIntervalUnit"),
                        });
                    }
                });

                // Holds AssetNumber, the asset and AssetTypeNumber until all assets exist, so test
                // results can be read afterwards.
                var assetRegister = new List<(int, Asset, int)>();
                conn.EachTableRow("Assets", (reader) =>
                {
                    var assetNumber = (int)reader["AssetNumber"];
                    var parentContactNumber = (int)reader["ContactNumber"];
                    var locationName = DBExtensions.GetNullableString(reader, "AssetRoom");
                    var asset = new Asset
                    {
                        AssetId = DBExtensions.GetNullableString(reader, "AssetIdentity"),
                        Description = DBExtensions.GetNullableString(reader, "AssetDescription"),
                        Make = DBExtensions.GetNullableString(reader, "AssetManufacturer"),
                        SerialNumber = DBExtensions.GetNullableString(reader, "AssetSerialNumber"),
                        Notes = DBExtensions.GetNullableString(reader, "Notes"),
                    };

                    // Ignore assets associated with attached contacts which have been deleted.
                    if (!tree.TryGetValue(parentContactNumber, out (IHierarchyNode, int) node))
                        return;

                    Site site;
                    IHierarchyNode n = node.Item1;
                    if (n is Site s)
                        site = s;
                    else if (n is Client c)
                    {
                        // Creating a new site is how Megger records store-level details.
                        site = c.Sites.SingleOrDefault(x => x.Name == null);
                        // A client keeps at most one unnamed site, reused for every asset attached
                        // directly to it.
                        if (site == null)
                        {
                            site = new Site();
                            c.Sites.Add(site);
                        }
                    }
                    else throw new NotImplementedException();

                    // Locations are matched by name within the site, a null name included. Only
                    // this method adds them and it never adds a second with the same name.
                    var location = site.Locations.SingleOrDefault(l => l.Name == locationName);
                    if (location == null)
                    {
                        // I suppose you could theoritcally have a location with a null name, but that should never happen. Fix at source.
                        location = new Location { Name = locationName };
                        site.Locations.Add(location);
                    }
                    location.Assets.Add(asset);
                    assetRegister.Add((assetNumber, asset, (int)reader["AssetTypeNumber"]));
                });

                // Each results table's schema is read once and shared by every test type that uses
                // it.
                var testTableNames = conn.Select("select distinct ResultsTable from TestTypes", r => r.GetString(0)).Where(t => !string.IsNullOrWhiteSpace(t));
                var testResultFieldGroups = testTableNames.ToDictionary(t => t, t => GetTestResultFieldGroups(conn, t));

                // A duplicate AssetNumber makes ToDictionary throw.
                var assetDict = assetRegister.ToDictionary(a => a.Item1, a => a.Item2);
                // Runs after every asset is registered. Rows for unknown asset numbers are
                // ignored.
                ReadExtendedAssetProperties(conn, assetDict);

                
                // We want results for each asset from all its test types, on their own nodes in the tree.
                foreach ((int assetNumber, var asset, int assetTypeNumber) in assetRegister)
                {
                    if (!assetTypeDict.TryGetValue(assetTypeNumber, out (string Description, int[] TestTypeNumbers) assetType))
                        // This does seem to happen occasionally so better to just not import any tests.
                        continue;

                    // Every test type number listed on an asset type must exist in TestTypes, or
                    // the lookup throws.
                    var assetTestTypes = assetType.TestTypeNumbers.Select(t => testTypeDict[t]).Where(t => !string.IsNullOrWhiteSpace(t.ResultsTable));
                    foreach (var testType in assetTestTypes.ToArray())
                    {
                        var testResultFieldGroup = testResultFieldGroups[testType.ResultsTable];
                        // "]" is doubled so the table name cannot close the bracket early. Rows
                        // come highest ResultNumber first, so the first-wins rule in ReadTestRow
                        // keeps the highest ResultNumber.
                        conn.EachResultRow($"select * from [{testType.ResultsTable.Replace("]", "]]")}] where AssetNumber = {assetNumber} and TestDate is not null order by ResultNumber desc",
                            reader => ReadTestRow(reader, asset, testType, testResultFieldGroup));
                    }
                }

                logger.Info($"Finish read.");

                return new PatDataset(clients);

            }

        }

        /// <summary>
        /// Class, fuse, voltage and RCD rating come from side tables keyed by AssetNumber.
        /// </summary>
        private static void ReadExtendedAssetProperties(System.Data.OleDb.OleDbConnection conn, Dictionary<int, Asset> assetDict)
        {
            conn.EachTableRow("PATDescription", reader =>
            {
                if (assetDict.TryGetValue((int)reader["AssetNumber"], out Asset asset))
                {
                    asset.ClassId = (int)reader["Class"];

                    // Zero or non-numeric leaves any fuse already set.
                    int.TryParse(reader["FuseRating"].ToString(), out int fuseRating);
                    if (fuseRating != 0)
                        asset.Fuse = fuseRating;

                    // We don't have a good field for this without something with specific structure, so just put in notes for now.
                    int.TryParse(reader["Voltage"].ToString(), out int voltage);
                    // Appended on a new line only when notes already hold text, e.g. "Voltage:
                    // 230V".
                    if (voltage != 0)
                        asset.Notes += $"{(!string.IsNullOrWhiteSpace(asset.Notes) ? "\r\n" : "")}Voltage: {voltage}V";

                }
            });

            conn.EachTableRow("PATRCDDescription", reader =>
            {
                if (assetDict.TryGetValue((int)reader["AssetNumber"], out Asset asset))
                {
                    string rcdRating = reader["RCDRating"].ToString();
                    if (!string.IsNullOrWhiteSpace(rcdRating))
                        asset.Notes += $"{(!string.IsNullOrWhiteSpace(asset.Notes) ? "\r\n" : "")}RCD Rating: {rcdRating}";
                }
            });
        }

        /// <summary>
        /// Adds at most one test per asset, date and time, and test type, and may shorten the
        /// asset's retest period.
        /// </summary>
        private static void ReadTestRow(DbDataReader reader, Asset asset, TestTypeInfo testType, IList<ResultFieldGroupInfo> testResultFieldGroups)
        {
            // Probably unnecessary, and DateTime has less precision due to how it's stored in the file as Text. But worth doing for good behaviour and consistency.
            var date = ((DateTime)reader["TestDate"]).Date;
            // A missing TestTime gives midnight.
            var time = DBExtensions.GetNullable<DateTime>(reader, "TestTime")?.TimeOfDay ?? new DateTime().TimeOfDay;
            var testDate = date.Add(time);

            // Apparently able to be 0 when this is supposed to override the TestType default.
            int.TryParse(DBExtensions.GetNullableString(reader, "TestInterval"), out int testInterval);
            var testIntervalUnit = DBExtensions.GetNullableString(reader, "TestIntervalUnit");
            // An interval of 0 takes the type's default and its unit. Without a default it stays
            // 0.
            if (testInterval == 0 && testType.DefaultTestInterval is int defaultTestInterval)
                (testInterval, testIntervalUnit) = (defaultTestInterval, testType.TestIntervalUnit);
            var userIdentity = DBExtensions.GetNullableString(reader, "UserIdentity");
            var testNumber = DBExtensions.GetNullable<int>(reader, "TestNumber");

            // Note that if you have more than one of the same kind of test on the same day, we just default to the first and to hell with the rest.
            // TestNumber and ResultNumber don't seem to be reliably unique :/
            var test = asset.Tests.SingleOrDefault(t => t.Date == testDate && t.Name == testType.Description);
            // The match is on the full date and time, not the day alone.
            if (test != null)
                return;

            test = new Test
            {
                Date = testDate,
                // For purposes of the non-Megger64 format, we use these as ids, but leave the descriptions blank.
                // Currently, pretty much all data files uses the Megger type code as ids.
                Name = testType.Description,
                Person = userIdentity,
            };

            asset.Tests.Add(test);

            // Each field group adds at most one result to the test.
            foreach (var g in testResultFieldGroups)
                ReadTestResult(reader, test, g);
            // Also wants protective conductor current, but it's only a field and not a result so has no result or anything. We don't record it, but it could be done.

            // ResultStatus values: F X D P

            RetestPeriodUnitEnum unit;
            var interval = testInterval;
            switch (testIntervalUnit?.ToUpperInvariant())
            {
                case null:  // This has been confirmed means days in PowerProbe.
                case "":
                    unit = RetestPeriodUnitEnum.Days;
                    break;
                case "W":
                    unit = RetestPeriodUnitEnum.Weeks;
                    break;
                case "M":
                    unit = RetestPeriodUnitEnum.Months;
                    break;
                case "Y":
                    unit = RetestPeriodUnitEnum.Months;
                    // Years become months, e.g. 2 Y is stored as 24 months.
                    interval *= 12;
                    break;
                default:
                    logger.Warn($"Unknown interval unit: \"{testIntervalUnit}\".");
                    unit = RetestPeriodUnitEnum.Days;
                    break;
            }
            // We only want the shortest interval for an asset. This could get more complicated if for some reason units also have various intervals.
            var assetPeriod = RetestPeriodApproximateLengthInDays(asset.RetestPeriodUnitId == null ? (RetestPeriodUnitEnum?)null : (RetestPeriodUnitEnum)asset.RetestPeriodUnitId, asset.RetestPeriod);
            var testPeriod = RetestPeriodApproximateLengthInDays(unit, interval);
            if (assetPeriod == null || testPeriod < assetPeriod)
            {
                asset.RetestPeriodUnitId = (int)unit;
                asset.RetestPeriod = interval;
            }
        }

        /// <summary>
        /// Months count as 30 days. A null unit gives null, and a null period stays null.
        /// </summary>
        private static int? RetestPeriodApproximateLengthInDays(RetestPeriodUnitEnum? unit, int? period)
        {
            return unit switch
            {
                null => null,
                RetestPeriodUnitEnum.Days => period,
                RetestPeriodUnitEnum.Weeks => period * 7,
                RetestPeriodUnitEnum.Months => period * 30,
                _ => throw new NotImplementedException($"Unknown unit: \"{unit}\"."),
            };
        }

        private const string PfsFlagSuffix = "PFSFlag";  // It's fantastic data quality! :D
        private const string PfsFlagDescriptionSuffix = " PFS Flag";
        /// <summary>
        /// Turns one field group in the current row into a single TestResult. Empty fields are
        /// skipped.
        /// </summary>
        private static void ReadTestResult(DbDataReader reader, Test test, ResultFieldGroupInfo testResultFieldGroup)
        {
            // Note that there is NO QUALITY CONTROL in this data at all. It might even contain actual nulls! Also, Megger64 may have say nul-byte & noncharacter forbidden values.
            string description = null;
            string statusCode = null;
            string recordedValue = null;
            string output = null;

            foreach (var f in testResultFieldGroup.Fields)
            {
                var value = reader[f.Ordinal].ToString();
                if (string.IsNullOrEmpty(value))
                    continue;

                // A non-result group has one field, so a value becomes an information result with
                // status "I".
                if (!testResultFieldGroup.IsResultGroup)
                {
                    recordedValue = value;
                    statusCode = "I";
                }
                else
                {
                    switch (f.SubType)
                    {
                        case "Result":
                            recordedValue = value;
                            continue;
                        case "TestCurrent":
                            // It's not clear if TestCurrent is physically attached to a result field/has overrides on non-result types, or always only appears on results. Ignoring it seems safe, given it does not contradict that it might be so attached.
                            output = value;
                            continue;
                        case "Description":
                            description = value;
                            continue;
                        case PfsFlagSuffix:
                            // Only the flag reaches the status line below; the other subtypes
                            // continue. The status is its first letter, so "Fail" gives "F". An
                            // unknown flag drops this group's result but keeps the test.
                            if (!new[] { "P", "F", "Fail", "S" }.Contains(value))
                            {
                                var message = $"Unhandled PFSFlag value \"{value}\" when reading {f} in {testResultFieldGroup}.";
                                logger.Warn(message);
                                // Haven't seen any of these, so currently we just don't import.
                                return;
                            }
                            break;
                        default:
                            throw new NotImplementedException("Unhandled result type \"" + f.SubType + "\".");
                    }

                    // The status code should be the first letter.
                    statusCode = value.Substring(0, 1);
                }
            }

            // Should never be null, but if so, we watched it be resolved.
            if (statusCode != null)
            {
                // A group whose fields were all empty adds nothing.
                test.TestResults.Add(new TestResult
                {
                    Description = description == null ? testResultFieldGroup.Description : $"{testResultFieldGroup.Description} ({description})",
                    Result = recordedValue,
                    StatusId = statusCode,
                    Output = output
                });
            }
        }

        /// <summary>
        /// Uses the column description, or the humanized column name. For result groups the flag
        /// suffix and counter are removed first, e.g. "EarthBondPFSFlag2" without a description
        /// gives "Earth bond". Throws if the suffix is absent or the description ends up empty.
        /// </summary>
        private static void SetGroupDescription(ResultFieldGroupInfo group, ResultFieldInfo field)
        {
            // When It's a result field group, all of the fields should be... or they should be for a single type, anyway.
            if (!group.IsResultGroup)
                group.Description = field.Description ?? field.Name.Humanize();
            else
            {
                var specificDescriptionSuffix = PfsFlagDescriptionSuffix + (!group.Counter.HasValue ? "" : " " + group.Counter);
                var specificFieldSuffix = PfsFlagSuffix + (!group.Counter.HasValue ? "" : group.Counter);
                if (field.Description != null && !field.Description.EndsWith(specificDescriptionSuffix))
                    throw new Exception("Unexpected PFS field description.");
                if (field.Name != null && !field.Name.EndsWith(specificFieldSuffix))
                    throw new Exception("Unexpected PFS field name.");
                group.Description = field.Description != null ? field.Description.Substring(0, field.Description.Length - specificDescriptionSuffix.Length) : field.Name.Substring(0, field.Name.Length - specificFieldSuffix.Length).Humanize();
            }
            if (string.IsNullOrEmpty(group.Description))
                throw new Exception();
        }

        private static IList<ResultFieldGroupInfo> GetTestResultFieldGroups(System.Data.OleDb.OleDbConnection conn, string tableName)
        {
            // Filter out fields which are really for logging rather than being a result value.
            var ignoreFields = new[] { "ResultNumber", "AssetNumber", "RecordAdded", "TestNumber", "TestDate", "TestTime", "TestInterval", "TestIntervalUnit", "UserIdentity", "Notes", "UserNotes", "TestNotes", "JoinKey", "VisualLog" };
            // Schema ordinals are 1-based; readers use 0-based indexes, and the rows are read with
            // select *.
            var fields = conn.GetSchema("Columns", new[] { null, null, tableName, null }).AsEnumerable().OrderBy(c => c.Field<Int64>("ORDINAL_POSITION")).Select(c => new ResultFieldInfo
            {
                Ordinal = (int)c.Field<Int64>("ORDINAL_POSITION") - 1,
                Name = c.Field<string>("COLUMN_NAME"),
                Description = c.Field<string>("DESCRIPTION"),
            }).Where(f => !ignoreFields.Contains(f.Name)).ToArray();
            // The counter is optional: "InsulationPFSFlag" gives null, "BondPFSFlag3" gives 3.
            var testResultRegex = new Regex(@"^(.+)" + PfsFlagSuffix + "(\\d*)$");
            var groups = fields.Select(f => f.Name).Select(f => testResultRegex.Match(f)).Where(m => m.Success).Select(m => new ResultFieldGroupInfo
            {
                Name = m.Groups[1].Value,
                Counter = string.IsNullOrEmpty(m.Groups[2].Value) ? null : (int?)int.Parse(m.Groups[2].Value),
                IsResultGroup = true,
                Fields = new List<ResultFieldInfo>(),
            }).ToList();

            // Four hands for the old man, four hands indeed.
            foreach (var g in groups)
            {
                // A field joins the group when it is the group name, then a subtype, then the
                // counter, e.g. "BondResult3" with subtype "Result". The flag column joins too,
                // with subtype "PFSFlag".
                var suffixRegex = new Regex($"^{g.Name}(.+){g.Counter}$");
                foreach (var f in fields)
                {
                    var match = suffixRegex.Match(f.Name);
                    if (match.Success)
                    {
                        f.SubType = match.Groups[1].Value;
                        g.Fields.Add(f);
                    }
                }
            }


            // These can be extra fields, or songle result fields.
            var extraFields = fields.Where(f => !groups.SelectMany(g => g.Fields).Contains(f));
            // Fields claimed by no result group each become a single-field information group.
            foreach (var f in extraFields)
            {
                groups.Add(new ResultFieldGroupInfo
                {
                    Name = f.Name,
                    IsResultGroup = false,
                    Fields = new List<ResultFieldInfo> { f },
                });
            }

            foreach (var g in groups)
            {
                // A result group must hold exactly one flag field, or Single throws.
                if (g.IsResultGroup)
                    SetGroupDescription(g, g.Fields.Single(f => f.SubType == PfsFlagSuffix));
                else
                    SetGroupDescription(g, g.Fields.Single());
            }
            return groups;
        }

        /// <summary>
        /// Maps ContactNumber to its node and ContactParent. Only CLIENT and LOCATION contacts are
        /// kept. Address parts are joined even when empty, and a client's postcode is part of its
        /// address.
        /// </summary>
        private static Dictionary<int, (IHierarchyNode, int)> ReadTree(System.Data.OleDb.OleDbConnection conn)
        {
            var tree = new Dictionary<int, (IHierarchyNode, int)>();
            conn.EachTableRow("Contacts", (reader) =>
            {
                // Most fields seemed to be always be filled in some way, despite not containing much info at all for the most part.
                // Search for DEFAULT 0 and Always in the DDL for info.
                // The ContactNotes field appears to have been used for all kinds of junk data.
                var contactType = DBExtensions.GetNullableString(reader, "ContactType")?.ToUpperInvariant();
                var contactNumber = (int)reader["ContactNumber"];
                var contactParent = (int)reader["ContactParent"];
                var contactName = reader["ContactName"].ToString();
                var contactAddress1 = reader["ContactAddress1"].ToString();
                var contactAddress2 = reader["ContactAddress2"].ToString();
                var contactAddress3 = reader["ContactAddress3"].ToString();
                // No Address5 field exists.
                var contactAddress4 = reader["ContactAddress4"].ToString();
                var contactPostcode = reader["ContactPostcode"].ToString();
                switch (contactType)
                {
                    case "CLIENT":
                        var client = new Client
                        {
                            Name = contactName,
                            Address = string.Join("\r\n", contactAddress1, contactAddress2, contactAddress3, contactAddress4, contactPostcode),
                            Phone = reader["ContactTelephoneWork"].ToString(),
                            Phone2 = reader["ContactTelephoneHome"].ToString(),
                            Fax = reader["ContactFax"].ToString(),
                            Email = reader["ContactEmail"].ToString(),
                            Notes = reader["ContactNotes"].ToString(),
                            Mobile = reader["ContactTelephoneMobile"].ToString(),
                        };
                        // Meggers appears to not support contactParent-to-childContact relations which are not one-to-one.
                        tree.Add(contactNumber, (client, contactParent));
                        break;
                    case "LOCATION":
                        var site = new Site
                        {
                            Name = contactName,
                            Address = string.Join("\r\n", contactAddress1, contactAddress2, contactAddress3, contactAddress4),
                            Postcode = contactPostcode,
                            Telephone = string.Join(", ", new[] { reader["ContactTelephoneWork"].ToString(), reader["ContactTelephoneMobile"].ToString(), reader["ContactTelephoneHome"].ToString() }.Where(i => !string.IsNullOrWhiteSpace(i))),
                            Fax = reader["ContactFax"].ToString(),
                            Email = reader["ContactEmail"].ToString(),
                            Notes = reader["ContactNotes"].ToString(),
                        };
                        // A duplicate ContactNumber throws.
                        tree.Add(contactNumber, (site, contactParent));
                        break;
                    default:
                        // There looks to be some other types, but this seems to just be the only one seen. They fail cleanly in importing.
                        // Other formats don't include these in the models.
                        break;
                }
            });
            return tree;
        }
    }
}
