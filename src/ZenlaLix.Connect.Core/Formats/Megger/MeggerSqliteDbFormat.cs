/*
 * Converts between PatDataset objects and a SQLite asset database, in both directions. Read opens
 * a file read-only and loads tables in dependency order: test specifications, test groups, group
 * positions, clients, sites, assets, test results, then individual results. Each child row finds
 * its parent through dictionaries keyed by the stored integer indexes, so a parent missing from
 * the file raises KeyNotFoundException. Write creates a new file, builds the schema for
 * WriteFileVersion, then inserts test groups before the client, site and asset rows inside one
 * transaction, because asset rows refer to the group indexes handed out while the groups are
 * written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Humanizer;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Formats.ApolloPat;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Formats.Megger
{
    /// <summary>
    ///     A format for reading / writing Megger machine SQLite-based databases
    /// </summary>
    public class MeggerSqliteDbFormat : IFormat, IFileFormat, IWritableFormat
    {
        /// <summary>
        /// Name of the fallback test group. On write, any asset with no test group, or a group name
        /// not in the dataset, points at the index of this group. WriteTestGroups adds the group
        /// when the dataset lacks it, and WriteHierarchyData assumes it is present in the index
        /// dictionary.
        /// </summary>
        private const string NullTestGroupName = "(SELECT)";

        /// <summary>
        ///     A version defining the format of data to be written in the SQLite database
        /// </summary>
        public MeggerFileVersion WriteFileVersion { get; set; }

        /// <summary>
        /// Write names the output file with this extension, so the default base name in WriteStream
        /// yields "megger.db".
        /// </summary>
        public string FileExtension => "db";
        /// <summary>
        /// A new descriptor is built on every get. It asks for no tests and no test results because
        /// Write stores only groups, the client/site/asset hierarchy and fixed parameter rows, and
        /// never writes TestResult or IndividualTestResult rows.
        /// </summary>
        public PatDatasetCompletenessDescriptor DatasetCompletenessRequiredForWrite =>
            new PatDatasetCompletenessDescriptor
            {
                IncludesTests = IncludesTestsEnum.None,
                IncludesTestResults = false
            };

        /// <summary>
        ///     Initialises an instance of the <see cref="MeggerSqliteDbFormat" /> class writing the current file version.
        /// </summary>
        public MeggerSqliteDbFormat() : this(MeggerFileVersion.v1_05)
        {
        }

        /// <summary>
        ///     Initialises an instance of the <see cref="MeggerSqliteDbFormat" /> class.
        /// </summary>
        /// <param name="writeFileVersion">
        ///     The file version to use when writing a new SQLite database.
        /// </param>
        public MeggerSqliteDbFormat(MeggerFileVersion writeFileVersion)
        {
            // Only the write path uses this value: it picks the schema in CreateDB and the Client
            // insert variant in WriteHierarchyData. Read accepts a file of either layout.
            this.WriteFileVersion = writeFileVersion;
        }

        /// <summary>
        /// Encodes the write version after the class name, e.g. "MeggerSqliteDbFormat:v1_05", so
        /// ConfigureFromFingerprint can restore the same setting.
        /// </summary>
        public string Fingerprint => $"{nameof(MeggerSqliteDbFormat)}:{WriteFileVersion}";

        /// <summary>
        /// Parses a string in the Fingerprint form and sets WriteFileVersion from it. Any malformed
        /// input throws ArgumentOutOfRangeException.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            // The pattern is not anchored, so it can match inside a longer string. The exact
            // comparison at the end of the method rejects such input.
            var match = Regex.Match(fingerprint, @"MeggerSqliteDbFormat:(?<WriteFileVersion>[\w]+)");
            if (!match.Success) throw new ArgumentOutOfRangeException(nameof(fingerprint));

            // Enum.TryParse also accepts numeric text, so a digit string parses to whatever enum
            // value that number gives.
            if (!Enum.TryParse(match.Groups["WriteFileVersion"].Value, out MeggerFileVersion writeFileVersion))
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
            // The version is assigned before the final equality check. A fingerprint rejected by
            // that check can therefore still leave WriteFileVersion changed.
            this.WriteFileVersion = writeFileVersion;

            // Rebuilding Fingerprint from the parsed version and comparing it exactly rejects
            // extra text around the match, e.g. "xMeggerSqliteDbFormat:v1_05" or
            // "MeggerSqliteDbFormat:v1_05 ".
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// The progress handler is accepted but never raised here.
        /// </summary>
        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // Non-SQLite input is refused before any temporary file is involved.
            if (!stream.IsSqlite())
                throw new ArgumentException("File must be an SQLite database.");

            // Read takes a file path, so it is handed to this helper as the function to run
            // against a filename holding the stream's content.
            return CommonStream.FunctionOfTempFileFromStream(stream, Read);
        }

        /// <summary>
        /// Writes into a unique temporary directory, loads the finished file fully into memory and
        /// returns it as a MemoryStream. The caller gets a stream that does not depend on the file,
        /// which is deleted afterwards.
        /// </summary>
        public Stream WriteStream(PatDataset dataset)
        {
            // A fresh GUID-named directory keeps concurrent exports from colliding on the fixed
            // base name "megger".
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            try
            {
                // ReadAllBytes runs before the finally block, so the whole file is in memory
                // before the directory is removed.
                return new MemoryStream(System.IO.File.ReadAllBytes(Write(dataset, directory, "megger")));
            }
            finally
            {
                // Recursive delete removes the database file along with its directory, even when
                // Write throws.
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// Inverse of LoadVARatingFromNotes. For example, 1500 becomes "Load VA Rating: 1500", and
        /// 0 becomes null, so an asset with no rating gets no notes on read.
        /// </summary>
        private static string LoadVARatingToNotes(long loadAVRating)
        {
            return loadAVRating == 0
                ? null
                : $"Load VA Rating: {loadAVRating}";
        }

        /// <summary>
        ///     Read an SQLite database from an asset table database used by a Megger machine, and return it as a dataset.
        /// </summary>
        /// <param name="filename">Path of an existing Megger database.</param>
        /// <returns>Data read from the Megger database</returns>
        public static PatDataset Read(string filename)
        {
            // Read-only mode leaves the source file unchanged. The using block closes the
            // connection after the dataset is built.
            using (var con = new SQLiteConnection($"Data Source={filename};Mode=ReadOnly"))
            {
                // The queries below run in an order that matters: a parent table is always read
                // before the rows that look it up.
                con.Open();

                #region Read test groups & individual tests
                // Groups specifications by TestGroupIndex so each group row can collect its own
                // tests. The reader ordinals follow the SELECT column order, so GetInt64(4) is
                // TestGroupIndex and GetInt32(1) is IndividualTestIndex. Nullable integer columns
                // are narrowed from long to int? only when present.
                var testGroupTests = con.Select(@"select Duration, IndividualTestIndex, Repetition, SubType, TestGroupIndex, TestLimit FROM IndividualTestSpecification",
                    rdr => new MeggerGroupTest
                    {
                        GroupId = (int) rdr.GetInt64(4),
                        TestType = rdr.GetInt32(1),
                        Duration = rdr.GetNullable<long>(0)?.Into(i => (int?) i),
                        Repetition = rdr.GetNullable<long>(2)?.Into(i => (int?) i),
                        SubType = rdr.GetNullable<long>(3)?.Into(i => (int?) i),
                        Limit = rdr.GetNullable<double>(5)
                    })
                    .ToLookup(i => i.GroupId);
                // Keyed by TestGroupIndex. Positions, assets and both result tables use it to
                // resolve a stored group index.
                var testGroupDict = new Dictionary<int, MeggerGroup>();
                // Casting Description to TEXT makes it readable as a string even in the newer
                // schema, where CreateDB declares that column INTEGER.
                con.EachResultRow(@"select TestGroupIndex, Class, CAST(Description as TEXT), TestGroupId, VoltageOutput FROM TestGroup", rdr =>
                {
                    // Add throws on a duplicate TestGroupIndex.
                    var id = (int) rdr.GetInt64(0);
                    // testGroupTests[id] on a lookup returns an empty sequence for a group with no
                    // specifications, so every group gets a list, possibly empty.
                    testGroupDict.Add(id, new MeggerGroup
                    {
                        Class = (byte) rdr.GetInt32(1),
                        Description = rdr.GetNullableString(2),
                        Name = rdr.GetNullableString(3),
                        VoltageOutput = rdr.GetInt32(4),
                        MeggerGroupTests = testGroupTests[id].ToList()
                    });
                });
                // A position stores only the group name. Write maps that name back to the new
                // index it assigns to each group.
                var testGroupPositions = new List<MeggerGroupPosition>();
                con.EachResultRow(@"select Category, Position, TestGroupIndex FROM TestGroupPosition", rdr =>
                {
                    // A position whose TestGroupIndex has no TestGroup row throws
                    // KeyNotFoundException.
                    testGroupPositions.Add(new MeggerGroupPosition
                    {
                        GroupName = testGroupDict[rdr.GetInt32(2)].Name,
                        Category = rdr.GetInt32(0),
                        Position = rdr.GetInt32(1)
                    });
                });
                #endregion

                // The clients list keeps table order for the result, while clientDict resolves
                // Location.ClientIndex.
                var clients = new List<Client>();
                var clientDict = new Dictionary<long, Client>();
                // Location rows become Site objects, keyed by LocationIndex.
                var siteDict = new Dictionary<long, Site>();
                // Keyed by AssetIndex so TestResult rows can attach to their asset.
                var assetDict = new Dictionary<long, Asset>();
                // Maps TestResultIndex to AssetIndex. Individual results need the asset to recover
                // its test group.
                var assetIdByTestIdDict = new Dictionary<long, long>();
                // Keyed by TestResultIndex. IndividualTestResult rows use it to find the test they
                // belong to.
                var testDict = new Dictionary<long, Test>();

                // Holds each asset's stored group index, which is null when the column is NULL.
                // Both result readers need the group, but the Asset object keeps only its name.
                var assetTestGroupDict = new Dictionary<long, long?>();

                #region Read hierarchy
                // The four address lines and postcode are merged into one Address string. Write
                // splits that string again with new AddressInfo(client.Address).
                con.EachResultRow(@"select ClientIndex, Address1, Address2, Address3, Address4, ClientId, Postcode FROM Client", rdr =>
                {
                    var id = rdr.GetInt64(0);
                    var addressLine1 = rdr.GetNullableString(1);
                    var addressLine2 = rdr.GetNullableString(2);
                    var addressLine3 = rdr.GetNullableString(3);
                    var addressLine4 = rdr.GetNullableString(4);
                    var name = rdr.GetNullableString(5);
                    var postcode = rdr.GetNullableString(6);
                    var client = new Client
                    {
                        Name = name,
                        Address = new AddressInfo(addressLine1, addressLine2, addressLine3, addressLine4, postcode).ToSingleField()
                    };
                    // Add throws on a duplicate ClientIndex.
                    clientDict.Add(id, client);
                    clients.Add(client);
                });
                // Each Location row becomes a Site under the client given by its ClientIndex. A
                // ClientIndex with no Client row throws KeyNotFoundException.
                con.EachResultRow(@"select LocationIndex, Address1, Address2, Address3, Address4, ClientIndex, LocationId, Postcode FROM Location", rdr =>
                {
                    var id = rdr.GetInt64(0);
                    var addressLine1 = rdr.GetNullableString(1);
                    var addressLine2 = rdr.GetNullableString(2);
                    var addressLine3 = rdr.GetNullableString(3);
                    var addressLine4 = rdr.GetNullableString(4);
                    var parentId = rdr.GetInt64(5);
                    var name = rdr.GetNullableString(6);
                    var postcode = rdr.GetNullableString(7);
                    var client = clientDict[parentId];
                    var site = new Site
                    {
                        Name = name,
                        Address = new AddressInfo(addressLine1, addressLine2, addressLine3, addressLine4, postcode).ToSingleField()
                    };
                    siteDict.Add(id, site);
                    client.Sites.Add(site);
                });


                // Asset rows are read after sites because LocationIndex must already be in
                // siteDict.
                con.EachResultRow(@"select AssetIndex, AssetId, Description, FuseRating, LoadVARating, LocationIndex, SerialNumber, TestGroupIndex, RoomId, RetestFrequency FROM Asset", rdr =>
                {
                    var id = rdr.GetInt64(0);
                    var assetId = rdr.GetNullableString(1);
                    var description = rdr.GetNullableString(2);
                    var fuseRating = rdr.GetInt64(3);
                    var loadVaRating = rdr.GetInt64(4);
                    var locationId = rdr.GetInt64(5);
                    var serialNumber = rdr.GetNullableString(6);
                    var testGroup = rdr.GetNullable<long>(7);
                    var locationName = rdr.GetNullableString(8);
                    // Decodes the single RetestFrequency integer into the electrical and visual
                    // period values. WriteHierarchyData packs them back with RetestInfo.ToCode.
                    var retestInterval = RetestInfo.FromCode(rdr.GetInt32(9));
                    var site = siteDict[locationId];

                    // RoomId becomes a Location under the site, shared by every asset with the
                    // same RoomId. SingleOrDefault would throw if two locations of one site had
                    // the same name, but this code only ever adds a name that is not yet present.
                    var location = site.Locations.SingleOrDefault(l => l.Name == locationName);
                    if (location == null)
                    {
                        location = new Location {Name = locationName};
                        site.Locations.Add(location);
                    }

                    // A non-null index that is missing from TestGroup throws KeyNotFoundException.
                    var testGroupObj = testGroup == null ? null : testGroupDict[(int)testGroup.Value];

                    // ClassId is set only when the group's Class is 1 or 2. Any other class, or no
                    // group, leaves it null.
                    var asset = new Asset
                    {
                        AssetId = assetId,
                        Description = description,
                        Fuse = fuseRating,
                        Notes = LoadVARatingToNotes(loadVaRating),
                        SerialNumber = serialNumber,
                        RetestPeriod = retestInterval.Period,
                        RetestPeriodUnitId = (int?)retestInterval.PeriodUnit,
                        RetestPeriodVisual = retestInterval.VisualPeriod,
                        RetestPeriodVisualUnitId = (int?)retestInterval.VisualPeriodUnit,
                        TestGroup = testGroupObj?.Name,
                        ClassId = testGroupObj is { } && new[] { 1, 2 }.Contains(testGroupObj.Class) ? (int?)testGroupObj.Class : null
                    };
                    // Add throws on a duplicate AssetIndex.
                    assetDict.Add(id, asset);
                    location.Assets.Add(asset);

                    // Null is stored for assets without a group, so later lookups find the key and
                    // then skip the group.
                    assetTestGroupDict.Add(id, testGroup);
                });
                #endregion

                #region Read tests
                // TestResult rows need assetDict and assetTestGroupDict, so they are read after
                // the hierarchy.
                con.EachResultRow(@"select TestResultIndex, AssetIndex, DateTime, OverallResult, RepairCode, UserNotes, UserName FROM TestResult", rdr =>
                {
                    var id = rdr.GetInt64(0);
                    var assetId = rdr.GetInt64(1);
                    // DateTime is Unix seconds, converted to UTC and then marked Unspecified. For
                    // example, 86400 becomes 1970-01-02 00:00:00 with no time zone attached.
                    // EncodeDateTime on the write side treats such a value as UTC again.
                    var dateTime = rdr.GetInt64(2).Into(u => DateTimeOffset.FromUnixTimeSeconds(u).UtcDateTime).Into(dt => DateTime.SpecifyKind(dt, DateTimeKind.Unspecified));
                    var overallResult = rdr.GetInt32(3);
                    var repairCode = rdr.GetInt32(4);
                    var userNotes = rdr.GetNullableString(5);
                    var userName = rdr.GetNullableString(6);

                    // A result for an AssetIndex with no Asset row throws KeyNotFoundException.
                    var asset = assetDict[assetId];
                    var testGroupId = assetTestGroupDict[assetId];
                    var testGroup = testGroupId == null ? null : testGroupDict[(int)testGroupId.Value];

                    // The test name is the group's Description, a space and the group name in
                    // brackets, with leading whitespace removed. Description "Kettle" and name
                    // "K1" give "Kettle [K1]". A null or empty Description gives "[K1]", because
                    // the leading space is trimmed.
                    var test = new Test
                    {
                        Date = dateTime,
                        Notes = userNotes,
                        Person = userName,
                        Name = testGroup == null ? null : (testGroup.Description + " [" + testGroup.Name + "]").TrimStart()
                    };

                    // Each test of a grouped asset gets an informational entry with status "I"
                    // recording the group's output voltage, e.g. 230 gives "230V".
                    if (testGroup != null)
                    {
                        test.TestResults.Add(new TestResult
                        {
                            StatusId = "I",
                            Description = "Output Voltage",
                            Output = $"{testGroup.VoltageOutput}V"
                        });
                    }

                    // Both maps are keyed by TestResultIndex, so a duplicate index throws here
                    // before the test is attached.
                    testDict.Add(id, test);
                    assetIdByTestIdDict.Add(id, assetId);

                    asset.Tests.Add(test);
                });

                // Individual results are read last because each one needs its parent test in
                // testDict.
                con.EachResultRow(@"select IndividualTestIndex, Measurement, Number, Result, Subtype, TestLimit, TestResultIndex, VisualFailureCode FROM IndividualTestResult", rdr =>
                {
                    // The stored integer is cast straight to the enum. An undefined value stays
                    // numeric and its ToString gives the digits.
                    var testType = (MeggerTestResultType)rdr.GetInt64(0);
                    var measurement = rdr.GetNullableString(1);
                    var number = rdr.GetInt64(2);
                    var result = rdr.GetInt64(3);
                    var subtype = rdr.GetInt64(4);
                    var limit = rdr.GetDouble(5);
                    var testResultIndex = rdr.GetInt64(6);
                    var visualFailureCode = rdr.GetInt64(7);

                    // A result whose TestResultIndex has no TestResult row throws
                    // KeyNotFoundException.
                    var test = testDict[testResultIndex];
                    var assetId = assetIdByTestIdDict[testResultIndex];
                    var testGroupId = assetTestGroupDict[assetId];
                    var testGroup = testGroupId == null ? null : testGroupDict[(int)testGroupId.Value];
                    
                    // Only codes 1, 2 and 3 are mapped, to "P", "F" and "S". Any other code throws
                    // and aborts the whole read.
                    var resultString = result switch
                    {
                        1 => "P",
                        2 => "F",
                        3 => "S",
                        _ => throw new NotImplementedException($"Unhandled result value: {result}")
                    };
                    
                    // Humanize turns the enum member name into words, e.g. a PascalCase name like
                    // "LowResistance" becomes "Low resistance".
                    var testResultType = testType.ToString().Humanize();
                    // A stored limit of 0 is treated as no limit and gives a null Limit. Any other
                    // limit is formatted with double.ToString in the current culture.
                    var testResult = new TestResult
                    {
                        Description = testResultType,
                        StatusId = resultString,
                        Result = measurement,
                        Limit = limit == 0 ? (string)null : limit.ToString()
                    };
                    test.TestResults.Add(testResult);
                });
                #endregion

                // Test groups are returned in dictionary order. Write later gives them fresh
                // indexes from 1 in that order.
                return new PatDataset
                {
                    Clients = clients,
                    TestGroups = testGroupDict.Values.ToList(),
                    TestGroupPositions = testGroupPositions
                };
            }
        }

        /// <summary>
        ///     Creates and saves an SQLite file with the file type and content used by Megger.
        /// </summary>
        /// <param name="dataSet">A data to be converted into Megger format</param>
        /// <param name="directory">A FULL directory path, eg. C:\Temp\export</param>
        /// <param name="fileNameBase">Base filename, WITHOUT Megger file type suffix. Suffix string is determined by WriteFileVersion and automatically added.</param>
        /// <returns>Filename of created asset file including suffix and directory path</returns>
        public string Write(PatDataset dataSet, string directory, string fileNameBase)
        {
            #region Config

            // Characters outside ASCII letters and digits are stripped before HardTruncate(8)
            // runs. For example, "my-file_2" becomes "myfile2", and "megger" stays "megger".
            fileNameBase = new Regex("[^a-zA-Z0-9]").Replace(fileNameBase, "").HardTruncate(8);
            var filename = Path.Combine(directory, fileNameBase + "." + FileExtension);
            #endregion

            // CreateFile makes a new empty database at the path. The tables are created later
            // inside the transaction.
            SQLiteConnection.CreateFile(filename);

            using (var con = new SQLiteConnection("Data Source=" + filename + ";Version=3;"))
            {
                con.Open();

                // Every statement from schema creation to the parameter rows runs in one
                // transaction, so a failure such as an unencodable retest period rolls back the
                // file's contents.
                using (var transaction = con.BeginTransaction())
                {
                    // The schema must exist before any insert. An unknown version throws
                    // KeyNotFoundException inside CreateDB.
                    CreateDB(con, WriteFileVersion);

                    // Groups are written before the hierarchy because WriteHierarchyData needs
                    // testGroupIdDict, including the fallback group, to fill Asset.TestGroupIndex.
                    WriteTestGroups(con, dataSet, out var testGroupIdDict);

                    // A single Company row is written with a fixed name and empty address and
                    // contact fields.
                    con.ExecuteNonQuery("INSERT INTO Company (Name, Address1, Address2, Address3, Address4, Postcode, ContactNo, LabelText) VALUES('TelteRia export','','','','','', '', '')");

                    // Client, Location and Asset rows are numbered from 1 in dataset order. This
                    // is why the parameter rows below can name client 1 and location 1 when the
                    // dataset has at least one client and site.
                    WriteHierarchyData(con, WriteFileVersion, dataSet.Clients, testGroupIdDict);

                    // These four Name/Value rows mark client 1 and location 1 as current and leave
                    // SerialNumber and Model empty.
                    con.ExecuteNonQuery($@"INSERT INTO CurrentParameters VALUES('CurrentClient', '1')");
                    con.ExecuteNonQuery($@"INSERT INTO CurrentParameters VALUES('CurrentLocation', '1')");
                    con.ExecuteNonQuery($@"INSERT INTO CurrentParameters VALUES('SerialNumber', '')");
                    con.ExecuteNonQuery($@"INSERT INTO CurrentParameters VALUES('Model', '')");

                    transaction.Commit();
                }
            }

            return filename;
        }

        /// <summary>
        /// Flattens Client, Site, Location and Asset into the Client, Location and Asset tables.
        /// Indexes come from counters that run across the whole export, not per parent: the second
        /// site of the second client might get LocationIndex 3. Child rows store the current parent
        /// counter as their foreign key.
        /// </summary>
        private static void WriteHierarchyData(SQLiteConnection con, MeggerFileVersion fileVersion, IEnumerable<Client> clients, Dictionary<string, int> testGroupIdDict)
        {
            long clientId = 1;
            long siteId = 1;
            long assetId = 1;
            
            // The fallback group must be in the dictionary. WriteTestGroups guarantees this by
            // adding it when the dataset lacks it, and the indexer would otherwise throw.
            var nullTestGroupId = testGroupIdDict[NullTestGroupName];

            foreach (var client in clients)
            {
                // Splits the single address string back into four lines and a postcode, reversing
                // ToSingleField from the read path.
                var clientAddInfo = new AddressInfo(client.Address);
                switch (fileVersion)
                {
                    // The older Client table has no print columns, so the two versions need
                    // different column lists.
                    case MeggerFileVersion.v1_04:
                        con.ExecuteNonQuery($@"INSERT INTO Client (ClientIndex, Address1, Address2, Address3, Address4, ClientId, Postcode) VALUES({clientId}, $address1, $address2, $address3, $address4, $clientId, $postcode)",
                            new SQLiteParameter("$clientId", client.Name),
                            new SQLiteParameter("$address1", clientAddInfo.Line1),
                            new SQLiteParameter("$address2", clientAddInfo.Line2),
                            new SQLiteParameter("$address3", clientAddInfo.Line3),
                            new SQLiteParameter("$address4", clientAddInfo.Line4),
                            new SQLiteParameter("$postcode", clientAddInfo.Postcode)
                        );
                        break;

                    // The newer Client table adds PrintDate and PrintNextDate. Both are set to 1
                    // for every client.
                    case MeggerFileVersion.v1_05:
                        con.ExecuteNonQuery($@"INSERT INTO Client (ClientIndex, Address1, Address2, Address3, Address4, ClientId, Postcode, PrintDate, PrintNextDate) VALUES({clientId}, $address1, $address2, $address3, $address4, $clientId, $postcode, 1, 1)",
                            new SQLiteParameter("$clientId", client.Name),
                            new SQLiteParameter("$address1", clientAddInfo.Line1),
                            new SQLiteParameter("$address2", clientAddInfo.Line2),
                            new SQLiteParameter("$address3", clientAddInfo.Line3),
                            new SQLiteParameter("$address4", clientAddInfo.Line4),
                            new SQLiteParameter("$postcode", clientAddInfo.Postcode)
                        );
                        break;

                    // Any other version throws NotImplementedException. When called from Write,
                    // CreateDB would already have thrown for such a version.
                    default:
                        throw new NotImplementedException();
                }

                foreach (var site in client.Sites)
                {
                    var siteAddInfo = new AddressInfo(site.Address);

                    // Sites are stored as Location rows. ClientIndex takes the current client
                    // counter, and LocationIndex the site counter.
                    con.ExecuteNonQuery($@"INSERT INTO Location (LocationIndex, Address1, Address2, Address3, Address4, ClientIndex, LocationId, Postcode) VALUES({siteId},$address1, $address2, $address3, $address4, {clientId}, $locationId, $postcode)",
                        new SQLiteParameter("$locationId", site.Name),
                        new SQLiteParameter("$address1", siteAddInfo.Line1),
                        new SQLiteParameter("$address2", siteAddInfo.Line2),
                        new SQLiteParameter("$address3", siteAddInfo.Line3),
                        new SQLiteParameter("$address4", siteAddInfo.Line4),
                        new SQLiteParameter("$postcode", siteAddInfo.Postcode)
                    );

                    // Locations have no table of their own. Their name goes into each asset's
                    // RoomId, and Read rebuilds locations by grouping assets on it.
                    foreach (var location in site.Locations)
                    {
                        foreach (var asset in location.Assets)
                        {
                            int retestInfo;
                            try
                            {
                                // Packs the electrical and visual retest periods and their units
                                // into the single integer stored in RetestFrequency.
                                retestInfo = RetestInfo.ToCode(
                                    asset.RetestPeriod,
                                    (RetestPeriodUnitEnum?) asset.RetestPeriodUnitId,
                                    asset.RetestPeriodVisual,
                                    (RetestPeriodUnitEnum?) asset.RetestPeriodVisualUnitId
                                );
                            }
                            catch (UnencodableRetestPeriodException ex)
                            {
                                // The exception is rethrown with the asset's id prefixed, keeping
                                // the original as the inner exception. Unwinding out of the
                                // transaction aborts the whole write.
                                throw new UnencodableRetestPeriodException($"Asset {asset.AssetId}: {ex.Message}", ex);
                            }

                            // Recovers the rating that Read put into Notes. Notes without that
                            // text give 0.
                            var loadVa = LoadVARatingFromNotes(asset.Notes);

                            // An asset with a null TestGroup, or with a name missing from the
                            // groups just written, points at the fallback group's index.
                            var assetTestGroupId = (asset.TestGroup != null && testGroupIdDict.TryGetValue(asset.TestGroup, out var id)) ? id : nullTestGroupId;


                            // Numeric values are interpolated into the SQL, while text and the
                            // creation date are bound as parameters. A null Fuse is written as 0
                            // after rounding to a whole number.
                            con.ExecuteNonQuery($@"INSERT INTO Asset (AssetIndex, AssetId, DateTimeAdded, Description, FuseRating, LoadVARating, LocationIndex, SerialNumber, TestGroupIndex, RoomId, RetestFrequency) VALUES({assetId}, $assetId, $dateTimeAdded, $description, {Math.Round(asset.Fuse.GetValueOrDefault())}, {loadVa}, {siteId}, $serialNumber, {assetTestGroupId}, $roomId, {retestInfo})",
                                new SQLiteParameter("$assetId", asset.AssetId),
                                new SQLiteParameter("$dateTimeAdded", EncodeDateTime(asset.CreatedDate)),
                                new SQLiteParameter("$description", asset.Description),
                                new SQLiteParameter("$serialNumber", asset.SerialNumber),
                                new SQLiteParameter("$roomId", location.Name)
                            );

                            // The asset counter is advanced after each insert, so AssetIndex is
                            // unique across the file.
                            assetId++;
                        }
                    }

                    // The site counter advances after all of a site's assets, which were written
                    // with the site's LocationIndex.
                    siteId++;
                }

                clientId++;
            }
        }

        /// <summary>
        /// Treats the value as UTC whatever its Kind and returns whole Unix seconds. For example,
        /// 1970-01-01 00:01:00 gives 60. Read reverses this with FromUnixTimeSeconds.
        /// </summary>
        private static long EncodeDateTime(DateTime createdDate)
        {
            return new DateTimeOffset(createdDate, TimeSpan.Zero).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Writes every dataset group, plus the fallback group if it is missing, with indexes 1, 2,
        /// 3… in list order, then writes positions. Through the out parameter it returns a map from
        /// group name to the assigned index.
        /// </summary>
        private static void WriteTestGroups(SQLiteConnection con, PatDataset dataSet, out Dictionary<string, int> testGroupIdDict)
        {
            // Add null test group if not already present in test group list
            var dataSetTestGroups = dataSet.TestGroups.ToList();
            // SingleOrDefault throws if the dataset holds more than one group with the fallback
            // name.
            var nullTestGroup = dataSet.TestGroups.SingleOrDefault(g => g.Name == NullTestGroupName);
            if (nullTestGroup == null)
            {
                // The fallback group is class 1 at 230 V with no test specifications. It is
                // appended last, so its index is one more than the number of dataset groups.
                nullTestGroup = new MeggerGroup
                {
                    Class = 1,
                    Name = NullTestGroupName,
                    Description = "Unspecified",
                    VoltageOutput = 230,
                    MeggerGroupTests = Array.Empty<MeggerGroupTest>()
                };
                dataSetTestGroups.Add(nullTestGroup);
            }

            testGroupIdDict = new Dictionary<string, int>();

            // New indexes are assigned here. Any TestGroupIndex the groups had in a source file is
            // not kept, and positions and assets are remapped through the dictionary by name.
            var testGroupIdIterator = 1;
            foreach (var testGroup in dataSetTestGroups)
            {
                con.ExecuteNonQuery($@"INSERT INTO TestGroup (TestGroupIndex, Class, Description, TestGroupId, VoltageOutput) VALUES($testGroupIndex, $class, $description, $name, $voltageOutput)",
                    new SQLiteParameter("$testGroupIndex", testGroupIdIterator),
                    new SQLiteParameter("$class", testGroup.Class),
                    new SQLiteParameter("$description", testGroup.Description),
                    new SQLiteParameter("$name", testGroup.Name),
                    new SQLiteParameter("$voltageOutput", testGroup.VoltageOutput)
                );

                // Each specification is stored against the group's new index. An empty list writes
                // no rows.
                foreach (var test in testGroup.MeggerGroupTests)
                {
                    con.ExecuteNonQuery($@"INSERT INTO IndividualTestSpecification (Duration, IndividualTestIndex, Repetition, Subtype, TestGroupIndex, TestLimit) VALUES($duration, $individualtestindex, $repetition, $subtype, $testgroupindex, $testlimit)",
                        new SQLiteParameter("$testgroupindex", testGroupIdIterator),
                        new SQLiteParameter("$duration", test.Duration),
                        new SQLiteParameter("$individualtestindex", test.TestType),
                        new SQLiteParameter("$repetition", test.Repetition),
                        new SQLiteParameter("$subtype", test.SubType),
                        new SQLiteParameter("$testlimit", test.Limit)
                    );
                }

                // Add throws on a duplicate or null group name, because groups are identified by
                // name from here on.
                testGroupIdDict.Add(testGroup.Name, testGroupIdIterator);
                testGroupIdIterator++;
            }

            // Positions are written after all groups so every name they refer to can be resolved.
            // An unknown GroupName throws KeyNotFoundException.
            foreach (var position in dataSet.TestGroupPositions)
            {
                con.ExecuteNonQuery($@"INSERT INTO TestGroupPosition (Category, Position, TestGroupIndex) VALUES($category, $position, $testGroupIndex)",
                    new SQLiteParameter("$category", position.Category),
                    new SQLiteParameter("$position", position.Position),
                    new SQLiteParameter("$testGroupIndex", testGroupIdDict[position.GroupName])
                );
            }
        }

        /// <summary>
        /// Creates the tables and indexes for the chosen version, then seeds the Schema and
        /// IndividualTest tables. Only v1_04 and v1_05 have definitions, and any other version
        /// throws KeyNotFoundException at the lookup.
        /// </summary>
        private static void CreateDB(SQLiteConnection con, MeggerFileVersion fileVersion)
        {
            // The two versions have the same tables and columns, except that the newer one adds
            // PrintDate and PrintNextDate to Client and LicenceNumber to TestResult. It also
            // declares TestGroup.Description as INTEGER, which is why Read casts that column to
            // TEXT.
            var sqls = new Dictionary<MeggerFileVersion, string[]>
            {
                {
                    MeggerFileVersion.v1_04,
                    new[]
                    {
                        "CREATE TABLE Asset (AssetIndex INTEGER PRIMARY KEY ASC, AssetId TEXT, DateTimeAdded INTEGER, Description TEXT, FuseRating INTEGER, LoadVARating INTEGER, LocationIndex INTEGER, SerialNumber TEXT, TestGroupIndex INTEGER, 'RoomId' TEXT, RetestFrequency INTEGER)",
                        "CREATE TABLE Client (ClientIndex INTEGER PRIMARY KEY ASC, Address1 TEXT, Address2 TEXT, Address3 TEXT, Address4 TEXT, ClientId TEXT, Postcode TEXT)",
                        "CREATE TABLE Company (Name TEXT, Address1 TEXT, Address2 TEXT, Address3 TEXT, Address4 TEXT, Postcode TEXT, ContactNo TEXT, LabelText TEXT)",
                        "CREATE TABLE CurrentParameters (Name TEXT, Value TEXT)",
                        "CREATE TABLE IndividualTest (Id INTEGER)",
                        "CREATE TABLE IndividualTestResult (IndividualTestIndex INTEGER, Measurement TEXT, Number INTEGER, Result INTEGER, Subtype INTEGER, TestLimit REAL, TestResultIndex INTEGER, VisualFailureCode INTEGER)",
                        "CREATE TABLE IndividualTestSpecification (Duration INTEGER, IndividualTestIndex INTEGER, Repetition INTEGER, Subtype INTEGER, TestGroupIndex INTEGER, TestLimit REAL)",
                        "CREATE TABLE Location (LocationIndex INTEGER PRIMARY KEY ASC, Address1 TEXT, Address2 TEXT, Address3 TEXT, Address4 TEXT, ClientIndex INTEGER, LocationId TEXT, Postcode TEXT)",
                        "CREATE TABLE Schema (Name TEXT, Value TEXT)",
                        "CREATE TABLE TestGroup (TestGroupIndex INTEGER PRIMARY KEY ASC, Class INTEGER, Description TEXT, TestGroupId TEXT, VoltageOutput INTEGER)",
                        "CREATE TABLE TestGroupPosition (Category INTEGER, Position INTEGER, TestGroupIndex INTEGER)",
                        "CREATE TABLE TestResult (TestResultIndex INTEGER PRIMARY KEY ASC, AssetIndex INTEGER, DateTime INTEGER, OverallResult INTEGER, RepairCode INTEGER, UserNotes TEXT, 'UserName' TEXT)",
                        "CREATE INDEX AssetId_Idx ON Asset (AssetId)",
                        "CREATE INDEX AssetIndex_Idx ON TestResult (AssetIndex)",
                        "CREATE INDEX ClientIndex_Idx ON Client(ClientIndex ASC)",
                        "CREATE INDEX LocationClient_Idx ON Location(ClientIndex ASC)",
                        "CREATE INDEX LocationIndex_Idx ON Asset (LocationIndex)",
                        "CREATE INDEX TestResultIndex_Idx ON IndividualTestResult (TestResultIndex)"
                    }
                },
                {
                    MeggerFileVersion.v1_05,
                    new[]
                    {
                        "CREATE TABLE 'Asset' ( 'AssetIndex' INTEGER NOT NULL, 'AssetId' VARCHAR, 'DateTimeAdded' DATETIME, 'Description' VARCHAR, 'FuseRating' INTEGER, 'LoadVARating' INTEGER, 'LocationIndex' INTEGER, 'SerialNumber' VARCHAR, 'TestGroupIndex' INTEGER, 'RoomId' VARCHAR, 'RetestFrequency' INTEGER, PRIMARY KEY ('AssetIndex') )",
                        "CREATE TABLE 'Client' ( 'ClientIndex' INTEGER NOT NULL, 'Address1' VARCHAR, 'Address2' VARCHAR, 'Address3' VARCHAR, 'Address4' VARCHAR, 'ClientId' VARCHAR, 'Postcode' VARCHAR, 'PrintDate' INTEGER, 'PrintNextDate' INTEGER, PRIMARY KEY ('ClientIndex') )",
                        "CREATE TABLE 'Company' ( 'Name' VARCHAR, 'Address1' VARCHAR, 'Address2' VARCHAR, 'Address3' VARCHAR, 'Address4' VARCHAR, 'Postcode' VARCHAR, 'ContactNo' VARCHAR, 'LabelText' VARCHAR )",
                        "CREATE TABLE 'CurrentParameters' ( 'Name' VARCHAR, 'Value' VARCHAR )",
                        "CREATE TABLE 'IndividualTest' ( 'Id' INTEGER )",
                        "CREATE TABLE 'IndividualTestResult' ( 'IndividualTestIndex' INTEGER, 'Measurement' VARCHAR, 'Number' INTEGER, 'Result' INTEGER, 'Subtype' INTEGER, 'TestLimit' FLOAT, 'TestResultIndex' INTEGER, 'VisualFailureCode' INTEGER )",
                        "CREATE TABLE 'IndividualTestSpecification' ( 'Duration' INTEGER, 'IndividualTestIndex' INTEGER, 'Repetition' INTEGER, 'Subtype' INTEGER, 'TestGroupIndex' INTEGER, 'TestLimit' FLOAT )",
                        "CREATE TABLE 'Location' ( 'LocationIndex' INTEGER NOT NULL, 'Address1' VARCHAR, 'Address2' VARCHAR, 'Address3' VARCHAR, 'Address4' VARCHAR, 'ClientIndex' INTEGER, 'LocationId' VARCHAR, 'Postcode' VARCHAR, PRIMARY KEY ('LocationIndex') )",
                        "CREATE TABLE 'Schema' ( 'Name' VARCHAR, 'Value' VARCHAR )",
                        "CREATE TABLE 'TestGroup' ( 'TestGroupIndex' INTEGER NOT NULL, 'Class' INTEGER, 'Description' INTEGER, 'TestGroupId' VARCHAR, 'VoltageOutput' INTEGER, PRIMARY KEY ('TestGroupIndex') )",
                        "CREATE TABLE 'TestGroupPosition' ( 'Category' INTEGER, 'Position' INTEGER, 'TestGroupIndex' INTEGER )",
                        "CREATE TABLE 'TestResult' ( 'TestResultIndex' INTEGER NOT NULL, 'AssetIndex' INTEGER, 'DateTime' DATETIME, 'OverallResult' INTEGER, 'RepairCode' INTEGER, 'UserNotes' VARCHAR, 'UserName' VARCHAR, 'LicenceNumber' VARCHAR, PRIMARY KEY ('TestResultIndex') )",
                        "CREATE INDEX AssetId_Idx ON Asset (AssetId);",
                        "CREATE INDEX AssetIndex_Idx ON TestResult(AssetIndex); ",
                        "CREATE INDEX ClientIndex_Idx ON Client(ClientIndex ASC);",
                        "CREATE INDEX LocationClient_Idx ON Location(ClientIndex ASC);",
                        "CREATE INDEX LocationIndex_Idx ON Asset (LocationIndex);",
                        "CREATE INDEX TestResultIndex_Idx ON IndividualTestResult(TestResultIndex);",
                    }
                }
            };

            // The statements run in array order. Every table is created before the indexes that
            // refer to it.
            foreach (var sql in sqls[fileVersion])
            {
                con.ExecuteNonQuery(sql);
            }

            // Populate Schema Table
            con.ExecuteNonQuery(@"INSERT INTO Schema VALUES('Database', 'asset')");
            // The enum name is turned into a number by removing "v" and replacing "_" with ".".
            // For example, v1_05 gives 1.05, which is inserted unquoted as a numeric literal, not
            // as text.
            con.ExecuteNonQuery($@"INSERT INTO Schema VALUES('Version', {fileVersion.ToString().TrimStart('v').Replace('_', '.')})");

            // Populate IndividualTest Table
            for (var i = 1; i <= 9; i++) con.ExecuteNonQuery($@"INSERT INTO IndividualTest VALUES({i})");
        }

        /// <summary>
        /// Matches the text LoadVARatingToNotes writes, capturing the digits after the label.
        /// </summary>
        private static readonly Regex LoadVARatingRegex = new("Load VA Rating: (\\d+)");

        /// <summary>
        /// Extracts the rating from the first match in the notes. Null notes, no match, or digits
        /// that do not fit an int, such as "Load VA Rating: 99999999999", all give 0.
        /// </summary>
        private static int LoadVARatingFromNotes(string notes)
        {
            if (notes is { })
            {
                var match = LoadVARatingRegex.Match(notes);

                if (match.Success)
                    if (int.TryParse(match.Groups[1].Value, out var loadVaRating))
                        return loadVaRating;
            }

            // Zero is the value that LoadVARatingToNotes turns back into null notes, so an asset
            // without a rating round-trips unchanged.
            return 0;
        }
    }
}
