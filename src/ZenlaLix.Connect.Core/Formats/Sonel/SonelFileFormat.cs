/*
 * Reads a SQLite database file into a PatDataset tree of clients, sites, locations, assets, tests
 * and test results. ParseStream checks that the stream holds SQLite data, copies it to a temporary
 * file and runs Read on that file. Read makes two passes over one connection: first the Tree table
 * builds the hierarchy, then the Tests table attaches tests to assets. A second connection queries
 * each test's result tables while the Tests reader is still open. A dictionary of Tree ids to
 * created nodes links the two passes, so every parent row must be read before its children.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using ZenlaLix.Connect.Core.Interfaces;
using System;
using System.IO;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Extensions;
using System.Linq;
using System.Text.RegularExpressions;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;

namespace ZenlaLix.Connect.Core.Formats.Sonel
{
   /// <summary>
   /// Sonel .client file format.
   /// 
   /// File contains an SQLite database.
   /// </summary>
   /// 
   /// <remarks>
   /// This format only supports very new Sonel files. We base this assumption on the database having the
   /// Tree and Test table's numbered columns (Value1, Value2 etc.) match the exact number or columns the
   /// test object has (e.g. IR has four columns).
   /// 
   /// An interesting learning is that this database contains test constant rows. These are likely to newly
   /// learned tests by the instrument. This is interesting as the instrument clearly follows the ICE/HSE
   /// spec. We saw PASS/FAIL limits (< 2.0 MOhms and < 0.35 Ohms) and these were also recorded in the file
   /// as constants. The implication is that one probably needs an active .client file from which
   /// constants are updated into the instrument, or the test constants are written back to the .client file.
   /// </remarks>
   public class SonelFileFormat : IFormat, IFileFormat
   {
      /// <summary>
      /// Name given to the site and location created when an asset sits directly under a client or
      /// site. The GetOrCreate helpers look for a node with this name, so later leaves reuse the
      /// node the first leaf created.
      /// </summary>
      public const string DefaultHierarchyNodeName = "Default";

      /// <inheritdoc />
      public string FileExtension => "client";

      /// <inheritdoc />
      public string Fingerprint => "SonelFileFormat";

      /// <inheritdoc />
      public void ConfigureFromFingerprint(string fingerprint)
      {
         // Only the exact fingerprint string is accepted, and there is nothing else to set up.
         if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
      }

      /// <inheritdoc />
      public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
      {
         // The format is checked before any copying, so non-SQLite input fails here with an
         // ArgumentException.
         if (!stream.IsSqlite())
            throw new ArgumentException("Stream must be an SQLite database.");

         // Read opens the database through a file name in a connection string, so the stream is
         // first written to a temporary file and Read runs on it.
         return CommonStream.FunctionOfTempFileFromStream(stream, Read, null);
      }

      /// <summary>
      /// Read file.
      /// </summary>
      /// <param name="filename"></param>
      /// <returns></returns>
      /// <exception cref="FriendlyException">If a name exists more than once amongst node type siblings.</exception>
      /// <exception cref="InvalidDataException">If file is malformed.</exception>
      /// <exception cref="ArgumentException">If an unhandled enumeric value is found in the source file.</exception>
      public PatDataset Read(string filename)
      {
         // Maps Tree ids to the nodes built from them. Branch, leaf and test rows find their
         // parent here, so a child read before its parent makes the indexer throw
         // KeyNotFoundException.
         Dictionary<long, IHierarchyNode> idToElement = new Dictionary<long, IHierarchyNode>();
         // Only root rows are collected here. Sites, locations and assets are reached through
         // their parents' collections.
         List<Client> clients = new List<Client>();

         // Connection A drives the outer readers over Tree and Tests. Connection B runs the
         // per-test result queries while A's Tests reader is still open.
         using (SQLiteConnection sqliteConnectionA = new SQLiteConnection($"Data Source={filename};Mode=ReadOnly"))
            using (SQLiteConnection sqliteConnectionB = new SQLiteConnection($"Data Source={filename};Mode=ReadOnly"))
            {
               sqliteConnectionA.Open();
               sqliteConnectionB.Open();

               // Ordering by element type (Root 0, Branch 1, Leaf 2) makes every client exist
               // before any branch, and every branch exist before any leaf. Within branches a
               // nested branch resolves only if its parent's id is lower than its own.
               using (SQLiteCommand sqliteCommandA = new SQLiteCommand(@"SELECT TREk_1_ID, TRE_ParentID, TRE_ElementType, TRE_Index, TRE_ShortName, TRE_Name, TRE_State, TRE_Value1, TRE_Value2, TRE_Value3, TRE_Value4, TRE_Value5, TRE_Value6, TRE_Value7, TRE_Value8, TRE_Value9, TRE_Value10, TRE_Value11, TRE_Value12, TRE_Value13, TRE_Value14, TRE_Value15, TRE_Value16, TRE_Value17, TRE_XMLData FROM Tree ORDER BY TRE_ElementType, TREk_1_ID", sqliteConnectionA))
                  using (SQLiteDataReader rdr = sqliteCommandA.ExecuteReader())
                  {
                     while (rdr.Read())
                     {
                        long id = rdr.GetInt64(0);
                        long parentId = rdr.GetInt64(1);
                        SonelSqliteElementType elementType = (SonelSqliteElementType)rdr.GetInt64(2);
                        string shortName = rdr.GetString(4);
                        string elementName = null;
                        if (!rdr.IsDBNull(5)) elementName = rdr.GetString(5);
                        // Falls back to the short name when the long name is missing, blank or the
                        // literal "Object". For example, a null name with short name "A12" gives
                        // "A12".
                        if (string.IsNullOrWhiteSpace(elementName) || elementName == "Object") elementName = shortName;

                        switch (elementType)
                        {
                           case SonelSqliteElementType.Root:
                              // Address is built from Value1, Value3 and Value2 in that order, and
                              // each missing part is dropped together with its separator. For
                              // example, "1 High St", "London" and "AB1" give "1 High St, London
                              // AB1". If only Value2 is "AB1", the address is "AB1".
                              Client client = new Client { Name = elementName, Address = (rdr.IsDBNull(7) ? "" : rdr.GetString(7) + ", ") + (rdr.IsDBNull(9) ? "" : rdr.GetString(9) + " ") + (rdr.IsDBNull(8) ? "" : rdr.GetString(8)), Phone = rdr.IsDBNull(10) ? null : rdr.GetString(10), Email = rdr.IsDBNull(11) ? null : rdr.GetString(11), ContactName = rdr.IsDBNull(12) ? null : rdr.GetString(12) };
                              idToElement.Add(id, client);
                              clients.Add(client);
                              break;

                           case SonelSqliteElementType.Branch:
                              // Depth decides the node type: a branch under a client becomes a
                              // Site, under a site a Location, and under a location another
                              // Location in the same site.
                              IHierarchyNode parent = idToElement[parentId];
                              switch (parent)
                              {
                                 case Client pc:
                                    EnsureUniqueName(elementName, parent, pc.Name + " / " + elementName, typeof(Site));
                                    Site site = new Site { Name = elementName, Client = pc };
                                    pc.Sites.Add(site);
                                    idToElement.Add(id, site);
                                    break;
                                 case Site ps:
                                    EnsureUniqueName(elementName, parent, ps.Client.Name + " / " + ps.Name + " / " + elementName, typeof(Location));
                                    Location location = new Location { Name = elementName, Site = ps };
                                    ps.Locations.Add(location);
                                    idToElement.Add(id, location);
                                    break;
                                 case Location pl:
                                    // Nested locations are flattened into their site with a
                                    // path-style name. For example, parent "Block A" and child
                                    // "Floor 2" give "Block A / Floor 2". Uniqueness is therefore
                                    // checked among the site's locations.
                                    string name = pl.Name + " / " + elementName;
                                    EnsureUniqueName(name, pl.Site, pl.Site.Client.Name + " / " + pl.Site.Name + " / " + name, typeof(Location));
                                    Location subLocation = new Location { Name = name, Site = pl.Site };
                                    pl.Site.Locations.Add(subLocation);
                                    idToElement.Add(id, subLocation);
                                    break;
                              }
                              break;

                           case SonelSqliteElementType.Leaf:
                              // Leaves become assets. A client or site parent gets a default site
                              // and location so every asset ends up in a Location.
                              IHierarchyNode leafParent = idToElement[parentId];
                              Location assetLocation;
                              switch (leafParent)
                              {
                                 case Client pac:
                                    // The default site and location are created on first use and
                                    // reused afterwards. A branch that is itself named "Default"
                                    // is already in place, because all branches are read first,
                                    // and it is reused.
                                    Site defaultSite = GetOrCreateDefaultSite(pac);
                                    assetLocation = GetOrCreateDefaultLocation(defaultSite);
                                    break;

                                 case Site pas:
                                    assetLocation = GetOrCreateDefaultLocation(pas);
                                    break;

                                 case Location l:
                                    assetLocation = l;
                                    break;

                                 default:
                                    // A leaf whose parent is another asset, or any other node
                                    // type, stops the parse.
                                    throw new ArgumentException();
                              }

                              // Make joins Value3 and Value4 and trims the result. For example,
                              // "Acme" and an empty model give "Acme".
                              Asset asset = new Asset
                              {
                                 AssetId = shortName,
                                 Description = elementName,
                                 Location = assetLocation,
                                 SerialNumber = rdr.GetString(8),
                                 Make = (rdr.GetString(9) + " " + rdr.GetString(10)).Trim(),
                                 RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months
                              };
                              // Class is set only for the values 1 or 2. Text such as "0" or "II"
                              // leaves ClassId unset.
                              if (byte.TryParse(rdr.GetString(12), out byte classValue) &&
                                  (classValue == 1 || classValue == 2)) asset.ClassId = classValue;
                              // Value8 is read as the retest period, counted in months as set
                              // above. Text that is not an integer leaves it unset.
                              if (int.TryParse(rdr.GetString(14), out int retestValue)) asset.RetestPeriod = retestValue;

                              string mfgDate = rdr.GetNullableString(11);
                              string mfgText = string.IsNullOrWhiteSpace(mfgDate) ? "" : $"Year of manufacture: " + mfgDate;
                              // The year line and Value13 to Value16 are joined with CRLF, and
                              // then only the outer whitespace is trimmed. Empty middle parts
                              // therefore leave blank lines, but with no year and only Value13 =
                              // "x" the notes are just "x".
                              asset.Notes = (mfgText + "\r\n" +
                                             rdr.GetString(19) + "\r\n" +
                                             rdr.GetString(20) + "\r\n" +
                                             rdr.GetString(21) + "\r\n" +
                                             rdr.GetString(22)).Trim();
                              assetLocation.Assets.Add(asset);
                              idToElement.Add(id, asset);
                              break;

                           default:
                              // An element type outside 0 to 2 stops the parse.
                              throw new NotImplementedException();
                        }
                     }
                  }

               // This pass runs only after the whole tree is built, so every TRE_ID can resolve.
               // An id that belongs to a client, site or location fails the cast with
               // InvalidCastException.
               using (SQLiteCommand sqliteCommand2 = new SQLiteCommand(@"SELECT TESk_1_ID, TRE_ID, TES_DateTime, TES_Evaluate, TES_Meter, TES_Inspector, TES_Description, TES_TestList FROM Tests", sqliteConnectionA))
                  using (SQLiteDataReader rdr = sqliteCommand2.ExecuteReader())
                  {
                     while (rdr.Read())
                     {
                        long id = rdr.GetInt64(0);
                        long parentId = rdr.GetInt64(1);
                        Asset parent = (Asset)idToElement[parentId];
                        Test test = new Test
                        {
                           Date = rdr.GetDateTime(2),
                           InstrumentType = rdr.GetString(4),
                           Person = rdr.GetString(5)
                        };
                        parent.Tests.Add(test);
                        // The test's own verdict (TES_Evaluate) is always the first result, before
                        // the per-table results.
                        test.TestResults.Add(new TestResult { Description = "Overall result", StatusId = ParseStatusId(rdr, 3) });

                        // TES_TestList holds result table names separated by semicolons. An empty
                        // entry, such as one after a trailing semicolon, is not in the list below
                        // and throws.
                        string[] testTypes = rdr.GetString(7).Split(';');
                        foreach (string testType in testTypes)
                        {
                           ArgumentException unhandledTest = new ArgumentException($"Unhandled test \"{testType}\".");
                           // The name is matched against this fixed list before it is put into the
                           // SQL as a table name. The id placed in the WHERE clause is a long.
                           if (!new[] { "ValueVisualInspection", "ValueIdelta", "ValueRISO", "ValueRPE", "ValueIEC", "ValueRCD", "ValueIPE", "ValueRCDIEC", "ValueIt" }.Contains(testType)) throw unhandledTest;
                           // Runs on connection B because connection A's Tests reader is still
                           // iterating.
                           using (SQLiteCommand sqliteCommandB = new SQLiteCommand($@"SELECT * FROM {testType} WHERE TES_ID = {id}", sqliteConnectionB))
                              using (SQLiteDataReader resultReader = sqliteCommandB.ExecuteReader())
                              {
                                 // Each listed table must have at least one row for the test.
                                 // Every row it has becomes a separate result.
                                 if (!resultReader.Read()) throw new Exception($"No {testType} result for test {id} found.");
                                 do
                                 {
                                    TestResult testResult;
                                    switch (testType)
                                    {
                                       case "ValueVisualInspection":
                                          testResult = new TestResult
                                          {
                                             Description = "Visual",
                                             StatusId = ParseStatusId(resultReader, 2)
                                          };
                                          break;

                                       case "ValueIdelta":
                                          // In these tables column 2 holds the verdict, column 3
                                          // the measured text and column 4 the limit.
                                          Measurement idelta = ParseMeasurement(resultReader.GetString(3));
                                          testResult = new TestResult
                                          {
                                             Description = "IDelta",
                                             StatusId = ParseStatusId(resultReader, 2),
                                             Result = idelta.Result,
                                             Unit = idelta.Unit,
                                             Limit = resultReader.GetString(4)
                                          };
                                          break;

                                       case "ValueRISO":
                                          Measurement riso = ParseMeasurement(resultReader.GetString(3));
                                          testResult = new TestResult
                                          {
                                             Description = "RISO",
                                             StatusId = ParseStatusId(resultReader, 2),
                                             Result = riso.Result,
                                             Unit = riso.Unit,
                                             Limit = resultReader.GetString(4),
                                             Output = resultReader.GetString(7)
                                          };
                                          break;

                                       case "ValueRPE":
                                          Measurement rpe = ParseMeasurement(resultReader.GetString(3));
                                          testResult = new TestResult
                                          {
                                             Description = "RPE",
                                             StatusId = ParseStatusId(resultReader, 2),
                                             Result = rpe.Result,
                                             Unit = rpe.Unit,
                                             Limit = resultReader.GetString(4)
                                          };
                                          break;

                                       case "ValueIEC":
                                          testResult = new TestResult
                                          {
                                             Description = "IEC",
                                             StatusId = ParseStatusId(resultReader, 2)
                                          };
                                          break;

                                       case "ValueRCD":
                                          // RCD takes its measurement from column 7, which may be
                                          // null. ParseMeasurement then returns a null Result and
                                          // Unit.
                                          Measurement rcd = ParseMeasurement(resultReader.IsDBNull(7) ? null : resultReader.GetString(7));
                                          testResult = new TestResult
                                          {
                                             Description = "RCD",
                                             StatusId = ParseStatusId(resultReader, 2),
                                             Result = rcd.Result,
                                             Unit = rcd.Unit,
                                             Output = resultReader.GetString(15),
                                          };
                                          break;

                                       case "ValueIPE":
                                          Measurement ipe = ParseMeasurement(resultReader.GetString(3));
                                          testResult = new TestResult
                                          {
                                             Description = "IPE",
                                             StatusId = ParseStatusId(resultReader, 2),
                                             Result = ipe.Result,
                                             Unit = ipe.Unit,
                                             Limit = resultReader.GetString(4)
                                          };
                                          break;

                                       case "ValueRCDIEC":
                                          testResult = new TestResult
                                          {
                                             Description = "RCD IEC",
                                             StatusId = ParseStatusId(resultReader, 2),
                                             Output = resultReader.GetString(14),
                                          };
                                          break;

                                       case "ValueIt":
                                          Measurement it = ParseMeasurement(resultReader.GetString(3));
                                          testResult = new TestResult
                                          {
                                             Description = "It",
                                             StatusId = ParseStatusId(resultReader, 2),
                                             Result = it.Result,
                                             Unit = it.Unit,
                                             Limit = resultReader.GetString(4)
                                          };
                                          break;
                                       default:
                                          // Matches the list check above. A name added to that
                                          // list without a case here ends up at this line.
                                          throw unhandledTest;
                                    }
                                    // Results are added in TES_TestList order and then in row
                                    // order within each table.
                                    test.TestResults.Add(testResult);
                                 } while (resultReader.Read());
                              }
                        }
                     }
                  }
            }

         return new PatDataset(clients);
      }

      /// <exception cref="ArgumentException">Column value is unhandled value type.</exception>
      private string ParseStatusId(SQLiteDataReader rdr, int colNum)
      {
         // Maps the stored verdict to a status code: 1 gives "P", 0 gives "I" and -1 gives "F".
         // Any other number, such as 2, throws an ArgumentException that names the column.
         long verdict = rdr.GetInt64(colNum);
         switch (verdict)
         {
            case 1:
               return "P"; // Pass
            case 0:
               return "I"; // Indeterminate
            case -1:
               return "F"; // Fail
         }
         throw new ArgumentException($"Value of verdict column {colNum} must be 1, 0 or -1 but is {verdict}.");
      }

      /// <summary>
      /// Is called where an asset is located directly under a client without
      /// intervening site and locations.
      /// </summary>
      private static Site GetOrCreateDefaultSite(Client c)
      {
         // Looks up the client's existing default site by name. SingleOrDefault throws if two
         // sites share the default name.
         Site site = c.Sites.SingleOrDefault(s => s.Name == DefaultHierarchyNodeName);
         if (site == null)
         {
            site = new Site { Name = DefaultHierarchyNodeName, Client = c };
            c.Sites.Add(site);
         }
         return site;
      }

      /// <summary>
      /// Same as GetOrCreateDefaultSite, but one level down, for a location inside the given site.
      /// </summary>
      private Location GetOrCreateDefaultLocation(Site s)
      {
         Location location = s.Locations.SingleOrDefault(l => l.Name == DefaultHierarchyNodeName);
         if (location == null)
         {
            location = new Location { Name = DefaultHierarchyNodeName, Site = s };
            s.Locations.Add(location);
         }
         return location;
      }

      /// <summary>
      /// Throws a fatal FriendlyException if a child of childType under parent already has the
      /// Identifier name. It is called before the new node is added, so the new node is never
      /// compared with itself. fullName is used only in the message, to show the path of the
      /// duplicate.
      /// </summary>
      internal static void EnsureUniqueName(string name, IHierarchyNode parent, string fullName, Type childType)
      {
         IHierarchyNode existing = parent.Children(childType).SingleOrDefault(i => i.Identifier == name);
         if (existing != null)
            throw new FriendlyException(
               "Names of type {0} must be unique within a parent of type {1}. Found duplicate \"{2}\".",
               new object[] { existing.TypeName, parent.TypeName, fullName },
               null, LogLevel.Fatal);
      }

      /// <summary>
      /// Numeric values of TRE_ElementType. The Tree query's ORDER BY relies on Root &lt; Branch
      /// &lt; Leaf.
      /// </summary>
      private enum SonelSqliteElementType
      {
         Root = 0,
         Branch,
         Leaf
      }

      /// <summary>
      /// Splits text like "0.12 Ohm" into Result "0.12" and Unit "Ohm", and "&lt; 2.0 MOhm" into
      /// "&lt; 2.0" and "MOhm". Text with no match or more than one, such as "OK" or "1.0 mA 2.0
      /// mA", comes back whole in Result with Unit null. The unit may contain spaces, so "230 V AC"
      /// gives "V AC".
      /// </summary>
      public static Measurement ParseMeasurement(string measurement)
      {
         if (measurement == null) return new Measurement { Result = measurement };
         MatchCollection m = Regex.Matches(measurement, @"(?<Result>[><=]*\s*[-\d\.]+)\s+(?<Unit>[^\d\.]+)");
         if (m.Count != 1) return new Measurement { Result = measurement };
         return new Measurement { Result = m[0].Groups["Result"].Value, Unit = m[0].Groups["Unit"].Value };
      }

      /// <summary>
      /// Result and unit pair from ParseMeasurement. Unit stays null when the text was not split.
      /// </summary>
      public struct Measurement
      {
         public string Result;
         public string Unit;
      }
   }
}
