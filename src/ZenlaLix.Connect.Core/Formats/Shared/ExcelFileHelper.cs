/*
 * Provides CSV field escaping and two ways of reading Excel data. ConvertToCsv loads the first
 * sheet of an .xls or .xlsx stream with ExcelDataReader, takes the first row as column names, and
 * writes the sheet as UTF-8 CSV with chosen date columns in one fixed format. SharedExcel picks a
 * single worksheet, either the only one or the one named in a caller's list, and returns its used
 * cells as a 2D array through OfficeOpenXml, or returns a DataTable through ExcelDataReader.
 */
using CsvHelper;
using ExcelDataReader;
using NLog;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System;
using OfficeOpenXml;
using LogLevel = ZenlaLix.Dal.Exceptions.LogLevel;

namespace ZenlaLix.Connect.Core.Formats.Shared
{
    public static class ExcelFileHelper
    {
        public static string EscapeQuotes(this string self)
            =>  self?.Replace("\"", "\"\"") ?? "";

        public static string Surround(this string self, string before, string after)
            => before + self + after;

        public static string Quoted(this string self, string quotes = "\"")
            => self.Surround(quotes, quotes);

        public static string QuotedCSVFieldIfNecessary(this string self)
        {
            // Only a double quote, a line feed or a comma triggers quoting.
            if (self == null)
                return "";
            else if (self.Contains('"') || self.Contains("\n") || self.Contains(','))
            {
                return self.Quoted();
            }
            return self;
        }

        public static string ToCsvField(this string self)
            => self.EscapeQuotes().QuotedCSVFieldIfNecessary();

        public static string ToCsvRow(this IEnumerable<string> self)
            => string.Join(",", self.Select(ToCsvField));

        public static void ConvertToCsv(Stream sourceStream, Stream targetStream, bool isXls, List<string> dateCols = null)
        {
            // Makes legacy code pages available, which ExcelDataReader needs to decode text in
            // .xls files.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            IExcelDataReader excelReader = null;

            if (isXls)
                excelReader = ExcelReaderFactory.CreateBinaryReader(sourceStream);
            else
                excelReader = ExcelReaderFactory.CreateOpenXmlReader(sourceStream);

            //This uses the first row of the spreadsheet as column headers.
            //If you instead prefer to refer to columns by A B C,
            //then remove the UseHeaderRow line.
            DataSet result;
            using (excelReader)
                result = excelReader.AsDataSet(new ExcelDataSetConfiguration()
                {
                    ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration()
                    {
                        UseHeaderRow = true
                    }
                });

            //Take the first workbook if there are several: result.Tables[0]
            var stringBuilder = new StringBuilder();

            // Row index for the loop below; the header row comes from the column names, which
            // UseHeaderRow took from the sheet's first row, and is escaped like the data cells.
            int i = 0;
            //build header first
            stringBuilder.AppendLine(
                result.Tables[0].Columns.OfType<object>().Select(c => c.ToString()).ToCsvRow()
            );
            while (i < result.Tables[0].Rows.Count)
            {
                var fields = new List<string>();

                for (var j = 0; j < result.Tables[0].Columns.Count; j++)
                {
                    // Empty cells come through as DBNull and become empty fields.
                    if (result.Tables[0].Rows[i].IsNull(j))
                    {
                        fields.Add(string.Empty);
                    }
                    else
                    {
                        var col = result.Tables[0].Columns[j];
                        // Date columns are matched against the caller's names ignoring case; a
                        // DateTime cell there is written as year-month-day with 24-hour time and
                        // seconds, and continue skips the generic add below so the cell is not
                        // written twice.
                        if (dateCols != null && dateCols.Count > 0 && dateCols.Any(m => m.ToLowerInvariant() == col.ColumnName.ToLowerInvariant()))
                        {
                            if (result.Tables[0].Rows[i][j] is DateTime dt)
                            {
                                fields.Add(dt.ToString("yyyy-MM-dd HH:mm:ss").ToCsvField());
                                continue;
                            }
                            // A non-date value in a date column is logged and then written as
                            // plain text.
                            LogManager.GetCurrentClassLogger().Warn("Expecting value {0} in column {1} to be date", result.Tables[0].Rows[i][j], col.ColumnName);
                        }
                        // Other cells use their own ToString, so number and date text follows the
                        // current culture.
                        fields.Add(result.Tables[0].Rows[i][j].ToString().ToCsvField());
                    }
                }
                ++i;
                stringBuilder.AppendLine(string.Join(",", fields));
                
            }
            // leaveOpen is true, so closing the writer flushes the CSV but leaves targetStream
            // open for the caller.
            using var streamWriter = new StreamWriter(targetStream, Encoding.UTF8, 512, true);
            streamWriter.Write(stringBuilder.ToString());
            streamWriter.Close();
        }
    }

