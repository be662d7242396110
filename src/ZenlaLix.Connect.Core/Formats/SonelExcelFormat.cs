/*
 * Reads a PAT export worksheet from an Excel workbook into clients, sites, locations, assets and
 * tests. ParseStream sets ExcelDataReader to take its column names from the second row, loads the
 * sheet into a DataTable and passes it to Parse. Parse walks the rows in order and derives site
 * and location from the slash-separated "Localization" path. It files each test through
 * HierarchyHelper and then fills asset details and results using the GetRowValue, ParseStatusId
 * and AddInfoTestResult helpers. Any failure stops the read and is rethrown with the 1-based
 * data-row number.
 */
using ExcelDataReader;
using NLog;
using ZenlaLix.Connect.Core.Formats.Shared;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using LogLevel = ZenlaLix.Dal.Exceptions.LogLevel;

namespace ZenlaLix.Connect.Core.Formats
{
    public class SonelExcelFormat : IFileFormat
    {
        /// <summary>
        /// A single static NLog logger shared by all instances; it records the start and end of a
        /// read and any hierarchy mismatches.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public const string DefaultHierarchyNodeName = "Default";

        public string Fingerprint => nameof(SonelExcelFormat);
        public string FileExtension => "xls";

        /// <summary>
        /// The format has no options, so this only checks that the fingerprint equals the class
        /// name and changes no state.
        /// </summary>
        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            logger.Info("Begin read.");
            ExcelDataSetConfiguration config = new ExcelDataSetConfiguration()
            {
                ConfigureDataTable = _ => new ExcelDataTableConfiguration()
                {
                    UseHeaderRow = true,
                    ReadHeaderRow = rowReader =>
                    {
                        // Reading one row here throws away the sheet's first row, so the row after
                        // it supplies the DataTable column names.
                        rowReader.Read(); // skip 1 row
                    }
                }
            };
            // The rows are taken from the worksheet named "PAT Export".
            DataTable table = SharedExcel.GetDataTableFromXlsSheet(stream, "PAT Export", config);
            List<Client> clients = Parse(table);
            logger.Info("Finish read.");
            return new PatDataset(clients);
        }

