// Stand-in for System.Data.OleDb's OleDbCommand over the Access database engine (Windows only): runs the Access
// SQL with SQLite, once the Access dialect's bits that SQLite reads otherwise are translated.
using System.Data.Common;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : DbCommand
    {
        // Access takes these SQLite keywords unquoted as field names; brackets and string literals are passed over.
        private static readonly Regex AccessSql = new Regex(@"\[[^\]]*\]|'(?:[^']|'')*'|\b(?<word>Default|Group)\b(?!\s+BY\b)", RegexOptions.IgnoreCase);

        private readonly SQLiteCommand _inner = new SQLiteCommand();
        private OleDbConnection _connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            _connection = connection;
        }

        public override string CommandText { get; set; }

        /// <summary>
        /// This stub only stores the timeout and never passes it to SQLite, so it defaults to 0,
        /// while OleDbCommand defaults to 30 seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get => _connection; set => _connection = (OleDbConnection)value; }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() => _inner.Cancel();

        /// <summary>
        /// The body is empty in this stub, whereas OleDbCommand creates a prepared version of the
        /// command on the data source.
        /// </summary>
        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public new OleDbDataReader ExecuteReader() => (OleDbDataReader)ExecuteDbDataReader(CommandBehavior.Default);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
            => new OleDbDataReader(Sqlite().ExecuteReader(behavior), CommandText);

        public override int ExecuteNonQuery() => Sqlite().ExecuteNonQuery();

        public override object ExecuteScalar() => Sqlite().ExecuteScalar();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }

        private SQLiteCommand Sqlite()
        {
            _inner.Connection = _connection.Inner;
            _inner.CommandText = AccessSql.Replace(CommandText, m => m.Groups["word"].Success ? $"[{m.Value}]" : m.Value);
            return _inner;
        }
    }
}
