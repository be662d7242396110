// Stand-in for System.Data.OleDb's OleDbDataReader over the Access database engine (Windows only): reads SQLite's
// rows as Access gives them: a field name found in more than one table of the query is named "alias.Field",
// names are matched in any case, and integer fields come back at the size of the Access type declared.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : DbDataReader
    {
        // A table after FROM, JOIN or an opening parenthesis, with its alias if one follows.
        private static readonly Regex TableReference = new Regex(
            @"(?:\bFROM|\bJOIN|\()\s*(?:\[(?<table>[^\]]+)\]|(?<table>\w+))(?:\s+(?:AS\s+)?(?!(?:ON|LEFT|RIGHT|INNER|OUTER|JOIN|WHERE|ORDER|GROUP)\b)(?<alias>\w+))?",
            RegexOptions.IgnoreCase);

        private readonly SQLiteDataReader _inner;
        private readonly string[] _names;

        internal OleDbDataReader(SQLiteDataReader inner, string sql)
        {
            _inner = inner;
            var aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in TableReference.Matches(sql))
                aliases[m.Groups["table"].Value] = m.Groups["alias"].Success ? m.Groups["alias"].Value : m.Groups["table"].Value;

            var plain = Enumerable.Range(0, inner.FieldCount).Select(inner.GetName).ToArray();
            _names = plain.Select((name, i) =>
                plain.Count(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) > 1 && aliases.TryGetValue(inner.GetTableName(i) ?? "", out var alias)
                    ? alias + "." + name
                    : name).ToArray();
        }

        public override int FieldCount => _names.Length;
        public override int Depth => _inner.Depth;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => _inner.Read();
        public override bool NextResult() => _inner.NextResult();
        public override void Close() => _inner.Close();

        public override string GetName(int ordinal) => _names[ordinal];

        public override int GetOrdinal(string name)
        {
            var ordinal = Array.IndexOf(_names, name);
            if (ordinal < 0)
                ordinal = Array.FindIndex(_names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
                throw new IndexOutOfRangeException(name);
            return ordinal;
        }

        /// <summary>
        /// This gives SQLite's declared column type, such as INTEGER, whereas OleDbDataReader gives
        /// OLE DB type names such as DBTYPE_I4.
        /// </summary>
        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);

        public override Type GetFieldType(int ordinal)
        {
            var type = _inner.GetFieldType(ordinal);
            if (type != typeof(long))
                return type;
            var declared = _inner.GetDataTypeName(ordinal).ToUpperInvariant();
            // Access: INTEGER and LONG are 32 bits, SHORT and SMALLINT 16, BYTE 8, BIGINT 64.
            return declared.StartsWith("BIGINT") ? typeof(long)
                : declared.StartsWith("SHORT") || declared.StartsWith("SMALLINT") ? typeof(short)
                : declared.StartsWith("BYTE") ? typeof(byte)
                : typeof(int);
        }

        public override object GetValue(int ordinal)
        {
            var value = _inner.GetValue(ordinal);
            return value is long ? Convert.ChangeType(value, GetFieldType(ordinal)) : value;
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);

        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);
        public override byte GetByte(int ordinal) => (byte)GetValue(ordinal);
        public override char GetChar(int ordinal) => (char)GetValue(ordinal);
        public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);
        public override decimal GetDecimal(int ordinal) => (decimal)GetValue(ordinal);
        public override double GetDouble(int ordinal) => (double)GetValue(ordinal);
        public override float GetFloat(int ordinal) => (float)GetValue(ordinal);
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => (short)GetValue(ordinal);
        public override int GetInt32(int ordinal) => (int)GetValue(ordinal);
        public override long GetInt64(int ordinal) => (long)GetValue(ordinal);
        public override string GetString(int ordinal) => (string)GetValue(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
            => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
            => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        /// <summary>
        /// This stub's schema table has only the name, ordinal and type columns, while
        /// OleDbDataReader's also carries columns such as ColumnSize, AllowDBNull and IsKey.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            var schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("DataType", typeof(Type));
            for (int i = 0; i < FieldCount; i++)
                schema.Rows.Add(_names[i], i, GetFieldType(i));
            return schema;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
