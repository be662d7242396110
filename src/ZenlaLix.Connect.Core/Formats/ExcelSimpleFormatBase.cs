/*
 * Turns a PAT test export, either a CSV stream or an Excel sheet, into a hierarchy of clients,
 * sites, locations, assets and tests wrapped in a PatDataset. ParseStream first loads the input
 * into a two-dimensional cell grid whose row 0 is the header. PopulateModel then checks the header
 * through ReadHeader, fills one DataRow per data row by matching header names with all whitespace
 * removed, and passes each row to AddToHierarchy. Runs of adjacent test-result columns are
 * recognised by their first header and decoded by one of three static parsers. The client, site,
 * location and asset dictionaries are instance state, reset at the start of every ParseStream call
 * and shared by these methods during it, so rows with the same names merge into the same entities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExcelDataReader;
using Humanizer;
using Newtonsoft.Json;
using NLog;
using ZenlaLix.Connect.Core.Formats.Shared;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Extensions;
using ZenlaLix.Dal.Helpers;
using LogLevel = ZenlaLix.Dal.Exceptions.LogLevel;

namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    ///     Base implementation for a PAT Box Connect Excel file.  Extend for differences in dialect.
    /// </summary>
    public abstract class ExcelSimpleFormatBase
    {
        /// <summary>
        /// Prefix for columns that contain custom field values
        /// </summary>
        private const string CustomFieldPrefix = "cf_";

        /// <summary>
        /// Full set of regex for replacing whitespaces
        /// </summary>
        private static readonly Regex _regexWhitespace = new Regex(@"\s+");

        /// <summary>
        /// Test result fields groups map
        /// </summary>
        private static readonly IReadOnlyDictionary<string, TestResultFieldsGroup> _testResultFieldGroups =
            new[]
            {
                new TestResultFieldsGroup
                {
                    // This group is keyed under "TEST" and reads four adjacent columns with
                    // DraveNexTestParser. Every group is keyed by its first header uppercased, so
                    // CreateResultFieldGroup("IR") is found under "IR VALUE". Keys must be unique
                    // because ToDictionary throws on a repeated key.
                    Headers = new[] {"Test", "Result", "Unit", "Status"},
                    Parser = DraveNexTestParser
                },
                CreateResultFieldGroup("Earth Continuity"),
                CreateResultFieldGroup("Earth"),
                CreateResultFieldGroup("IR"),
                CreateResultFieldGroup("Wiring"),
                CreateResultFieldGroup("PE Leakage"),
                CreateResultFieldGroup("Sub Leakage"),
                CreateResultFieldGroup("Touch Leakge"),
                new TestResultFieldsGroup
                {
                    Headers = new[] {"User Test Name", "User Value", "User Unit", "User Result"},
                    Parser = PatGuardUserTestParser
                }
            }.ToDictionary(g => g.Headers.First().ToUpperInvariant());

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tells if the stream is a csv stream and should be treated as so
        /// </summary>
        private readonly bool _isCsv;

        /// <summary>
        /// Date parser to be used
        /// </summary>
        private readonly DateTimeParserHelper _dateTimeParser = new DateTimeParserHelper(new[] { "d/M/yyyy", "d/M/yy", "dd/MM/yyyy", "yyyy-MM-dd HH:mm:ss" }, DateTimeStyles.None);

        /// <summary>
        /// isCsv picks the reader that ParseStream uses: CsvHelper when true, the shared Excel
        /// sheet reader when false. It cannot change after construction.
        /// </summary>
        public ExcelSimpleFormatBase(bool isCsv)
        {
            _isCsv = isCsv;
        }

        /// <summary>
        /// Clients being processed
        /// </summary>
        private Dictionary<string, Client> _clients;

        /// <summary>
        /// Sites being processed
        /// </summary>
        private Dictionary<string, Site> _sites;

        /// <summary>
        /// Locations being processed
        /// </summary>
        private Dictionary<string, Location> _locations;

        /// <summary>
        /// Assets being processed
        /// </summary>
        private Dictionary<string, ImportAsset> _assets;

        /// <summary>
        /// Asset Id changes provided
        /// </summary>
        private List<AssetIdChange> _assetIdChanges;

        /// <summary>
        ///     Parse the provided stream.
        /// </summary>
        /// <param name="stream">The stream to parse.</param>
        /// <param name="streamParseProgressEvent">The <see cref="EventHandler{T}" /> to be invoked when parse progress changes.</param>
        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // Recreated on every parse so that a reused instance does not carry clients, sites,
            // locations or assets over from an earlier stream.
            _clients = new Dictionary<string, Client>();
            _sites = new Dictionary<string, Site>();
            _locations = new Dictionary<string, Location>();
            _assets = new Dictionary<string, ImportAsset>();
            // Stays null unless a grid is read, so a stream that yields no cells returns a dataset
            // with no clients and a null AssetIdChanges rather than an empty list.
            _assetIdChanges = null;
            _logger.Info("Begin read of stream.");
            object[,] cells = null;

            if (_isCsv)
            {
                using (var streamReader = new StreamReader(stream))
                {
                    using (var csv = new CsvHelper.CsvReader(streamReader, CultureInfo.InvariantCulture))
                    {
                        var rows = new List<string[]>();
                        // The first record is taken as the header and stored as row 0. This gives
                        // the CSV grid the same layout as the Excel grid, where PopulateModel
                        // starts reading data at row 1.
                        csv.Read();
                        csv.ReadHeader();

                        rows.Add(csv.Context.HeaderRecord);
                        while (csv.Read())
                            rows.Add(csv.Context.Record);

                        // Width comes from the header alone. ElementAtOrDefault fills cells
                        // missing from short records with null, and fields beyond the header width
                        // are dropped. All values here are strings, and an empty CSV field arrives
                        // as an empty string rather than null.
                        cells = new string[rows.Count, csv.Context.HeaderRecord.Length];

                        for (var r = 0; r < rows.Count; r++)
                        {
                            for (var c = 0; c < csv.Context.HeaderRecord.Length; c++)
                            {
                                cells[r, c] = rows[r].ElementAtOrDefault(c);
                            }
                        }
                    }
                }
            }
            else
            {
                // Reads the Excel grid through the shared helper, which is given two candidate
                // sheet names. ParseAsDateTime accepts doubles and DateTime values as well as
                // strings for cells from this path.
                cells = SharedExcel.GetCellsFromXlsxSheet(stream, new[] { "PAT Export", "ZenlaLix_Data" });
            }

            if (cells != null)
            {
                // Fills the per-call dictionaries. Only _clients is read back, because sites,
                // locations and assets are reached through each client's own collections.
                PopulateModel(cells);
            }
            _logger.Info("Finish read of stream.");
            return new PatDataset(_clients.Values.ToList()) { AssetIdChanges = _assetIdChanges };
        }

        /// <summary>
        /// Builds a three-column PatGuard group. For example, "Earth" yields Earth Value, Earth
        /// Unit and Earth Result, which the dictionary keys under "EARTH VALUE".
        /// </summary>
        private static TestResultFieldsGroup CreateResultFieldGroup(string resultName)
        {
            return new TestResultFieldsGroup
            {
                Headers = new[] { resultName + " Value", resultName + " Unit", resultName + " Result" },
                Parser = PatGuardTestParser
            };
        }

        /// <summary>
        /// Walks every data row below the header, builds a DataRow from the recognised columns and
        /// passes it to AddToHierarchy. Any failure aborts the whole parse: column errors are
        /// wrapped with the 1-based column number and header, and then again with the row number.
        /// </summary>
        private void PopulateModel(object[,] cells)
        {
            // Created here so that a successful read always returns a list, which is empty when no
            // row has an Old Asset Id.
            _assetIdChanges = new List<AssetIdChange>();

            // Header row
            var headerRows = ReadHeader(cells);

            // Column Indexes
            var assetIdColIndex = headerRows.First(w => w.Value == "ASSET ID").Key;

            for (var r = 1; r < cells.GetLength(0); r++)
            {
                try
                {
                    // A row is skipped only when its Asset Id cell and every other cell are blank.
                    // A row that holds any data but no Asset Id is rejected.
                    if (string.IsNullOrWhiteSpace(cells[r, assetIdColIndex]?.ToString()))
                    {
                        for (var c = 0; c < cells.GetLength(1); c++)
                            if (!string.IsNullOrWhiteSpace(cells[r, c]?.ToString()))
                                throw new FriendlyException("Asset Id cannot be empty if the row contains data.", LogLevel.Error);

                        continue; // empty row
                    }

                    // Name fields start as empty strings, not null, because AddToHierarchy
                    // lowercases them to build keys and compares them with "" to decide whether to
                    // set a name. PassFail also starts empty, and that value feeds the visual
                    // fallback and the later status normalisation.
                    var data = new DataRow
                                {
                                    ClientName = "",
                                    SiteName = "",
                                    LocationName = "",
                                    AssetDescription = "",
                                    AssetClass = null,
                                    AssetType = null,
                                    TestDate = null,
                                    PassFail = "",
                                    TestResultDesc = "",
                                    RetestMonths = null,
                                    RetestPeriod = RetestPeriodUnitEnum.Month,
                                    RetestVisualMonths = null,
                                    RetestPeriodVisual = RetestPeriodUnitEnum.Month,
                                    TestTag = null,
                                    TestResults = new List<TestResult>(),
                                    CustomFields = new Dictionary<string, object>()
                                };

                    // headerRows has one entry per grid column, so c covers the whole row. It is
                    // also advanced inside the loop to skip past a test-result group.
                    for (var c = 0; c < headerRows.Count; c++)
                    {
                        var cellValue = cells[r, c];

                        // A column is processed when its own cell is non-null, or when it starts a
                        // test-result group in which any cell is non-null, so a group with a blank
                        // first cell is still parsed. ReadHeader has already confirmed that the
                        // whole group fits inside the grid, so the range cannot overrun.
                        if (cellValue != null || (_testResultFieldGroups.TryGetValue(headerRows[c], out var group) && Enumerable.Range(c, group.Headers.Length).Any(i => cells[r, i] != null)))
                        {
                            var colName = headerRows[c];

                            try
                            {
                                // Trimmed text used by most cases. For CSV input, blank fields
                                // arrive as empty strings and reach the switch, which is why many
                                // cases check for empty text before assigning. Date cases pass the
                                // raw cellValue instead, so numeric Excel dates keep their type.
                                var valueString = cellValue?.ToString().Trim();

                                TestResultFieldsGroup testResultGroup;

                                if (_testResultFieldGroups.TryGetValue(colName, out testResultGroup))
                                {
                                    //We need to parse Test results differently
                                    var testResult = testResultGroup.Parser(cells, r, c);

                                    // A null result means every cell in the group was blank. The
                                    // index then jumps by the group width minus one, so the loop's
                                    // increment lands on the first column after the group. For a
                                    // four-column DraveNex group starting at column 5, the next
                                    // column read is 9.
                                    if (testResult != null)
                                        data.TestResults.Add(testResult);

                                    //Move our column index by number of headers we read
                                    c += testResultGroup.Headers.Length - 1;
                                }
                                else
                                {
                                    // Headers are matched with all whitespace removed, so "Asset
                                    // Id", "ASSET ID" and "AssetId" all reach the ASSETID case.
                                    // Several aliases share each case. Cases that check for empty
                                    // text keep an earlier column's value when this one is blank,
                                    // so among aliases the last non-blank column wins.
                                    switch (_regexWhitespace.Replace(colName, ""))
                                    {
                                        case "CLIENTNAME":
                                            data.ClientName = valueString;
                                            break;
                                        case "SITENAME":
                                        case "SITE":
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.SiteName = valueString;
                                            break;
                                        case "GROUP":
                                        case "LOCATIONNAME":
                                        case "LOCATION":
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.LocationName = valueString;
                                            break;
                                        // The Asset Id column found earlier lands here once its
                                        // spaces are removed. Any other header that reduces to the
                                        // same text, such as "AssetId", also lands here and can
                                        // overwrite the value.
                                        case "ASSETID":
                                            data.AssetId = valueString;
                                            break;
                                        case "ASSETDESCRIPTION":
                                        case "DESCRIPTION":
                                        case "ASSETDESCRIPTION-SWL":
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.AssetDescription = valueString;
                                            break;
                                        case "ASSETCLASS":
                                            data.AssetClass = valueString;
                                            break;
                                        case "ASSETTYPE":
                                            data.AssetType = valueString;
                                            break;
                                        // A visual-only result requires its date column to exist
                                        // in the header, but the date itself is read by the next
                                        // case. Column order decides which of the two cases runs
                                        // first.
                                        case "LASTFORMALVISUALINSPECTIONONLYRESULT":
                                            // If the value exists, has the associated date field
                                            if (!string.IsNullOrWhiteSpace(valueString))
                                            {
                                                if (!headerRows.Values.Contains("LAST FORMAL VISUAL INSPECTION DATE"))
                                                    throw new FriendlyException("You must include the 'Last Formal Visual Inspection Date' column for CSV files containing visual inspection results", LogLevel.Error);

                                                data.VisualPassFail = valueString;
                                            }
                                            break;
                                        case "LASTFORMALVISUALINSPECTIONDATE":
                                            // If the field exists and the data hasn't been populated by the full inspection, do so here
                                            if (!string.IsNullOrWhiteSpace(valueString) && !data.TestDate.HasValue)
                                            {
                                                // If the date column comes before the result column,
                                                // VisualPassFail is still null here and takes
                                                // PassFail instead; a later result column then
                                                // overwrites it. The date is used only when no
                                                // earlier column has set TestDate, and a later Test
                                                // Date column still replaces it while TestResultDesc
                                                // stays "Visual".
                                                data.VisualPassFail = data.VisualPassFail ?? data.PassFail ?? "Passed";
                                                data.TestDate = ParseAsDateTime(cellValue, "Test Date");
                                                data.TestResultDesc = "Visual";
                                            }
                                            break;
                                        // Same pattern as the formal inspection result, but the
                                        // required header is "LAST FORMAL VISUAL TEST DATE", whose
                                        // date is handled by the case below.
                                        case "LASTVISUALONLYRESULT":
                                            // If the value exists, has the associated date field
                                            if (!string.IsNullOrWhiteSpace(valueString))
                                            {
                                                if (!headerRows.Values.Contains("LAST FORMAL VISUAL TEST DATE"))
                                                    throw new FriendlyException("You must include the 'Last Formal Visual Inspection Date' column for CSV files containing visual inspection results", LogLevel.Error);

                                                data.VisualPassFail = valueString;
                                            }

                                            break;
                                        case "LASTFORMALVISUALTESTDATE":
                                            // If the field exists and the data hasn't been populated by the full inspection, do so here
                                            if (!string.IsNullOrWhiteSpace(valueString) && !data.TestDate.HasValue)
                                            {
                                                data.VisualPassFail = data.VisualPassFail ?? data.PassFail ?? "Passed";
                                                data.TestDate = ParseAsDateTime(cellValue, "Test Date");
                                                data.TestResultDesc = "Visual";
                                            }
                                            break;
                                        // These set TestDate whenever the value is non-blank,
                                        // replacing any date set by a visual date column that came
                                        // earlier.
                                        case "TESTDATE":
                                        case "LASTFULLTESTDATE":
                                        case "LASTTEST":
                                            if (!string.IsNullOrWhiteSpace(valueString))
                                                data.TestDate = ParseAsDateTime(cellValue, "Test Date");
                                            break;
                                        case "TESTNAME":
                                        case "TYPE":
                                        case "TESTTYPE":
                                            data.TestName = valueString;
                                            break;
                                        // Keeps the raw text. When the row has no individual test
                                        // results, AddToHierarchy reduces it to its uppercased
                                        // first letter and then to P, F or I.
                                        case "PASS/FAIL":
                                        case "LASTFULLTESTRESULT":
                                        case "LASTTESTSTATUS":
                                        case "STATUS":
                                        case "P-PASSF-FAIL":
                                            data.PassFail = valueString;
                                            break;
                                        case "ENDOFLIFE":
                                        case "ENDOFLIFEDATE":
                                            // Uses the same date parsing as the test date. A blank
                                            // value leaves EndOfLifeDate null.
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.EndOfLifeDate = ParseAsDateTime(cellValue, "End Of Life Date");
                                            break;
                                        case "RETEST":
                                        case "RETESTPERIOD":
                                        case "RETEST(MONTHS)":
                                            // Sets both units to months whatever the value is, and
                                            // text that is not a number leaves RetestMonths null.
                                            // Convert.ToInt32 rounds halves to even, so 12.5
                                            // becomes 12 and 13.5 becomes 14. TestResultDesc
                                            // becomes "Visual" even when the text is not numeric.
                                            data.RetestPeriod = RetestPeriodUnitEnum.Month;
                                            data.RetestPeriodVisual = RetestPeriodUnitEnum.Month;
                                            //We must have numeric value here
                                            if (double.TryParse(valueString, out var retestMonths))
                                                data.RetestMonths = Convert.ToInt32(retestMonths);

                                            data.TestResultDesc = @"Visual";
                                            break;
                                        case "TESTTAG":
                                        case "THISTESTCERTIFICATENUMBER":
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.TestTag = valueString;
                                            break;
                                        case "TESTPERIOD":
                                            var tp = valueString;

                                            // Only month periods are accepted. "12 Months" ends
                                            // with " MONTHS" once uppercased, so the suffix is cut
                                            // off and "12" parses to 12. An empty value fails the
                                            // suffix check and throws, and "12Months" also fails
                                            // because the space is required.
                                            if (!tp.ToUpperInvariant().EndsWith(" MONTHS"))
                                                throw new FriendlyException("Test Period must currently be in months. Please contact support if you require other intervals.", LogLevel.Error);

                                            data.RetestPeriod = RetestPeriodUnitEnum.Month;
                                            var tpmoString = tp.Substring(0, tp.Length - " Months".Length).Trim();

                                            if (double.TryParse(tpmoString, out var tpmo))
                                                data.RetestMonths = Convert.ToInt32(tpmo);

                                            break;
                                        case "VISUALPERIOD":
                                            // We need to determine what the visual period is
                                            var vp = valueString;

                                            // "No re-test", in any case, gives NoRetest with a
                                            // "Full" result description. Otherwise the same months
                                            // rule as Test Period applies and the count goes to
                                            // RetestVisualMonths; for example, "6 months" gives 6.
                                            if (vp.ToUpperInvariant() == "NO RE-TEST")
                                            {
                                                data.RetestPeriodVisual = RetestPeriodUnitEnum.NoRetest;
                                                data.TestResultDesc = @"Full";
                                            }
                                            else
                                            {
                                                if (!vp.ToUpperInvariant().EndsWith(" MONTHS"))
                                                    throw new FriendlyException("Test Period must currently be in months. Please contact support if you require other intervals.", LogLevel.Error);

                                                data.RetestPeriodVisual = RetestPeriodUnitEnum.Month;
                                                var vpmoString = vp.Substring(0, vp.Length - " Months".Length).Trim();

                                                if (double.TryParse(vpmoString, out var vpmo))
                                                    data.RetestVisualMonths = Convert.ToInt32(vpmo);
                                            }

                                            break;
                                        case "MAKE":
                                        case "ASSETMAKE":
                                        case "MANUFACTURER":
                                        case "ASSETMANUFACTURER":
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.Make = valueString;
                                            break;
                                        case "MODEL":
                                        case "ASSETMODEL":
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.Model = valueString;
                                            break;
                                        case "ASSETNOTES":
                                            data.AssetNotes = valueString;
                                            break;
                                        case "SERIALNUMBER":
                                        case "ASSETSERIAL":
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.SerialNumber = valueString;
                                            break;
                                        case "INSTRUMENT":
                                            data.Instrument = valueString;
                                            break;
                                        case "INSTRUMENTSERIAL":
                                            data.InstrumentSerial = valueString;
                                            break;
                                        case "CATEGORY":
                                            data.TestCategory = valueString;
                                            break;
                                        case "STANDARD":
                                            data.Standard = valueString;
                                            break;
                                        case "PROCEDUREREFERENCE":
                                            data.ProcedureRef = valueString;
                                            break;
                                        case "TESTEDBY":
                                        case "PERSON":
                                        case "COMPANY/PERSON":
                                            if (!string.IsNullOrEmpty(valueString))
                                                data.Person = valueString;
                                            break;
                                        case "TESTNOTES":
                                            data.TestNotes = valueString;
                                            break;
                                        case "OLDASSETID":
                                            data.OldAssetId = valueString;
                                            break;
                                        case "OPTION_UPDATEASSET":
                                            // bool.TryParse accepts only true or false, in any
                                            // case. Anything else leaves OptionUpdateAsset null.
                                            if (bool.TryParse(valueString, out var optionUpdateAsset))
                                                data.OptionUpdateAsset = optionUpdateAsset;
                                            break;
                                        case "VISUALRESULT":
                                            if (string.IsNullOrEmpty(valueString))
                                                break;

                                            // Only the first letter counts, so "Pass" and "p" both
                                            // give P. The Visual result added here makes the row
                                            // count as having test results, so the row then needs
                                            // a test date and AddToHierarchy skips the single
                                            // PassFail summary result.
                                            var visStatus = valueString.Substring(0, 1).ToUpperInvariant();

                                            if (!new[] { "P", "F" }.Contains(visStatus))
                                                throw new FriendlyException("Visual Result must start with P or F.", LogLevel.Error);

                                            data.TestResults.Add(new TestResult { Description = "Visual", StatusId = visStatus });
                                            break;
                                        //FIELDS TO IGNORE
                                        case "ASSETGROUP":
                                        case "NEXTTEST":
                                        case "LASTVISUAL":
                                        case "NEXTVISUAL":
                                        case "TESTCODE":
                                        case "EXTENDEDTESTCODE":
                                        case "NEXTFULLTESTDATE":
                                        case "NEXTFORMALVISUALINSPECTIONDATE":
                                            break;
                                        default:

                                            // Columns whose uppercased header starts with "CF_"
                                            // are kept under that uppercased header with the
                                            // untrimmed cell value; for example, header cf_colour
                                            // holding Red is stored as CF_COLOUR. Any other
                                            // unknown header is ignored, and a repeated custom
                                            // header throws from Add.
                                            if (colName.StartsWith(CustomFieldPrefix.ToUpperInvariant()))
                                                data.CustomFields.Add(colName, cellValue);
                                            break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Wraps every failure in this column, including FriendlyExceptions
                                // thrown above, with the 1-based column number and the uppercased
                                // header, and passes the original exception along.
                                throw new FriendlyException("There was a problem while reading column {0} (\"{1}\").", new object[] { c + 1, colName }, ex, LogLevel.Fatal);
                            }
                        }
                    }

                    // Checked after all columns because AssetId is set only inside the switch, not
                    // from the column located before the loop.
                    if (string.IsNullOrEmpty(data.AssetId))
                        throw new FriendlyException("Asset Id must be specified.", LogLevel.Error);

                    // Person, any test result, or a non-blank PassFail each require a test date.
                    // AddToHierarchy repeats this check for a wider set of test fields.
                    if (!data.TestDate.HasValue && ((data.Person != null) || data.TestResults.Any() || !string.IsNullOrWhiteSpace(data.PassFail)))
                        throw new FriendlyException("If test details are specified you must also specify the test date.", LogLevel.Error);

                    // Every row with an Old Asset Id value records a rename, even when it repeats
                    // an earlier row for the same asset. An empty CSV cell gives an empty string,
                    // not null, so it still records a change.
                    if (data.OldAssetId != null)
                        _assetIdChanges.Add(new AssetIdChange { OldAssetId = data.OldAssetId, NewAssetId = data.AssetId });

                    AddToHierarchy(data);
                }
                catch (Exception ex)
                {
                    // r + 1 turns the zero-based grid index into the spreadsheet row number,
                    // because grid row 0 is the header on row 1.
                    throw new FriendlyException("There was a problem in row {0}.", r + 1, ex, LogLevel.Fatal);
                }
            }
        }

        /// <summary>
        /// Maps each column index to its uppercased header text, turning a blank header into "",
        /// and checks for an exact "ASSET ID" header. When a header starts a test-result group, the
        /// following headers are verified here, so PopulateModel can read the group without bounds
        /// checks.
        /// </summary>
        private Dictionary<int, string> ReadHeader(object[,] cells)
        {
            var headerRows = new Dictionary<int, string>();
            var hasAssetId = false;
            var numCols = cells.GetLength(1);

            for (var c = 0; c < numCols; c++)
            {
                try
                {
                    var headerRaw = cells[0, c];
                    // Not trimmed, so a header with stray leading or trailing spaces fails the
                    // exact "ASSET ID" and group-key comparisons, even though the switch in
                    // PopulateModel strips all whitespace.
                    var header = headerRaw != null ? headerRaw.ToString().ToUpperInvariant() : "";

                    headerRows.Add(c, header);

                    hasAssetId |= header == "ASSET ID";

                    //Determine what columns need to be grouped together
                    TestResultFieldsGroup resultFieldGroup;

                    if (_testResultFieldGroups.TryGetValue(header, out resultFieldGroup))
                        ConfirmColumnHeaders(cells, c, resultFieldGroup.Headers);
                }
                catch (Exception ex)
                {
                    throw new FriendlyException("Problem when reading column {0} of the header row.", c + 1, ex, LogLevel.Fatal);
                }
            }

            if (!hasAssetId)
                throw new FriendlyException("The first row must be a header row and must contain at least an \"Asset Id\" header.", LogLevel.Error);

            return headerRows;
        }

        /// <summary>
        /// Turns a date cell into a DateTime according to its runtime type. Doubles are read as OLE
        /// Automation dates, the serial numbers Excel uses; DateTime values pass through; strings
        /// go to the parser configured with four formats. Any other type, such as a bool, fails
        /// with the field name in the message.
        /// </summary>
        private DateTime? ParseAsDateTime(object value, string fieldName)
        {
            switch (value)
            {
                case double dbl:
                    return DateTime.FromOADate(dbl);
                case DateTime date:
                    return date;
                case string str:
                    return _dateTimeParser.Parse(str, true);
                default:
                    throw new FriendlyException("Invalid field {0}.", fieldName, LogLevel.Error);
            }
        }

        /// <summary>
        ///     Confirms that the matches the specified value in the specified position.
        /// </summary>
        /// <param name="cells">The cells.</param>
        /// <param name="startingColPosition">The starting column position.</param>
        /// <param name="columnHeaders">The expected columnHeaders.</param>
        private void ConfirmColumnHeaders(object[,] cells, int startingColPosition, params string[] columnHeaders)
        {
            // The lambda throws, so each error() call ends the method. The message names the first
            // header and joins the rest with Humanizer; for the IR group it reads that IR Value
            // must be followed by IR Unit and IR Result.
            var error = new Action(() =>
            {
                var first = columnHeaders.First();
                var rest = columnHeaders.Skip(1).Humanize();

                throw new FriendlyException("The column {0} must be followed immediately by the column(s) {1}.", new object[] { first, rest }, LogLevel.Error);
            });

            // Checked before the loop so the header reads below cannot run past the last column.
            // For example, a four-column group starting at index 8 of a 10-column sheet needs 12
            // columns and fails.
            if (cells.GetLength(1) < startingColPosition + columnHeaders.Length)
                error();

            // Compares each expected header with the actual one case-insensitively and without
            // trimming. A null header cell compares unequal.
            for (var c = 0; c < columnHeaders.Length; c++)
                if (!string.Equals(cells[0, startingColPosition + c]?.ToString(), columnHeaders[c], StringComparison.InvariantCultureIgnoreCase))
                    error();
        }

        private static TestResult DraveNexTestParser(object[,] cells, int rowNum, int colNum)
        {
            var status = cells[rowNum, colNum + 3]?.ToString().Trim().ToUpperInvariant();

            if (!new[] { "P", "F", "I" }.Contains(status))
                throw new FriendlyException("Test status must be either P, F or I.", LogLevel.Error);

            return new TestResult
            {
                Description = cells[rowNum, colNum]?.ToString().Trim(),
                Result = cells[rowNum, colNum + 1]?.ToString().Trim(),
                Unit = cells[rowNum, colNum + 2]?.ToString().Trim(),
                StatusId = status
            };
        }

        /// <summary>
        /// The description comes from the header, not the row: "Earth Continuity Value" minus the
        /// trailing " Value" gives "Earth Continuity", in the header's own casing. ReadHeader has
        /// already matched that header, so it is non-null and long enough to cut.
        /// </summary>
        private static TestResult PatGuardTestParser(object[,] cells, int rowNum, int colNum)
        {
            var headerVal = cells[0, colNum].ToString().Trim();
            var descriptionVal = headerVal.Substring(0, headerVal.Length - " Value".Length);

            return PatGuardTestParserHelper(cells, rowNum, colNum, descriptionVal);
        }

        /// <summary>
        /// User tests carry their own name in the first cell of the group, so value, unit and
        /// result start one column to the right.
        /// </summary>
        private static TestResult PatGuardUserTestParser(object[,] cells, int rowNum, int colNum)
        {
            return PatGuardTestParserHelper(cells, rowNum, colNum + 1, cells[rowNum, colNum]?.ToString().Trim());
        }

        /// <summary>
        /// Reads value, unit and result from three consecutive columns starting at colNum, and
        /// returns null when all three are blank. Otherwise the status is the result's first letter
        /// uppercased, so "Pass" gives P and "skip" gives S. A blank result beside a value or unit
        /// fails the check, because null or empty is not one of the four letters.
        /// </summary>
        private static TestResult PatGuardTestParserHelper(object[,] cells, int rowNum, int colNum, string descriptionVal)
        {
            var valueVal = cells[rowNum, colNum]?.ToString().Trim();
            var unitVal = cells[rowNum, colNum + 1]?.ToString().Trim();
            var resultVal = cells[rowNum, colNum + 2]?.ToString().Trim();

            if (string.IsNullOrWhiteSpace(valueVal) && string.IsNullOrWhiteSpace(unitVal) && string.IsNullOrWhiteSpace(resultVal))
                return null; //Empty row

            var statusId = string.IsNullOrEmpty(resultVal) ? resultVal : resultVal.Substring(0, 1).ToUpperInvariant();

            if (!new[] { "P", "F", "I", "S" }.Contains(statusId)) //Skip can be omitted
                throw new FriendlyException("Value {0} must start with P, F, I or S (for Pass, Fail, Ignore and Skip).", resultVal, LogLevel.Error);

            return new TestResult
            {
                Description = descriptionVal,
                Result = valueVal,
                Unit = unitVal,
                StatusId = statusId
            };
        }

        /// <summary>
        /// Finds or creates the client, site, location and asset for the row, using keys built from
        /// lowercased names joined with underscores, so names that differ only in case merge. An
        /// asset's fields come from the first row that creates it; later rows with the same key
        /// only add tests.
        /// </summary>
        private void AddToHierarchy(DataRow data)
        {
            var clientKey = data.ClientName.ToLower();
            var siteKey = data.ClientName.ToLower() + "_" + data.SiteName.ToLower();
            var locationKey = data.ClientName.ToLower() + "_" + data.SiteName.ToLower() + "_" + data.LocationName.ToLower();
            var assetKey = data.ClientName.ToLower() + "_" + data.SiteName.ToLower() + "_" + data.LocationName.ToLower() + "_" + data.AssetId.ToLower();
            var testKey = data.ClientName.ToLower() + "_" + data.SiteName.ToLower() + "_" + data.LocationName.ToLower() + "_" + data.AssetId.ToLower() + "_" + (!data.TestDate.HasValue ? "null" : data.TestDate.Value.ToOADate().ToString());

            if (!_clients.ContainsKey(clientKey))
            {
                var client = new Client();

                // A blank name leaves the entity's Name unset. All rows with a blank client share
                // the "" key and therefore one unnamed client.
                if (data.ClientName != "")
                {
                    client.Name = data.ClientName;
                }

                _clients.Add(clientKey, client);
            }

            if (!_sites.ContainsKey(siteKey))
            {
                var site = new Site();

                if (data.SiteName != "")
                {
                    site.Name = data.SiteName;
                }

                // Each new site is attached to its client through clientKey, which was ensured
                // just above. The same order means the location and asset lookups below always
                // find their parent.
                _clients[clientKey].Sites.Add(site);
                _sites.Add(siteKey, site);
            }

            if (!_locations.ContainsKey(locationKey))
            {
                var location = new Location();

                if (data.LocationName != "")
                {
                    location.Name = data.LocationName;
                }

                _sites[siteKey].Locations.Add(location);
                _locations.Add(locationKey, location);
            }

            if (!_assets.ContainsKey(assetKey))
            {
                // Built only for the first row of each asset key. Description falls back to the
                // Asset Id when blank. RetestPeriodUnitId is null unless RetestMonths is set,
                // while the visual unit is set when either month count is present. Custom fields
                // are stored as a JSON object, for example {"CF_COLOUR":"Red"}.
                var asset = new ImportAsset
                {
                    AssetId = data.AssetId,
                    Description = data.AssetDescription == "" ? data.AssetId : data.AssetDescription,
                    RetestPeriod = data.RetestMonths == null ? (int?)null : data.RetestMonths,
                    RetestPeriodUnitId = data.RetestMonths == null ? (int?)null : (int)data.RetestPeriod,
                    RetestPeriodVisual = data.RetestVisualMonths,
                    RetestPeriodVisualUnitId = data.RetestMonths == null && data.RetestVisualMonths == null ? (int?)null : (int)data.RetestPeriodVisual,
                    Make = (data.Make ?? "").Trim(),
                    Model = (data.Model ?? "").Trim(),
                    Notes = data.AssetNotes,
                    SerialNumber = data.SerialNumber,
                    CustomerAssetType = new CustomerAssetType { Name = data.AssetType },
                    AssetClass = new AssetClass { Description = data.AssetClass },
                    EndOfLifeDate = data.EndOfLifeDate,
                    CustomFieldValues = JsonConvert.SerializeObject(data.CustomFields),
                    OptionUpdateAsset = data.OptionUpdateAsset
                };

                _assets.Add(assetKey, asset);
                _locations[locationKey].Assets.Add(asset);
            }

            // Any test-related value, even a date alone, creates a test. A row with only asset
            // columns adds or reuses the asset without adding a test.
            if ((data.TestDate.HasValue || !string.IsNullOrWhiteSpace(data.TestName) || !string.IsNullOrWhiteSpace(data.TestTag) || !string.IsNullOrWhiteSpace(data.Instrument) || !string.IsNullOrWhiteSpace(data.InstrumentSerial) || !string.IsNullOrWhiteSpace(data.TestCategory) || !string.IsNullOrWhiteSpace(data.Standard) || !string.IsNullOrWhiteSpace(data.TestNotes) || !string.IsNullOrWhiteSpace(data.ProcedureRef) || !string.IsNullOrWhiteSpace(data.Person) || data.TestResults.Any()) || !string.IsNullOrWhiteSpace(data.PassFail))
            {
                // Repeats the PopulateModel check for the wider set of fields above, such as an
                // Instrument or Test Notes value given without a date.
                if (!data.TestDate.HasValue)
                    throw new FriendlyException("Test date cannot be blank where test data is provided.", LogLevel.Error);

                var test = new Test
                {
                    Date = data.TestDate.Value,
                    Name = data.TestName,
                    TestTag = data.TestTag,
                    InstrumentType = data.Instrument,
                    InstrumentSerial = data.InstrumentSerial,
                    TestCategory = data.TestCategory == null ? null : new TestCategory { Name = data.TestCategory },
                    Standard = data.Standard,
                    Notes = data.TestNotes,
                    ProcedureRef = data.ProcedureRef,
                    Person = data.Person
                };

                _assets[assetKey].Tests.Add(test);

                // Individual results are kept as they are, except that a visual status starting
                // with a capital F forces the "Visual" result, if there is one, to F. PassFail is
                // not used on this path.
                if (data.TestResults.Any())
                {
                    //We have a pass fail status for visual inspection only, we set test result accordingly
                    if (data.VisualPassFail?.StartsWith("F") == true)
                    {
                        //We set status of Visual inspection to failed so pass-fail status of entire test is failed
                        var visualInspection = data.TestResults.FirstOrDefault(r => r.Description == "Visual");

                        if (visualInspection != null)
                            visualInspection.StatusId = "F";
                    }

                    foreach (var t in data.TestResults)
                    {
                        test.TestResults.Add(t);
                    }
                }
                else
                {
                    if (data.VisualPassFail?.StartsWith("F") == true)
                        data.PassFail = data.VisualPassFail;

                    if (data.PassFail.Length > 0)
                        data.PassFail = data.PassFail.Substring(0, 1).ToUpper();

                    if (data.PassFail != @"P" && data.PassFail != @"F")
                        data.PassFail = "I";

                    test.TestResults.Add(new TestResult { Description = data.TestResultDesc, StatusId = data.PassFail });
                }
            }
        }

        /// <summary>
        /// A mutable struct that holds one row's values while PopulateModel reads its columns.
        /// AddToHierarchy receives a copy, so its changes to PassFail stay local, while the
        /// TestResults list and the CustomFields dictionary are shared references.
        /// </summary>
        private struct DataRow
        {
            public string ClientName;
            public string SiteName;
            public string LocationName;
            public string AssetId;
            public string AssetDescription;
            public string AssetClass;
            public string AssetType;
            public string Make;
            public string Model;
            public string SerialNumber;
            public string TestTag;
            public int? RetestMonths;
            public RetestPeriodUnitEnum RetestPeriod;
            public int? RetestVisualMonths;
            public RetestPeriodUnitEnum RetestPeriodVisual;
            public DateTime? TestDate;
            public string TestName;
            public string TestNotes;
            public string PassFail;
            public string VisualPassFail;
            public string TestResultDesc;
            public string AssetNotes;
            public string Instrument;
            public string InstrumentSerial;
            public string TestCategory;
            public string Standard;
            public string ProcedureRef;
            public string Person;
            public IList<TestResult> TestResults;
            public bool? OptionUpdateAsset;
            public DateTime? EndOfLifeDate;
            public string OldAssetId;
            public IDictionary<string, object> CustomFields;
        }
    }
}
