/*
 * Reads a PatGuard Access database through OLE DB and turns it into a PatDataset of clients, with
 * their sites, locations, assets, tests and test results nested inside. ParseStream gives
 * ParseFile to CommonStream.FunctionOfTempFileFromStream, which calls it with a file name.
 * ParseFile opens one connection, identifies the schema variant and then reads the tables in a
 * fixed order. Each stage returns a dictionary keyed by the database id as a string, and later
 * stages look up parents in the earlier dictionaries. The asset and test stages also add shared
 * placeholder sites, locations and assets to those dictionaries. When the schema has images, the
 * photo joins can return one entity over several rows; these rows are merged by key and the extra
 * photos go to Files.
 */
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models.Seaward;
using ZenlaLix.Dal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Data;
namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    /// Implements IFileFormat for PatGuard .mdb files, identified by the fixed fingerprint string
    /// below.
    /// </summary>
    public class PatGuardFormat : IFileFormat
    {
        /// <summary>
        /// A static logger shared by all instances; it only writes Debug progress messages.
        /// </summary>
        public static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This is the only value that ConfigureFromFingerprint accepts.
        /// </summary>
        public string Fingerprint
        {
            get { return "PatGuardFormat"; }
        }
        /// <summary>
        /// Returned without a leading dot.
        /// </summary>
        public string FileExtension
        {
            get { return "mdb"; }
        }

        /// <summary>
        /// The format has nothing to configure, so this only rejects a fingerprint that is not its
        /// own.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException("fingerprint");

        }

        /// <summary>
        /// The stream is not read here; all parsing happens in ParseFile once the helper supplies a
        /// file name.
        /// </summary>
        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs>? streamParseProgressEvent = null)
        {
            return CommonStream.FunctionOfTempFileFromStream(stream, ParseFile);
        }

        /// <summary>
        /// The connection string names the ACE OLE DB 16.0 provider, so that provider must be
        /// installed. The file name is appended as the Data Source unquoted.
        /// </summary>
        private PatDataset ParseFile(string filename)
        {
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.16.0;Data Source=" + filename))
            {
                conn.Open();
                logger.Debug("Opened OleDbConnection");

                // Identify must run before any reads, because HasImages, TestAssetIdFieldName and
                // TestIdFieldName decide the queries and column names used below.
                var format = PatGuardFormatIdentity.Identify(conn);
                logger.Debug("Format is {}", format);

                // The order matters. Sites index the clients dictionary, locations index sites,
                // and assets and tests index all of the earlier ones. A reference to an id not yet
                // loaded throws KeyNotFoundException.
                var clients = ReadClients(conn);
                logger.Debug("Read clients ({})", clients.Count);
                var sites = ReadSites(clients, conn, format);
                var locations = ReadLocations(sites, conn, format);
                logger.Debug("Read sites/locations ({0}, {1})", sites.Count, locations.Count);
                var assets = ReadAssets(clients, sites, locations, conn, format);
                logger.Debug("Read assets ({0})", assets.Count);
                var tests = ReadTests(assets, locations, sites, clients, conn, format);
                logger.Debug("Read tests ({0})", tests.Count);
                // Results are added in place to the Test objects already attached to assets, so
                // nothing is returned.
                ReadTestResults(conn, tests, format);
                logger.Debug("Read all data");

                // Only clients are returned. Sites, locations, assets and tests are reachable
                // solely through the client nesting, including the dummy client under key "".
                return new PatDataset(clients.Values.ToList());
            }
        }

        /// <summary>
        /// Keys are the Client Id column as a string. Dictionary.Add throws on a repeated key, so
        /// ids must be unique and must not be empty, because "" is already taken.
        /// </summary>
        private static Dictionary<string, Client> ReadClients(OleDbConnection conn)
        {
            var clients = new Dictionary<string, Client>();
            // The PatGuard import builds the dummy client too, so always do this.
            clients.Add("", new Client() { });

            using (var cmd = new OleDbCommand("SELECT * FROM Clients", conn))
            {
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var dbId = reader["Client Id"].ToString();
                        // A client without a name is still registered under its id, so sites that
                        // point to it resolve; it just carries no details.
                        if (string.IsNullOrEmpty(reader["Client Name"].ToString()))
                        {
                            clients.Add(dbId, new Client() { });
                        }
                        else
                        {
                            // Address lines are joined with CRLF in the order 1, 2, 3, Postcode,
                            // 4. Null columns become empty strings, so blank lines stay: only
                            // Address 1 "1 High St" and Postcode "AB1" gives "1 High
                            // St\r\n\r\n\r\nAB1\r\n".
                            clients.Add(dbId, new Client()
                            {
                                Name = reader["Client Name"].ToString(),
                                Address = reader["Address 1"].ToString() + "\r\n" + reader["Address 2"].ToString() + "\r\n" + reader["Address 3"].ToString() + "\r\n" + reader["Postcode"].ToString() + "\r\n" + reader["Address 4"].ToString(),
                                ContactName = reader["Contact"].ToString(),
                                Phone = reader["Telephone"].ToString(),
                                Fax = reader["Fax"].ToString(),
                                Email = reader["Email"].ToString(),
                                Notes = reader["Notes"].ToString()
                            });
                        }
                    }

                    return clients;
                }
            }
        }

        /// <summary>
        /// With images, the query keeps site rows that have no photo link or whose linked photo has
        /// Default = -1, which is how Access stores Yes. Each kept row is one site.
        /// </summary>
        private static Dictionary<string, Site> ReadSites(Dictionary<string, Client> clients, OleDbConnection conn, PatGuardFormatIdentity format)
        {
            var sites = new Dictionary<string, Site>();
            string query;
            if (format.HasImages)
            {
                query = @"  SELECT s.*, p.*
                            from (Sites s
                            left join SitePhoto m 
                                on m.siteId = s.[site Id])
                            left join Photo p
                                on p.PhotoId = m.PhotoId 
                            where m.PhotoId is null or Default = -1
                ";
            }
            else
            {
                query = "SELECT * FROM Sites";
            }

            using (OleDbCommand cmd = new OleDbCommand(query, conn))
            {
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Unlike clients, the postcode is kept in its own field and is not part of
                        // Address. ImageData is read only when HasImages, because the column
                        // exists only in that query.
                        var site = new Site()
                        {
                            Name = reader["Site Name"].ToString(),
                            Address = reader["Address 1"].ToString() + "\r\n"
                                    + reader["Address 2"].ToString() + "\r\n"
                                    + reader["Address 3"].ToString() + "\r\n"
                                    + reader["Address 4"].ToString(),
                            Contact = reader["Contact"].ToString(),
                            Telephone = reader["Telephone"].ToString(),
                            Fax = reader["Fax"].ToString(),
                            Email = reader["Email"].ToString(),
                            Postcode = reader["Postcode"].ToString(),
                            Notes = reader["Notes"].ToString(),
                            Image = format.HasImages && reader["ImageData"] != DBNull.Value ? ((byte[])reader["ImageData"]) : null,
                        };
                        // A null Client ID becomes "" through ToString, so the site lands on the
                        // dummy client added in ReadClients. Any other unknown id throws
                        // KeyNotFoundException.
                        sites.Add(reader["Site Id"].ToString(), site);
                        clients[reader["Client ID"].ToString()].Sites.Add(site);
                    }

                    return sites;
                }
            }
        }

        /// <summary>
        /// This follows the same pattern as ReadSites, keyed by the Locations Id column. With
        /// images, only p.ImageData is selected from Photo.
        /// </summary>
        private static Dictionary<string, Location> ReadLocations(Dictionary<string, Site> sites, OleDbConnection conn, PatGuardFormatIdentity format)
        {
            var locations = new Dictionary<string, Location>();

            string query;
            if (format.HasImages)
            {
                query = @"  SELECT l.*, p.ImageData
                            from (Locations l
                            left join LocationPhoto m 
                                on m.locationId = l.Id)
                            left join Photo p
                                on p.PhotoId = m.PhotoId 
                            where m.PhotoId is null or Default = -1
                ";
            }
            else
            {
                query = "SELECT * FROM Locations";
            }


            using (OleDbCommand cmd = new OleDbCommand(query, conn))
            {
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var location = new Location()
                        {
                            Name = reader["Location Name"].ToString(),
                            Description = reader["Description"].ToString(),
                            Notes = reader["Notes"].ToString(),
                            Image = format.HasImages && reader["ImageData"] != DBNull.Value ? ((byte[])reader["ImageData"]) : null,
                        };
                        // The parent is found through the Site column. The locations dictionary
                        // also receives placeholder keys later in ReadAssets and ReadTests, so
                        // those keys live alongside the numeric ids.
                        locations.Add(reader["Id"].ToString(), location);
                        sites[reader["Site"].ToString()].Locations.Add(location);
                    }

                    return locations;
                }
            }
        }

        /// <summary>
        /// The Asset Groups join supplies the group default retest periods. With images there is no
        /// Default filter, so an asset with several photos comes back on several rows, and the loop
        /// merges them by Asset Key.
        /// </summary>
        private Dictionary<string, Asset> ReadAssets(Dictionary<string, Client> clients, Dictionary<string, Site> sites, Dictionary<string, Location> locations, OleDbConnection conn, PatGuardFormatIdentity format)
        {
            var assets = new Dictionary<string, Asset>();

            string query;
            if (format.HasImages)
            {
                query = @"  SELECT 
                                a.*
                            ,   g.*
                            ,   p.*
                            FROM ((Assets a 
                            LEFT JOIN [Asset Groups] g 
                                on g.[Group ID] = a.Group)
                            left join AssetPhoto m 
                                on m.assetId = a.[asset key])
                            left join Photo p
                                on p.PhotoId = m.PhotoId
                ";
            }
            else
            {
                query = @"  SELECT 
                                a.*
                            ,   g.*
                            FROM Assets a 
                            LEFT JOIN [Asset Groups] g 
                                on g.[Group ID] = a.Group
                ";
            }


            // Counts distinct assets only, for the progress log every 1000.
            int i = 0;
            using (OleDbCommand cmd = new OleDbCommand(query, conn))
            {
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    logger.Debug("Executed query on Assets table");
                    while (reader.Read())
                    {
                        // The asset's own scale and period are used unless the period is 0, which
                        // falls back to the group default pair. For example, scale 2 with period 1
                        // gives (12, MONTH), while period 0 with a group default of scale 1 and
                        // period 6 gives (6, MONTH).
                        var period = GetTestPeriodFromPatGuard(reader["Test Period Scale"], reader["Test Period"],
                            reader["Default Test Period Scale"], reader["Default Test Period"]);
                        // The visual period falls back to the group's Intermediate Test Period
                        // columns in the same way.
                        var visualPeriod = GetTestPeriodFromPatGuard(reader["Visual Period Scale"], reader["Visual Period"],
                            reader["Intermediate Test Period Scale"], reader["Intermediate Test Period"]);

                        // The asset's own description is read through the qualified name
                        // a.Description because the query joins further tables. An Asset is built
                        // for every row but is discarded when the key is already known.
                        var asset = new Asset()
                        {
                            Description = reader["a.Description"].ToString(),
                            AssetId = reader["Asset ID"].ToString(),
                            // If this fails then there's probably a null value we haven't caught
                            RetestPeriod = period.Item1,
                            RetestPeriodUnitId = (int)period.Item2,
                            RetestPeriodVisual = visualPeriod.Item1,
                            RetestPeriodVisualUnitId = (int)visualPeriod.Item2,

                            Notes = reader["Notes"].ToString(),
                            Make = reader["Make"].ToString(),
                            Model = reader["Model"].ToString(),
                            ClassId = GetClass(reader["Class"].ToString()),
                            SerialNumber = reader["Serial Number"].ToString(),
                        };
                        // A bit complicated because we need to handle the case of there being more tham one default image
                        // - store the others in Files!
                        byte[]? image = (format.HasImages && reader["ImageData"] != DBNull.Value ? ((byte[])reader["ImageData"]) : null);
                        // For DBNull, "as bool?" yields null, which is passed on as false, so a
                        // photo with no Default value goes to Files and not to Image.
                        bool? isDefault = format.HasImages ? reader["Default"] as bool? : null;
                        var assetKey = reader["Asset Key"].ToString();
                        // A repeated Asset Key only means another photo row from the join, so only
                        // the image is merged and the placement below is skipped.
                        if (assets.TryGetValue(assetKey, out var existingAsset))
                        {
                            UpdateImage(reader, existingAsset, image, isDefault ?? false);
                        }
                        else
                        {
                            UpdateImage(reader, asset, image, isDefault ?? false);

                            assets.Add(assetKey, asset);
                            // Rows with a non-null Recycle are still kept in the assets
                            // dictionary, so their tests attach, but they are placed in no
                            // location.
                            if (reader["Recycle"] == DBNull.Value)
                            {
                                Location location;
                                // An explicit Location wins. Without one, the asset goes to a
                                // placeholder location for its site, created once and reused
                                // through its name key. The placeholder Location objects are given
                                // no Name.
                                object data = reader["Location"];
                                if (data != DBNull.Value)
                                {
                                    location = locations[data.ToString()];
                                }
                                else
                                {
                                    var siteId = reader["Site"].ToString();
                                    string locationName;
                                    Site parent;
                                    // An empty Site uses the shared placeholder site under the
                                    // dummy client. ReadTests uses the same keys, so both stages
                                    // share one placeholder.
                                    if (siteId == "")
                                    {
                                        locationName = "Null location for null site for null client";
                                        if (sites.ContainsKey("Null site for null client"))
                                        {
                                            parent = sites["Null site for null client"];
                                        }
                                        else
                                        {
                                            parent = new Site();
                                            sites.Add("Null site for null client", parent);
                                            clients[""].Sites.Add(parent);
                                        }
                                    }
                                    else
                                    {
                                        locationName = "Null location for site " + siteId;
                                        // A non-empty site id that was never loaded throws
                                        // KeyNotFoundException.
                                        parent = sites[siteId];
                                    }
                                    if (locations.ContainsKey(locationName))
                                    {
                                        location = locations[locationName];
                                    }
                                    else
                                    {
                                        location = new Location();
                                        locations.Add(locationName, location);
                                        parent.Locations.Add(location);
                                    }
                                }
                                location.Assets.Add(asset);
                            }
                            // The counter sits inside the new-asset branch, so merged photo rows
                            // are not counted.
                            if (++i % 1000 == 0) logger.Debug("Read {0} assets...", i);
                        }
                    }

                    return assets;
                }
            }
        }

        /// <summary>
        /// A null or empty image is ignored. A default image replaces Image, so the last default
        /// row wins. Any other image is added to Files under its Photo description, or as
        /// image{n}.{ext} when there is no description, where n is the file count before adding;
        /// with one file already present, it becomes image1 plus the inferred extension.
        /// </summary>
        private static void UpdateImage(OleDbDataReader reader, Asset existingAsset, byte[] image, bool isDefault)
        {
            if (image is not null && image.Any())
            {
                if (isDefault)
                    existingAsset.Image = image;
                else
                {
                    var description = reader["p.Description"].ToString();
                    if (string.IsNullOrEmpty(description))
                        description = $"image{existingAsset.Files.Count()}.{Dal.File.InferImageExtension(image)}";
                    existingAsset.Files.Add(Dal.File.Create(description, image));
                }
            }
        }

        /// <summary>
        /// Holds the program name and the Program blob from one Test Programs row.
        /// </summary>
        private class TestProgram
        {
            public string? ProgramName { get; set; }
            public byte[]? TestSequence { get; set; }
        }

        /// <summary>
        /// Read test programs and return as a lookup by the Asset Id. Test program can only
        /// be attached to an asset, the Asset Tests: Test Program column is always null.
        /// </summary>
        private static IDictionary<string, TestProgram> ReadTestPrograms(OleDbConnection conn)
        {
            var query = "SELECT * from [Test Programs]";
            using (var cmd = new OleDbCommand(query, conn))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var programs = new Dictionary<string, TestProgram>();
                    while (reader.Read())
                    {
                        var assetId = reader["Asset"].ToString()!;
                        // The indexer assignment overwrites, so when an asset has several program
                        // rows, the last one read wins.
                        programs[assetId] = new TestProgram
                        {
                            ProgramName = reader["Program Name"].ToString()!,
                            TestSequence = reader["Program"] as byte[],
                        };
                    }
                    return programs;
                }
            }
        }

        /// <summary>
        /// Test programs are loaded first so each new test can take its name and its asset's
        /// TestSequence. With images, there is one row per test photo, merged by Test ID.
        /// </summary>
        private static Dictionary<string, ZenlaLix.Dal.Test> ReadTests(Dictionary<string, Asset> assets, Dictionary<string, Location> locations, Dictionary<string, Site> sites, Dictionary<string, Client> clients, OleDbConnection conn, PatGuardFormatIdentity format)
        {
            var tests = new Dictionary<string, ZenlaLix.Dal.Test>();
            var testPrograms = ReadTestPrograms(conn);
            string query;
            if (format.HasImages)
            {
                query = @"  SELECT t.*, p.*
                            from (([Asset Tests] t
                            left join TestPhoto m 
                                on m.testId = t.[test id])
                            left join Photo p
                                on p.PhotoId = m.PhotoId)
                            
                ";
            }
            else
            {
                query = @"  SELECT t.*
                            from [Asset Tests] t";
            }

            using (var cmd = new OleDbCommand(query, conn))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    //allow for schema variation!
                    bool hasTestProgramCol = ColumnExists(reader, "Test Program");
                    int i = 0;
                    while (reader.Read())
                    {
                        // An empty Test Date becomes DateTime.MinValue. Otherwise the raw value is
                        // cast directly, which requires a date column.
                        var test = new ZenlaLix.Dal.Test()
                        {
                            Date = reader["Test Date"].ToString().Length == 0 ? DateTime.MinValue : (DateTime)reader["Test Date"],
                            Notes = reader["Comments"].ToString(),
                            InstrumentType = reader["Test Instrument Type"].ToString(),
                            InstrumentSerial = reader["Test Instrument Serial No"].ToString().Trim(),
                            TestCode1 = reader["SSS Bar Code"].ToString(),
                            TestCode2 = reader["SSS Bar Code Ex"].ToString(),
                            Person = reader["User"].ToString()
                        };

                        // A test may have several photos: default ones set the test image, the others go to Files
                        byte[]? image = format.HasImages && reader["ImageData"] != DBNull.Value ? ((byte[])reader["ImageData"]) : null;
                        bool? isDefault = format.HasImages ? reader["Default"] as bool? : null;
                        var testId = reader["Test ID"].ToString();
                        // A repeated Test ID is another photo row, so only the image is merged;
                        // naming and attachment happened on the first row.
                        if (tests.TryGetValue(testId, out var existingTest))
                        {
                            UpdateImage(reader, existingTest, image, isDefault ?? false);
                        }
                        else
                        {
                            UpdateImage(reader, test, image, isDefault ?? false);

                            tests.Add(testId, test);
                            // The asset id column name comes from the identified format, because
                            // it differs between schema variants.
                            string assetId = reader[format.TestAssetIdFieldName].ToString();
                            var testProgram = testPrograms.TryGetValue(assetId, out var t) ? t : null;
                            // The name is chosen in order: a non-blank Test Program column, then
                            // the asset's program name, then the Full or Visual flag.
                            test.Name = GetTestName(reader, hasTestProgramCol, "Test Program", testProgram?.ProgramName);
                            // If for whatever reason two assets are tested with the same test program,
                            // we need to not overwrite the name of the test...
                            test.OverwriteExistingName = (test.Name == testProgram?.ProgramName);
                            // The test is still stored in the tests dictionary so its result
                            // records can attach, but it belongs to no asset and is not exported
                            // through the client tree.
                            if (assetId == "")
                            {
                                // Tests without an asset are not attached to anything.
                            }
                            else if (!assets.ContainsKey(assetId))
                            {
                                // Unknown assets go to a dedicated place. Name choice from PatGuard.
                                var locationName = "Null location for null site for null client";
                                var siteName = "Null site for null client";
                                Site parent;
                                // The placeholder site and location reuse the same keys as
                                // ReadAssets, so unknown assets collect in one place under the
                                // dummy client.
                                if (sites.ContainsKey(siteName))
                                {
                                    parent = sites[siteName];
                                }
                                else
                                {
                                    parent = new Site();
                                    sites.Add(siteName, parent);
                                    clients[""].Sites.Add(parent);
                                }
                                Location location;
                                if (locations.ContainsKey(locationName))
                                {
                                    location = locations[locationName];
                                }
                                else
                                {
                                    location = new Location();
                                    locations.Add(locationName, location);
                                    parent.Locations.Add(location);
                                }
                                // The placeholder asset uses its id as its description. Adding it
                                // to assets sends later tests for the same id to the normal branch
                                // below.
                                var asset = new Dal.Asset()
                                {
                                    Description = assetId,
                                    AssetId = assetId,
                                    TestSequence = testProgram?.TestSequence,
                                };
                                asset.Tests.Add(test);
                                assets.Add(assetId, asset);
                                location.Assets.Add(asset);
                            }
                            else
                            {
                                // This is set again for every test of the asset, but the lookup is
                                // by asset id, so the value is the same each time.
                                assets[assetId].TestSequence = testProgram?.TestSequence;
                                assets[assetId].Tests.Add(test);
                            }
                            if (++i % 1000 == 0) logger.Debug("Read {0} tests...", i);
                        }
                    }
                    return tests;
                }
            }
        }

        /// <summary>
        /// Works the same way as the asset overload but reads the photo name from the unqualified
        /// Description column.
        /// </summary>
        private static void UpdateImage(OleDbDataReader reader, Dal.Test existingTest, byte[] image, bool isDefault)
        {
            if (image is not null && image.Any())
            {
                if (isDefault)
                    existingTest.Image = image;
                else
                {
                    var description = reader["Description"].ToString();
                    if (string.IsNullOrEmpty(description))
                        description = $"image{existingTest.Files.Count()}.{Dal.File.InferImageExtension(image)}";
                    existingTest.Files.Add(Dal.File.Create(description, image));
                }
            }
        }

        /// <summary>
        /// The two casts at the end require Full and Visual to be non-null booleans; the result is
        /// an empty string when neither flag is set.
        /// </summary>
        private static string GetTestName(OleDbDataReader reader, bool hasTestProgramCol, string testProgramColName, string? fallBackName)
        {
            if (hasTestProgramCol)
            {
                var testProgramName = reader[testProgramColName].ToString()!;
                if (!string.IsNullOrWhiteSpace(testProgramName))
                    return testProgramName;
            }
            if (fallBackName is not null)
                return fallBackName;
            if ((bool)reader["Full"]) return "Full";
            if ((bool)reader["Visual"]) return "Visual";
            return "";
        }

        /// <summary>
        /// The match is exact and case-sensitive on the ColumnName of the reader's schema table.
        /// </summary>
        private static bool ColumnExists(OleDbDataReader reader, string columnName)
            => reader.GetSchemaTable().Rows.OfType<DataRow>().Any(row => row["ColumnName"].ToString() == columnName);

        /// <summary>
        /// Each result record is appended to the test found through the format's test id column.
        /// Results are only added, never merged, so the order of rows is the order of results.
        /// </summary>
        private static void ReadTestResults(OleDbConnection conn, Dictionary<string, ZenlaLix.Dal.Test> tests, PatGuardFormatIdentity format)
        {
            string query = "SELECT * from [Asset Test Records]";

            using (var cmd = new OleDbCommand(query, conn))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Results can be completely empty. In this case, Unit is also empty.
                        var resultValue = reader["Value"].ToString();
                        var unit = reader["Unit"].ToString();
                        // The status is parsed before the test id check, so an unrecognised code
                        // throws even on the row that would end the loop.
                        var status = TestDetailStatusFromPatGuard(reader["Passed Test"].ToString());
                        var testId = reader[format.TestIdFieldName].ToString();
                        // The break leaves the whole loop, so rows after the first empty test id
                        // are never read.
                        if ((testId) == "")
                        {
                            // jump to end with a break!
                            break;
                        }

                        // A test id that was not loaded by ReadTests throws KeyNotFoundException.
                        ZenlaLix.Dal.Test? test = tests[testId];
                        Testcode? testcode;
                        // A Testcode is built only when both bar codes are exactly 10 characters
                        // long. Any exception from its constructor is swallowed and leaves
                        // testcode null.
                        if (test!.TestCode1 == "" && test!.TestCode2 == "")
                            testcode = null;
                        else if (test!.TestCode1.Length != 10 || test!.TestCode2.Length != 10)
                        {
                            // TestCodes are not an empty string, they are some bunk that we don't recognise...
                            testcode = null;
                        }
                        else
                        {
                            try
                            {
                                testcode = new Testcode(test.TestCode1, test.TestCode2);
                            }
                            catch (Exception)
                            {
                                // Whatever is in the TestCodes, we can't decode it
                                testcode = null;
                            }
                        }

                        TestResult testResult;
                        // A whitespace-only value counts as empty, but the unit must be truly
                        // empty. Only then are Result, Unit and Limit left null.
                        if (string.IsNullOrEmpty(resultValue.Trim()) && string.IsNullOrEmpty(unit))
                        {
                            testResult = new TestResult()
                            {
                                Description = reader["Test Type"].ToString(),
                                Result = null,
                                Unit = null,
                                StatusId = status.Id,
                                Limit = null,
                            };
                        }
                        else
                        {
                            // Testcode.GetLimit receives the result's Test Type and may receive a
                            // null testcode.
                            testResult = new TestResult()
                            {
                                Description = reader["Test Type"].ToString(),
                                Result = resultValue,
                                Unit = unit,
                                StatusId = status.Id,
                                Limit = Testcode.GetLimit(reader["Test Type"].ToString(), testcode),
                            };
                        }
                        test!.TestResults.Add(testResult);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Matches exact English or German labels only; any other text, including different case or
        /// spacing, gives null.
        /// </summary>
        private static int? GetClass(string sourceData)
        {
            switch (sourceData)
            {
                case "Class I":
                case "Klasse I":
                    return 1;
                case "Class II":
                case "Klasse II":
                    return 2;
                case "":
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Compares field names case-insensitively through IDataRecord, unlike ColumnExists, which
        /// reads the schema table.
        /// </summary>
        private static bool HasColumn(IDataRecord dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the asset pair first, then the visual pair when either asset value is null, and
        /// returns (0, MONTH) when both pairs are incomplete. A period of 0 in whichever pair is
        /// used switches to the group pair.
        /// </summary>
        private Tuple<int, RetestPeriodUnitEnum> GetSingleTestPeriodFromPatGuard(object scale, object period, object visualScale, object visualPeriod, object groupScale, object groupPeriod)
        {
            if (scale == DBNull.Value || period == DBNull.Value)
            {
                if (visualScale == DBNull.Value || visualPeriod == DBNull.Value)
                {
                    return new Tuple<int, RetestPeriodUnitEnum>(0, RetestPeriodUnitEnum.MONTH); // default to no test period scale
                }
                else
                {
                    if (Convert.ToInt32(visualPeriod) == 0) // "use group default"
                        return GetTestPeriodFromPatGuard(groupPeriod, groupScale, true);
                    else
                        return GetTestPeriodFromPatGuard(visualPeriod, visualScale, false);
                }
            }
            else if (Convert.ToInt32(period) == 0) // "use group default"
                return GetTestPeriodFromPatGuard(groupPeriod, groupScale, true);
            else
                return GetTestPeriodFromPatGuard(period, scale, false);
        }

        /// <summary>
        /// Takes scale before period, while the three-argument overload takes period first, so the
        /// calls here swap the order. When the scale or period is null, the call passes through to
        /// the overload, which returns (0, MONTH).
        /// </summary>
        private Tuple<int, RetestPeriodUnitEnum> GetTestPeriodFromPatGuard(object scale, object period, object groupScale, object groupPeriod)
        {
            if (scale != DBNull.Value && period != DBNull.Value && Convert.ToInt32(period) == 0) // "use group default"
                return GetTestPeriodFromPatGuard(groupPeriod, groupScale, true);
            else
                return GetTestPeriodFromPatGuard(period, scale, false);
        }

        /// <summary>
        /// Scale 1 or 12 keeps p as months, scale 2 gives 12 * p months (period 3 gives (36,
        /// MONTH)), and scale 0 keeps p as UNIT. A group period of 0 is allowed and yields 0.
        /// </summary>
        private static Tuple<int, RetestPeriodUnitEnum> GetTestPeriodFromPatGuard(object period, object scale, bool IsGroup)
        {
            if (scale == DBNull.Value || period == DBNull.Value)
                return new Tuple<int, RetestPeriodUnitEnum>(0, RetestPeriodUnitEnum.MONTH);

            // Convert.ToInt32 throws on a value that is not numeric, and the switch below does the
            // same for the scale.
            var p = Convert.ToInt32(period);                                // or throw
            if (!IsGroup && p == 0)
                throw new ArgumentException("Asset retest period is zero. This is PatGuard code for \"Use group default.\", handle this before calling GetTestPeriodFromPatGuard.");

            switch (Convert.ToInt32(scale))                                 // or throw
            {
                case 1:
                    return new Tuple<int, RetestPeriodUnitEnum>(p, RetestPeriodUnitEnum.MONTH);
                case 2:
                    return new Tuple<int, RetestPeriodUnitEnum>(12 * p, RetestPeriodUnitEnum.MONTH);
                case 0:
                    return new Tuple<int, RetestPeriodUnitEnum>(p, RetestPeriodUnitEnum.UNIT);
                case 12:
                    return new Tuple<int, RetestPeriodUnitEnum>(p, RetestPeriodUnitEnum.MONTH);
                default:
                    throw new ApplicationException("Unknown test period scale.");
            }
        }

        /// <summary>
        /// The code is trimmed and lower-cased before matching. An empty string from a null column,
        /// or any other value, throws ApplicationException.
        /// </summary>
        private static TestStatus TestDetailStatusFromPatGuard(string code)
        {
            switch (code.Trim().ToLower())
            {
                case "0":
                    return new TestStatus("F");
                case "1":
                    return new TestStatus("P");
                case "2":
                    return new TestStatus("S");
                case "3":
                    return new TestStatus("I");
                case "4":
                    return new TestStatus("R");
                default: // Unrecognised!
                    throw new ApplicationException("Unrecognised code.");
            }
        }
    }
}
