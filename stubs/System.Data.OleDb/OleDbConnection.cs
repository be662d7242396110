// Stand-in for System.Data.OleDb's OleDbConnection over the Access database engine (ACE OLEDB, Windows only):
// opens the SQLite file named by the connection string's Data Source, which holds the Access database's tables
// under the same names, and answers the schema collections the Access formats ask for.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : DbConnection
    {
        private string _connectionString;

        public OleDbConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        internal SQLiteConnection Inner { get; private set; }

        public override string ConnectionString { get => _connectionString; set => _connectionString = value; }

        public override string Database => "";

        public override string DataSource
            => new DbConnectionStringBuilder { ConnectionString = _connectionString }.TryGetValue("Data Source", out var path) ? (string)path : "";

        public override string ServerVersion => Inner?.ServerVersion;

        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;

        public override void Open()
        {
            Inner = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = DataSource, ReadOnly = true, FailIfMissing = true }.ConnectionString);
            Inner.Open();
            // Like the Access engine, refuse a file that is not a database when it is opened.
            Names("select name from sqlite_master");
        }

        public override void Close() => Inner?.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner?.Dispose();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new OleDbCommand(null, this);

        public override DataTable GetSchema(string collectionName) => GetSchema(collectionName, new string[0]);

        /// <summary>
        /// The "Tables" and "Columns" collections; the restrictions are catalog, schema, table name (and column name or table type).
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            var tableName = restrictionValues != null && restrictionValues.Length > 2 ? restrictionValues[2] : null;
            var tables = Names("select name from sqlite_master where type in ('table', 'view') and name not like 'sqlite%' order by name");
            tables.RemoveAll(t => tableName != null && t != tableName);

            var schema = new DataTable(collectionName);
            schema.Columns.Add("TABLE_NAME", typeof(string));
            switch (collectionName)
            {
                case "Tables":
                    schema.Columns.Add("TABLE_TYPE", typeof(string));
                    foreach (var table in tables)
                        schema.Rows.Add(table, "TABLE");
                    break;
                case "Columns":
                    schema.Columns.Add("COLUMN_NAME", typeof(string));
                    schema.Columns.Add("ORDINAL_POSITION", typeof(long));
                    // Access keeps a description with each field; SQLite has none.
                    schema.Columns.Add("DESCRIPTION", typeof(string));
                    foreach (var table in tables)
                    {
                        var columns = Names("select name from pragma_table_info(@p) order by cid", table);
                        for (int i = 0; i < columns.Count; i++)
                            schema.Rows.Add(table, columns[i], (long)i + 1, DBNull.Value);
                    }
                    break;
                default:
                    throw new NotSupportedException($"Schema collection {collectionName}.");
            }
            return schema;
        }

        private List<string> Names(string sql, string parameter = null)
        {
            using (var cmd = new SQLiteCommand(sql, Inner))
            {
                cmd.Parameters.AddWithValue("@p", parameter);
                using (var reader = cmd.ExecuteReader())
                {
                    var names = new List<string>();
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                    return names;
                }
            }
        }
    }
}
