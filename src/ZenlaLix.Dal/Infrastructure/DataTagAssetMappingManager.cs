/*
 * Hangfire entry points that run the RecalcDataTagAssetMapping procedure for everything, for one
 * customer or for one asset, each under a different lock key so the three scopes do not block each
 * other.
 */
using System;
using Hangfire.Server;

namespace ZenlaLix.Dal.Infrastructure
{
	public static class DataTagAssetMappingManager
	{
		public static void RecalculateAll(PerformContext context)
		{
			BackgroundTasksHelper.RunSqlTask("RecalcDataTagAssetMapping", "exec RecalcDataTagAssetMapping;", context);
		}
		
		public static void RecalculateCustomer(int customerId, PerformContext context)
		{
			BackgroundTasksHelper.RunSqlTask($"RecalcDataTagAssetMapping-customer-{customerId}", "exec RecalcDataTagAssetMapping @customerId;", new { customerId }, context);
		}

		public static void RecalculateAsset(Guid assetId, PerformContext context)
		{
			// Customer is sent as a typed null so the procedure receives NULL for it and works by
			// asset alone.
			BackgroundTasksHelper.RunSqlTask($"RecalcDataTagAssetMapping-{assetId}", "exec RecalcDataTagAssetMapping @customerId, @assetId;", new { customerId = (int?)null, assetId }, context);
		}
	}
}
