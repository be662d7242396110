/*
 * Refreshes cached data for a customer by running cache stored procedures; the first two run as
 * locked Hangfire tasks keyed per customer, so runs for different customers can proceed together.
 */
using Hangfire.Server;

namespace ZenlaLix.Dal.Infrastructure
{
	public static class DbCacheHelper
	{
		public static void UpdateCustomer(int customerId, PerformContext context)
		{
			BackgroundTasksHelper.RunSqlTask($"UpdateCustomerCache-{customerId}", "exec UpdateCache_ForCustomer @customerId;", new { customerId }, context);
		}

		public static void UpdateCustomerAfterChangeToSettingNextTestDateRefersToNextFullTest(int customerId, PerformContext context)
		{
			BackgroundTasksHelper.RunSqlTask($"UpdateCustomerCacheAfterChangeToSettingNextTestDateRefersToNextFullTest-{customerId}", "exec UpdateCache_AfterChangeToSettingNextTestDateRefersToNextFullTest @customerId;", new { customerId }, context);
		}

		public static void UpdateCache_RemoveDeletedItems(int customerId)
		{
			// Runs directly, without a lock or RunTask's exception logging, so errors reach the
			// caller.
			ZenlaLixEntities.ExecSql("exec UpdateCache_RemoveDeletedItems", new { customerId }, 300);
		}
	}
}