    public static class SharedExcel
    {
        /// <summary>
        /// Read cells from the first sheet in an imported Excel file.
        /// </summary>
        /// <param name="file">.xslx or .xlsm file</param>
        /// <param name="worksheetNames">List of worksheet names in item
        ///     precedence order. When null, a workbook with only a single
        ///     worksheet is accepted.</param>
        /// <returns>A rectangular (2D) collection of values as decorded from
        /// the Excel format</returns>
        public static object[,] GetCellsFromXlsxSheet(FileInfo file, string[] worksheetNames = null)
        {
            // Checked first so that a missing file is reported as a FriendlyException.
            if (!System.IO.File.Exists(file.FullName))
                throw new FriendlyException("File not found.", LogLevel.Error);

            using var xlPackage = new ExcelPackage(file);

            return GetCellsFromXlsxSheet(xlPackage, worksheetNames);
        }

        public static object[,] GetCellsFromXlsxSheet(Stream stream, string[] worksheetNames = null)
        {
            using var package = new ExcelPackage(stream);

            return GetCellsFromXlsxSheet(package, worksheetNames);
        }

        public static object[,] GetCellsFromXlsxSheet(ExcelPackage package, string[] worksheetNames)
        {
            // Null names become an empty list; a lone worksheet is used whatever its name, so the
            // names only matter when there are several sheets.
            worksheetNames ??= new string[0];
            if (package.Workbook.Worksheets.Count == 0)
                throw new FriendlyException("No worksheets found in imported Excel file.", LogLevel.Error);

            ExcelWorksheet worksheet;
            if (package.Workbook.Worksheets.Count == 1)
                worksheet = package.Workbook.Worksheets.Single();
            else
            {
                var worksheets = package.Workbook.Worksheets
                    .Where(w => worksheetNames.Contains(w.Name));

                // Zero matches and several matches both fail; with sheets Assets and Notes and
                // names {Assets, Data}, only Assets matches and is used.
                if (worksheets.Count() != 1)
                {
                    // Joined so that the message's surrounding quotes give "A", "B" for names A
                    // and B.
                    var wsString = string.Join("\", \"", worksheetNames);
                    throw new FriendlyException("When the Excel workbook contains more than one worksheet, there must be exactly one with any of the following names: \"{0}\".", wsString, LogLevel.Error);
                }

                worksheet = worksheets.Single();
            }

            // A sheet with no cells has no Dimension and yields a 0×0 array.
            if (worksheet.Dimension == null)
                return new object[0, 0];
            // Reads the used range by its address, so index [0,0] is that range's top-left cell,
            // not A1 when the data starts at B2; a single-cell range returns a bare value, which
            // is wrapped into a 1×1 array.
            var value = worksheet.Cells[worksheet.Dimension.ToString()].Value;
            return value as object[,] ?? new object[,] { { value } };
        }

        /// <summary>
        /// Read cells from the first sheet in an imported Excel file.
        /// </summary>
        /// <param name="stream">.xls file</param>
        /// <param name="worksheetName">Name of the worksheet containing the
        ///     data to import when renamed or the file has multiple sheets</param>
        /// <returns>A rectangular (2D) collection of values as decorded from
        /// the Excel format</returns>
        public static DataTable GetDataTableFromXlsSheet(Stream stream, string worksheetName, ExcelDataSetConfiguration dataSetConfig)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            DataSet dataSet;
            // CreateReader detects the file type from the stream, and the reader is disposed once
            // the DataSet is built.
            using (IExcelDataReader excelReader = ExcelReaderFactory.CreateReader(stream))
                dataSet = excelReader.AsDataSet(dataSetConfig);

            if (dataSet.Tables.Count == 0)
                throw new FriendlyException("No worksheets found in imported Excel file.", LogLevel.Error);

            // A lone table is returned whatever its name, and worksheetName is ignored.
            if (dataSet.Tables.Count == 1)
                return dataSet.Tables[0];

            // Looked up by name; a missing name yields null, which leads to the error below.
            var dataTable = dataSet.Tables[worksheetName];
            if (dataTable == null)
                throw new FriendlyException("When the Excel workbook contains more than one worksheet, the worksheet to be imported must be named \"{0}\".", worksheetName, LogLevel.Error);

            return dataTable;
        }
    }
}
