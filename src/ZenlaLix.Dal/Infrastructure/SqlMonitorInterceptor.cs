/*
 * Entity Framework command interceptor that times every non-query, reader and scalar command, logs
 * failures with their command text and parameters, and logs a KPI warning for commands over 750
 * ms. Each Executing hook stores a started Stopwatch in the interception context's user state and
 * the matching Executed hook reads it back, so the two must run as a pair on the same context. For
 * readers the Executed work is handed to a DataReaderEx callback. GetContextFromStackTrace is
 * shared with SqlMapper to name the calling method.
 */
using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Humanizer;
using NLog;

namespace ZenlaLix.Dal.Infrastructure
{
	public class SqlMonitorInterceptor : IDbCommandInterceptor
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		private static readonly int sqlWarningThresholdMs = 750;
		/// <summary>
		/// Duration in whole milliseconds of the last command finished on this thread; each thread
		/// sees its own value.
		/// </summary>
		[ThreadStatic]
		public static double LastTotalMilliseconds;

		public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
		{
			CommandExecuting(interceptionContext);
		}

		public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
		{
			CommandExecuted(command, interceptionContext);
		}

		public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
		{
			CommandExecuting(interceptionContext);
		}

		public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
		{
			if (interceptionContext.Result != null)
			{
				// For a returned reader, timing and logging are left to the callback given to
				// DataReaderEx rather than done here.
				interceptionContext.Result = new DataReaderEx(interceptionContext.Result, () =>
				{
					CommandExecuted(command, interceptionContext);
				});
			}
			else
			{
				// With no reader, e.g. when the command threw, timing and error logging run at
				// once.
				CommandExecuted(command, interceptionContext);
			}
		}

		public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
		{
			CommandExecuting(interceptionContext);
		}

		public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
		{
			CommandExecuted(command, interceptionContext);
		}

		private void CommandExecuting<TResult>(DbCommandInterceptionContext<TResult> interceptionContext)
		{
			interceptionContext.SetUserState(nameof(Stopwatch), Stopwatch.StartNew());
		}

		private void CommandExecuted<TResult>(DbCommand command, DbCommandInterceptionContext<TResult> interceptionContext)
		{
			// Relies on CommandExecuting having stored the Stopwatch under the same key on this
			// context.
			var stopwatch = (Stopwatch)interceptionContext.FindUserState(nameof(Stopwatch));
			stopwatch.Stop();
			LastTotalMilliseconds = stopwatch.ElapsedMilliseconds;
			LogIfError(command, interceptionContext);
			LogIfTooSlow(command, stopwatch.Elapsed);
		}

		private void LogIfError<TResult>(DbCommand command, DbCommandInterceptionContext<TResult> interceptionContext)
		{
			if (interceptionContext.Exception == null) return;

			var messageSb = new StringBuilder();
			messageSb.AppendLine("SQL command failed. Command text:");
			messageSb.AppendLine(command.CommandText);
			messageSb.AppendLine("Parameters:");
			// Each parameter is read as a SqlParameter and its value cut to 150 characters;
			// GetCommandLog prints values in full.
			foreach (SqlParameter parameter in command.Parameters)
			{
				messageSb.AppendLine($"{parameter.ParameterName}: {parameter.Value?.ToString()?.Truncate(150)}");
			}

			logger.Error(interceptionContext.Exception, messageSb.ToString());
		}

		internal static string GetContextFromStackTrace()
		{
			// Takes the first namespace segment, e.g. ZenlaLix.Dal.Infrastructure gives ZenlaLix.
			var TopNamespace = MethodBase.GetCurrentMethod().DeclaringType.Namespace.Split('.')[0];

			// Skips this method and its caller, then walks frames from the nearest outward and
			// returns the first one outside the SQL wrappers and ExecSql whose namespace starts
			// with the top segment plus a dot.
			foreach (var frame in new StackTrace(2, false).GetFrames() ?? Array.Empty<StackFrame>())
			{
				var method = frame.GetMethod();
				var type = method?.DeclaringType;
				if (
					type != null
					&& type != typeof(SqlMonitorInterceptor)
					&& type != typeof(SqlMapper)
					&& method.Name != "ExecSql"
					)
				{
					// Use the "App.dll!ZenlaLix...." type to get the outermost caller from our code
					if (type.Namespace?.StartsWith(TopNamespace + ".") == true)
					{
						return type.FullName + "." + method.Name;
					}
				}
			}
			// Reached when no frame qualifies or the stack trace has no frames.
			return "(unknown)";
		}

		private void LogIfTooSlow(DbCommand command, TimeSpan completionTime)
		{
			if (completionTime.TotalMilliseconds > sqlWarningThresholdMs)
			{
				var context = GetContextFromStackTrace();
				logger
				.WithProperty("kpiName", "App.DbQueryTime")
				.WithProperty("kpiValue", completionTime.TotalMilliseconds)
				.WithProperty("kpiContext", context)
				.Warn($"Query time ({completionTime.TotalMilliseconds}ms) exceeded the threshold of {sqlWarningThresholdMs}ms while executing {context}.{Environment.NewLine}{GetCommandLog(command)}");
			}
		}

		private string GetCommandLog(DbCommand command)
		{
			var sb = new StringBuilder();
			if (command.Parameters.Count > 0)
			{
				sb.AppendLine("SQL Parameters:");
				foreach (DbParameter pair in command.Parameters)
				{
					sb.AppendLine(string.Format(" @{0} = {1}", pair.ParameterName, pair.Value));
				}
			}
			sb.AppendLine("SQL Command: ");
			var trimCommandText = command.CommandText;
			// Long commands keep only their ends: a 2000-character text becomes its first 798
			// characters, "..." and its last 798, 1599 in all; 1600 characters or fewer are kept
			// whole.
			if (trimCommandText.Length > 800 * 2)
			{
				trimCommandText = (trimCommandText.Substring(0, 800 - 2) + "...") + trimCommandText.Substring(trimCommandText.Length - (800 - 2));
			}
			sb.AppendLine(trimCommandText);

			return sb.ToString();
		}
	}
}
