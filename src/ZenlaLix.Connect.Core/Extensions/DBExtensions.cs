/*
 * Runs SQL text through a freshly created command on the connection, handing rows to a callback,
 * yielding them lazily through a projection, or executing without results; the reader getters turn
 * DBNull into null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace ZenlaLix.Connect.Core.Extensions
{
    public static class DBExtensions
    {
        public static void EachTableRow(this DbConnection conn, string tableName, Action<DbDataReader> rowAction)
            => conn.EachResultRow($"select * from {tableName}", rowAction);

        public static void EachResultRow(this DbConnection conn, string query, Action<DbDataReader> rowAction)
        {
            using var cmd = conn.CreateCommand();
            
            cmd.CommandText = query;
            // The reader is disposed when the loop ends, so the callback must not keep it.
            using var reader = cmd.ExecuteReader();

            while (reader.Read())
                rowAction(reader);
        }

        public static void ExecuteNonQuery(this DbConnection con, string sql, params DbParameter[] parameters)
        {
            using var cmd = con.CreateCommand();
            
            cmd.CommandText = sql;
            cmd.Parameters.AddRange(parameters);
            cmd.ExecuteNonQuery();
        }

        public static IEnumerable<T> Select<T>(this DbConnection conn, string query, Func<IDataReader, T> projection)
        {
            // As an iterator, nothing runs until enumeration starts, and the command and reader
            // stay open until it finishes or is disposed, so the connection must stay open that
            // long.
            using var cmd = conn.CreateCommand();
            cmd.CommandText = query;
            using var reader = cmd.ExecuteReader();
            
            while (reader.Read())
                yield return projection(reader);
        }

        public static string GetNullableString(this IDataReader reader, string name)
            => reader[name] == DBNull.Value ? null : (string)reader[name];

        public static string GetNullableString(this IDataReader reader, int ordinal)
            => reader[ordinal] == DBNull.Value ? null : (string)reader[ordinal];

        public static T? GetNullable<T>(this IDataReader reader, string name) where T : struct
            => reader[name] != DBNull.Value ? (T?)reader[name] : null;

        public static T? GetNullable<T>(this IDataReader reader, int ordinal) where T : struct
            => reader[ordinal] != DBNull.Value ? (T?)reader[ordinal] : null;
    }
}
