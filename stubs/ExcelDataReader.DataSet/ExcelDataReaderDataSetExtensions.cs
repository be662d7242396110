// Stand-in for the ExcelDataReader.DataSet package (not served): the AsDataSet extension and its
// configuration classes, as the formats call them, reading through ExcelDataReader's own reader.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        /// <summary>Gives the configuration of each sheet's table.</summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        /// <summary>Takes the first row read as the column names.</summary>
        public bool UseHeaderRow { get; set; }

        /// <summary>Called before the header row is read, e.g. to skip rows above it.</summary>
        public Action<IExcelDataReader> ReadHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>Reads every sheet into a table of the same name.</summary>
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            do
            {
                var tableConfig = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                dataSet.Tables.Add(ReadTable(reader, tableConfig));
            } while (reader.NextResult());
            return dataSet;
        }

        private static DataTable ReadTable(IExcelDataReader reader, ExcelDataTableConfiguration config)
        {
            var table = new DataTable(reader.Name);
            tableColumnsFor(reader.FieldCount);

            if (config.UseHeaderRow)
            {
                config.ReadHeaderRow?.Invoke(reader);
                if (!reader.Read()) return table;
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // An empty name stays Column<i>; a repeated one gets _1, _2 ...
                    var name = Convert.ToString(reader.GetValue(i));
                    var unique = name;
                    for (int n = 1; table.Columns.Contains(unique); n++)
                        unique = name + "_" + n;
                    if (!string.IsNullOrEmpty(name))
                        table.Columns[i].ColumnName = unique;
                }
            }

            // Empty rows are kept only where a row with data follows them.
            var emptyRows = 0;
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                for (int i = 0; i < values.Length; i++)
                    values[i] = reader.GetValue(i) ?? DBNull.Value;
                if (Array.TrueForAll(values, v => v == DBNull.Value))
                {
                    emptyRows++;
                    continue;
                }
                for (; emptyRows > 0; emptyRows--)
                    table.Rows.Add(table.NewRow());
                table.Rows.Add(values);
            }
            return table;

            void tableColumnsFor(int count)
            {
                for (int i = 0; i < count; i++)
                    table.Columns.Add("Column" + i, typeof(object));
            }
        }
    }
}
