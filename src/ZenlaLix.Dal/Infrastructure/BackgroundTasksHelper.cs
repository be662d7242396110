/*
 * Runs background work for Hangfire jobs under a named distributed lock, so two jobs with the same
 * key do not run at once; SQL tasks go through ZenlaLixEntities.ExecSql with a timeout value of
 * 300.
 */
using System;
using Hangfire.Server;
using NLog;

namespace ZenlaLix.Dal.Infrastructure
{
	public static class BackgroundTasksHelper
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public static void RunSqlTask(string key, string sql, PerformContext context)
		{
			RunSqlTask(key, sql, null, context);
		}

		public static void RunSqlTask(string key, string sql, object param, PerformContext context)
		{
			RunTask(key, () => ZenlaLixEntities.ExecSql(sql, param, 300), context);
		}

		public static void RunTask(string key, Action func, PerformContext context)
		{
			try
			{
				logger.Info("Acquiring lock for {0}", key);
				// Waiting for the lock is limited to one hour; failing to get it in time throws
				// into the catch below.
				using (context.Connection.AcquireDistributedLock(key, TimeSpan.FromHours(1)))
				{
					logger.Info("Acquired lock for {0}", key);
					func();
					logger.Info("Releasing lock for {0}", key);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including a lock timeout, is logged and not rethrown, so the job
				// returns normally.
				logger.Error(ex);
			}
		}

	}
}
