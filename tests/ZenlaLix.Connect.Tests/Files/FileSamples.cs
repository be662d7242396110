/*
 * Helpers shared by the format tests. They build input files in memory: an xlsx through EPPlus, a
 * BIFF2 xls written record by record, and a SQLite database. They then hand those bytes to the
 * fingerprinted parser and flatten the parsed dataset into short strings for assertions. Only the
 * temporary database touches disk, and it is deleted before AccessDatabase returns.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using OfficeOpenXml;
using ZenlaLix.Connect.Tests.Misc;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Tests.Files
{
    /// <summary>
    /// Reads sample files the way the program does (format from its fingerprint, then ParseStream) and describes the result.
    /// </summary>
    internal static class FileSamples
    {
        /// <summary>
        /// Wraps the bytes in a fresh MemoryStream, so each parse starts at position zero.
        /// </summary>
        public static PatDataset Parse(string fingerprint, byte[] file) => MiscSamples.ParseWithFingerprint(fingerprint, new MemoryStream(file));

        /// <summary>
        /// Encoding.UTF8.GetBytes writes no byte order mark, so the text's first byte is its first
        /// character.
        /// </summary>
        public static PatDataset Parse(string fingerprint, string text) => Parse(fingerprint, Encoding.UTF8.GetBytes(text));

        public static string[] Paths(PatDataset data) => MiscSamples.Paths(data);

        /// <summary>
        /// Single throws when no asset, or more than one, has the id, so a missing or duplicated
        /// asset fails the test at this call.
        /// </summary>
        public static Asset Asset(PatDataset data, string assetId) => MiscSamples.Assets(data).Single(a => a.AssetId == assetId);

        /// <summary>"description|make|serial|class|retest|notes".</summary>
        public static string Summary(Asset a) => $"{a.Description}|{a.Make}|{a.SerialNumber}|{a.ClassId}|{Retest(a)}|{a.Notes}";

        /// <summary>"date name: description=result unit:status; ...".</summary>
        public static string Summary(Test test)
            => $"{test.Date:yyyy-MM-dd HH:mm} {test.Name}: " + string.Join("; ", test.TestResults.Select(r => $"{r.Description}={r.Result}{(string.IsNullOrEmpty(r.Unit) ? "" : " " + r.Unit)}:{r.StatusId}"));

        /// <summary>The retest periods as "period unit / visual period unit".</summary>
        public static string Retest(Asset asset)
            => $"{asset.RetestPeriod} {Unit(asset.RetestPeriodUnitId)}".Trim() + (asset.RetestPeriodVisual == null ? "" : $" / {asset.RetestPeriodVisual} {Unit(asset.RetestPeriodVisualUnitId)}");

        /// <summary>
        /// Maps a unit id to the word used in summaries. A null unit gives '', so an unset period
        /// prints blank, and an id outside the three named cases prints its enum name.
        /// </summary>
        private static string Unit(int? id) => id switch
        {
            null => "",
            (int)RetestPeriodUnitEnum.Months => "months",
            (int)RetestPeriodUnitEnum.Weeks => "weeks",
            (int)RetestPeriodUnitEnum.Days => "days",
            _ => ((RetestPeriodUnitEnum)id).ToString(),
        };

        /// <summary>A SQLite file holding an Access database's tables, as the OleDb stand-in reads it.</summary>
        public static byte[] AccessDatabase(params string[] statements)
        {
            // GetTempFileName creates an empty file, which SQLite opens as a new database.
            var path = Path.GetTempFileName();
            try
            {
                // Pooling is off so that closing the connection releases the file before it is
                // read and deleted.
                using (var connection = new SQLiteConnection($"Data Source={path};Pooling=False"))
                {
                    connection.Open();
                    foreach (var sql in statements)
                        using (var command = new SQLiteCommand(sql, connection))
                            command.ExecuteNonQuery();
                }
                // The file is read only after the using block has closed the connection, so every
                // statement is already in it.
                return System.IO.File.ReadAllBytes(path);
            }
            finally
            {
                // Runs even if a statement throws, so no temporary file is left behind.
                System.IO.File.Delete(path);
            }
        }

        /// <summary>An xlsx workbook of the sheets given, each a list of rows from A1 (null leaves a cell empty).</summary>
        public static byte[] Xlsx(params (string Name, object[][] Rows)[] sheets)
        {
            using (var package = new ExcelPackage())
            {
                foreach (var (name, rows) in sheets)
                {
                    var sheet = package.Workbook.Worksheets.Add(name);
                    // EPPlus cells are 1-based, so row r, column c of the array lands at r + 1, c
                    // + 1.
                    for (int r = 0; r < rows.Length; r++)
                        for (int c = 0; c < rows[r].Length; c++)
                        {
                            sheet.Cells[r + 1, c + 1].Value = rows[r][c];
                            // Gives date cells a date number format, so a reader sees a date
                            // rather than a bare number.
                            if (rows[r][c] is DateTime)
                                sheet.Cells[r + 1, c + 1].Style.Numberformat.Format = "m/d/yy h:mm";
                        }
                }
                return package.GetAsByteArray();
            }
        }

        /// <summary>A one-sheet xls file in Excel 2's record format (BIFF2), holding text, number and date cells.</summary>
        public static byte[] Xls(params object[][] rows)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Writes one record: a 16-bit id, a 16-bit payload length, then the payload, all
            // little-endian as BinaryWriter writes them.
            void Record(int id, params byte[][] parts)
            {
                var data = parts.SelectMany(p => p).ToArray();
                writer.Write((ushort)id);
                writer.Write((ushort)data.Length);
                writer.Write(data);
            }
            // Writes a one-byte length, then ASCII bytes. The cast keeps only the low eight bits
            // of the length, so text must stay under 256 characters.
            byte[] Text(string text) => new[] { (byte)text.Length }.Concat(Encoding.ASCII.GetBytes(text)).ToArray();

            Record(0x09, new byte[] { 2, 0, 0x10, 0 });          // BOF of a worksheet
            Record(0x1E, Text("General"));                        // FORMAT 0
            Record(0x1E, Text("d/m/yyyy"));                       // FORMAT 1
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // The cell address as a 16-bit row followed by a 16-bit column, both 0-based.
                    var cell = BitConverter.GetBytes((ushort)r).Concat(BitConverter.GetBytes((ushort)c)).ToArray();
                    // Nulls, booleans and any other type match no case and write no record, so
                    // those cells stay empty.
                    switch (rows[r][c])
                    {
                        case string text: Record(0x04, cell, new byte[3], Text(text)); break;                                       // LABEL
                        case double number: Record(0x03, cell, new byte[3], BitConverter.GetBytes(number)); break;                 // NUMBER
                        // A date is a NUMBER record holding its OLE Automation value. Its middle
                        // attribute byte is 1, pointing it at the d/m/yyyy FORMAT record.
                        case DateTime date: Record(0x03, cell, new byte[] { 0, 1, 0 }, BitConverter.GetBytes(date.ToOADate())); break;
                    }
                }
            // The EOF record has no payload, so only its id and a zero length are written.
            Record(0x0A);                                         // EOF
            return stream.ToArray();
        }
    }
}