        private List<Client> Parse(DataTable table)
        {
            List<Client> clients = new List<Client>();

            // configure date time parser with date formats. invariant culture throws exception if it gets a reversed date.
            DateTimeParserHelper dateHelper = new DateTimeParserHelper(new List<string>() { "dd/MM/yyyy" }, DateTimeStyles.None);

            // Set to -1 before the loop and reported as i + 1 in the catch, so the first data row
            // is "row 1". That count excludes the two rows consumed as title and header.
            int i = -1; // start loop and set loop start for exception handling
            try
            {
                for (i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    // add test
                    Test test = new Test()
                    {
                        Date = dateHelper.Parse((string)row["Test date"], true),
                    };

                    // determine location
                    string[] locationParts = ((string)row["Localization"]).Split('/');
                    // Direct string casts make this column and the other cast columns mandatory
                    // text. An empty cell arrives as DBNull and a non-text cell has another type,
                    // and both fail the cast, which aborts the read with the row number.
                    string assetId = (string)row["ID"];

                    // A mismatched root or leaf is only logged as a warning. The row is still
                    // imported, with Client ID and ID taking precedence over the path.
                    if ((string)row["Client ID"] != locationParts[0])
                    {
                        string msg = $@"Root of localisation does not match Client ID. Client ID is ""{row["Client ID"]}"". Localisation is ""{row["Localization"]}""";
                        logger.Warn(msg);
                    }

                    if (assetId != locationParts[locationParts.Length - 1])
                    {
                        string msg = $@"Leaf of localisation does not match Asset ID. Asset ID is ""{assetId}"". Localisation is ""{row["Localization"]}""";
                        logger.Warn(msg);
                    }

                    // For "C1/SiteA/Floor1/Room2/A100", the five parts give site "SiteA" and
                    // location "Floor1 / Room2". "C1/A100" falls back to "Default" for both, and
                    // "C1/SiteA/A100" gives site "SiteA" with location "Default".
                    string siteName = locationParts.Length > 2 ? locationParts[1] : DefaultHierarchyNodeName;

                    string locationName = null;
                    if (locationParts.Length <= 3)
                        locationName = DefaultHierarchyNodeName;
                    else
                        locationName = string.Join(" / ", locationParts.Skip(2).Take(locationParts.Length - 3));

                    // The lines after this call read test.Asset, so they depend on
                    // AddTestToHierarchy having linked the test to its asset.
                    string assetDescription = (string)row["Name"];
                    string clientName = (string)row["Client name"];
                    HierarchyHelper.AddTestToHierarchy(clients, test, assetId, assetDescription, locationName, siteName, clientName);

                    // set extra fields
                    test.Asset.SerialNumber = GetRowValue(row, "Serial number");
                    // A missing manufacturer or model becomes an empty string, and Trim removes
                    // the leftover space; with both missing, Make is "".
                    test.Asset.Make = ((GetRowValue(row, "Manufacturer") ?? "") + " " + (GetRowValue(row, "Model") ?? "")).Trim();
                    // A class or cycle that is blank or not a whole number leaves the property at
                    // its existing value instead of failing the row.
                    if (byte.TryParse(GetRowValue(row, "Class"), out byte classVal))
                        test.Asset.ClassId = classVal;
                    // The retest unit is always months, whether or not a cycle value is present.
                    test.Asset.RetestPeriodUnitId = (int)RetestPeriodUnitEnum.Months;
                    if (int.TryParse(GetRowValue(row, "Cycle"), out int retestVal))
                        test.Asset.RetestPeriod = retestVal;
                    string yom = GetRowValue(row, "Year of manufacture");
                    string newDescription = "";
                    if (!string.IsNullOrWhiteSpace(yom)) newDescription = "Year of manufacture: " + yom;
                    // DBNull.ToString() gives an empty string, so blank description cells add only
                    // line breaks, and Trim removes them from the ends. With only "Description 2"
                    // set to X, Notes is just "X".
                    test.Asset.Notes = (newDescription + "\r\n" +
                        row["Description"]?.ToString() + "\r\n" +
                        row["Description 1"]?.ToString() + "\r\n" +
                        row["Description 2"]?.ToString() + "\r\n" +
                        row["Description 3"]?.ToString()).Trim();

                    test.InstrumentType = (string)row["Testing device"];
                    test.Person = (string)row["Inspector"];
                    // Both status columns must hold "Positive" or "Negative" in any letter case;
                    // anything else aborts the read through ParseStatusId.
                    test.TestResults.Add(new TestResult()
                    {
                        Description = "Visual",
                        StatusId = ParseStatusId(row, "Visual test")
                    });
                    test.TestResults.Add(new TestResult()
                    {
                        Description = "Overall result",
                        StatusId = ParseStatusId(row, "Verdict")
                    });

                    // test info
                    string[] infoColsToAdd = new[] {"Voltage", "Current", "Power", "RISO",
                            "ISUB", "IT", "P", "RPE", "IPE", "IDELTA",
                            "HV", "IClamp", "IEC", "IEC_Complete",
                            "RCD", "RCDIEC",
                            "UP", "UR", "RISO_LNPE", "RISO_LNS", "RISO_PES", "IL",
                        "IP"};
                    // Every listed column must exist in the sheet, because the DataRow indexer
                    // throws on an unknown column name. Only non-blank cells produce a result.
                    foreach (string colName in infoColsToAdd)
                        AddInfoTestResult(test, row, colName);
                }

                return clients;
            }
            catch (Exception ex)
            {
                // Every error, including the friendly validation errors raised inside the loop, is
                // wrapped with the data-row number and ends the read.
                throw new FriendlyException("There was a problem in row {0}.", i + 1, ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Adds an info ("I") result only when the cell is non-blank, using the column name as the
        /// description unless desc is supplied.
        /// </summary>
        private void AddInfoTestResult(Test test, DataRow row, string colName, string desc = null)
        {
            string result = GetRowValue(row, colName);
            if (!string.IsNullOrWhiteSpace(result))
            {
                test.TestResults.Add(new TestResult()
                {
                    Description = desc ?? colName,
                    Result = result,
                    StatusId = "I" // info
                });
            }
        }

        /// <summary>
        /// Turns an empty cell (DBNull) into null, so callers can test optional columns with null
        /// checks; a non-null cell must still be a string to pass the cast.
        /// </summary>
        private string GetRowValue(DataRow row, string columnName)
        {
            var rowValue = row[columnName];
            if (Convert.IsDBNull(rowValue)) return null;
            return (string)rowValue;
        }

        /// <summary>
        /// Maps the cell text case-insensitively, so "POSITIVE" gives "P" and "negative" gives "F".
        /// Any other text, including an empty string, throws a warning-level FriendlyException
        /// naming the column and value.
        /// </summary>
        private string ParseStatusId(DataRow row, string colName)
        {
            string result = (string)row[colName];
            switch (result.ToUpperInvariant())
            {
                case "POSITIVE":
                    return "P";
                case "NEGATIVE":
                    return "F";
                default:
                    throw new FriendlyException(@"Value of column ""{0}"" must be ""Positive"" or ""Negative"" but is ""{1}"".", colName, result, LogLevel.Warn);
            }
        }
    }
}
