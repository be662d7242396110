/*
 * Extension methods that shadow Dapper's Query, Execute, QueryFirst, QueryFirstOrDefault,
 * ExecuteScalar and QueryMultiple. Each forwards to Dapper, times the call, logs a KPI warning
 * when it ran longer than 750 ms, and logs then rethrows any SqlException together with the
 * command text and parameters. Calls on a connection bind here rather than to Dapper where this
 * namespace is imported and Dapper's is not. Both log paths format their text with
 * BuildLogMessage, and slow-query warnings name the calling method through
 * SqlMonitorInterceptor.GetContextFromStackTrace.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Dapper;
using Humanizer;
using NLog;

namespace ZenlaLix.Dal.Infrastructure
{
	public static class SqlMapper
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Strict greater-than test: 751 ms logs a warning, 750 ms does not.
		/// </summary>
		private static readonly int sqlWarningThresholdMs = 750;

		public static IEnumerable<T> Query<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, bool buffered = true, int? commandTimeout = null, CommandType? commandType = null)
		{
			try
			{
				var stopwatch = Stopwatch.StartNew();
				// With buffered false Dapper returns rows lazily, so the time measured excludes
				// the work done as the caller enumerates.
				var results = Dapper.SqlMapper.Query<T>(cnn, sql, param, transaction, buffered, commandTimeout, commandType);
				LogIfSlow(sql, param, stopwatch);
				return results;
			}
			catch (SqlException e)
			{
				LogError(sql, param, e);
				throw;
			}
		}

		public static int Execute(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
		{
			// Collects server info messages, such as PRINT output, raised while the command runs;
			// they appear only in the slow-query warning.
			var messages = new StringBuilder();
			var sqlConnection = cnn as SqlConnection;
			SqlInfoMessageEventHandler infoMessageDelegate = (sender, e) => {
				foreach (SqlError error in e.Errors)
				{
					messages.AppendLine(error.Message);
				}
			};

			try
			{
				var stopwatch = Stopwatch.StartNew();
				if (sqlConnection != null)
				{
					// Only SqlConnection exposes InfoMessage; other connection types run without
					// message capture.
					sqlConnection.InfoMessage += infoMessageDelegate;
				}
				var results = Dapper.SqlMapper.Execute(cnn, sql, param, transaction, commandTimeout, commandType);
				LogIfSlow(sql, param, stopwatch, messages.ToString());
				return results;
			}
			catch (SqlException e)
			{
				LogError(sql, param, e);
				throw;
			}
			finally
			{
				if (sqlConnection != null)
				{
					// Detaching in finally keeps handlers from piling up on a connection reused
					// across calls.
					sqlConnection.InfoMessage -= infoMessageDelegate;
				}
			}
		}

		public static T QueryFirst<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
		{
			try
			{
				var stopwatch = Stopwatch.StartNew();
				var results = Dapper.SqlMapper.QueryFirst<T>(cnn, sql, param, transaction, commandTimeout, commandType);
				LogIfSlow(sql, param, stopwatch);
				return results;
			}
			catch (SqlException e)
			{
				LogError(sql, param, e);
				throw;
			}
		}

		public static T QueryFirstOrDefault<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
		{
			try
			{
				var stopwatch = Stopwatch.StartNew();
				var results = Dapper.SqlMapper.QueryFirstOrDefault<T>(cnn, sql, param, transaction, commandTimeout, commandType);
				LogIfSlow(sql, param, stopwatch);
				return results;
			}
			catch (SqlException e)
			{
				LogError(sql, param, e);
				throw;
			}
		}

		public static T ExecuteScalar<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
		{
			try
			{
				var stopwatch = Stopwatch.StartNew();
				var results = Dapper.SqlMapper.ExecuteScalar<T>(cnn, sql, param, transaction, commandTimeout, commandType);
				LogIfSlow(sql, param, stopwatch);
				return results;
			}
			catch (SqlException e)
			{
				LogError(sql, param, e);
				throw;
			}
		}

		/// <summary>
		/// Only the initial call is timed; reading the grids happens later on the returned
		/// GridReader.
		/// </summary>
		public static Dapper.SqlMapper.GridReader QueryMultiple(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
		{
			try
			{
				var stopwatch = Stopwatch.StartNew();
				var results = Dapper.SqlMapper.QueryMultiple(cnn, sql, param, transaction, commandTimeout, commandType);
				LogIfSlow(sql, param, stopwatch);
				return results;
			}
			catch (SqlException e)
			{
				LogError(sql, param, e);
				throw;
			}
		}

		private static void LogError(string sql, object param, SqlException ex)
		{
			// Keeps the exception message up to its first period, e.g. "Timeout expired. The
			// timeout period..." becomes "Timeout expired".
			logger.Error(
				ex,
				$"SQL command failed: {ex.Message.Split('.')[0]}. Command text:\r\n{BuildLogMessage(sql, param)}"
			);
		}

		private static void LogIfSlow(string sql, object param, Stopwatch stopwatch, string messageOutput = null)
		{
			if (stopwatch.ElapsedMilliseconds > sqlWarningThresholdMs)
			{
				var completionTime = stopwatch.Elapsed;
				// Names the nearest calling method in the application's namespaces, used as
				// kpiContext and in the message.
				var context = SqlMonitorInterceptor.GetContextFromStackTrace();
				logger
				.WithProperty("kpiName", "App.DbQueryTime")
				.WithProperty("kpiValue", completionTime.TotalMilliseconds)
				.WithProperty("kpiContext", context)
				.Warn($"Query time ({completionTime.TotalMilliseconds}ms) exceeded the threshold of {sqlWarningThresholdMs}ms while executing {context}.{Environment.NewLine}{BuildLogMessage(sql, param, messageOutput)}");
			}
		}

		private static string BuildLogMessage(string sql, object param, string messageOutput = null)
		{
			var messageSb = new StringBuilder();
			messageSb.AppendLine(sql);
			messageSb.AppendLine("Parameters:");
			// DynamicParameters are listed by name; any other object is reflected over its public
			// properties, and a null param yields only the header because object has no
			// properties. Each value is cut to 150 characters.
			if (param is DynamicParameters dynamicParams)
			{
				foreach (var parameter in dynamicParams.ParameterNames)
				{
					messageSb.AppendLine($"{parameter}: {dynamicParams.Get<object>(parameter)?.ToString()?.Truncate(150)}");
				}
			}
			else
			{
				foreach (var prop in (param ?? new object()).GetType().GetProperties())
				{
					messageSb.AppendLine($"{prop.Name}: {prop.GetValue(param)?.ToString()?.Truncate(150)}");
				}
			}

			if (messageOutput != null)
			{
				messageSb.AppendLine("Message output:");
				messageSb.AppendLine(messageOutput);
			}
			return messageSb.ToString();
		}
	}
}
