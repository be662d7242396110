/*
 * Typed calls to stored procedures. Instance methods run through the given ZenlaLixEntities, so EF
 * commands pass through SqlMonitorInterceptor, and each builds SqlParameters with
 * Parameter.GetSqlParams so null arguments are sent as SQL NULL. The static methods take a
 * DbConnection directly and use this project's SqlMapper.Execute, so they get its timing and error
 * logging instead.
 */
using System.Collections.Generic;
using System.Linq;
using ZenlaLix.Dal.Infrastructure;
using ZenlaLix.Dal.StoredProcs;
using ZenlaLix.Dal.StoredProcs.ReturnTypes;

namespace ZenlaLix.Dal
{
	public class StoredProcedures
	{
		private readonly ZenlaLixEntities _dbContext;

		public StoredProcedures(ZenlaLixEntities dbContext)
		{
			_dbContext = dbContext;
		}

		public List<GetDataTagDefaults_Result> GetDataTagDefaults(int customerId, string assetId, string description, string type, string make, string model, string serialNumber)
		{
			var parameters = Parameter.GetSqlParams(
				new Parameter("CustomerId", customerId),
				new Parameter("AssetId", assetId),
				new Parameter("Description", description),
				new Parameter("Type", type),
				new Parameter("Make", make),
				new Parameter("Model", model),
				new Parameter("SerialNumber", serialNumber)
			);

			// Arguments bind by position in the EXEC text, so placeholder order must match the
			// procedure's parameter order; result columns map to GetDataTagDefaults_Result
			// properties by name.
			return _dbContext.Database.SqlQuery<GetDataTagDefaults_Result>("GetDataTagDefaults @CustomerId, @AssetId, @Description, @Type, @Make, @Model, @SerialNumber", parameters).ToList();
		}

		public void RecalcDataTagAssetMapping(int? customerId = null, System.Guid? assetId = null)
		{
			var parameters = Parameter.GetSqlParams(
				new Parameter("CustomerId", customerId),
				new Parameter("AssetId", assetId)
			);

			// Both arguments are optional; a null one is sent as SQL NULL rather than left out.
			_dbContext.Database.ExecuteSqlCommand("RecalcDataTagAssetMapping @CustomerId, @AssetId", parameters);
		}

		public void LogSlowQueryDiagnostics(System.Guid correlationId)
		{
			var parameters = Parameter.GetSqlParams(
				new Parameter("CorrelationId", correlationId)
			);

			_dbContext.Database.ExecuteSqlCommand("LogSlowQueryDiagnostics @CorrelationId", parameters);
		}

		public void ApplyDataTagDefaults(int customerId, int dataTagId, string fieldsCsv)
		{
			var parameters = Parameter.GetSqlParams(
				new Parameter("CustomerId", customerId),
				new Parameter("DataTagId", dataTagId),
				new Parameter("FieldsCsv", fieldsCsv)
			);

			_dbContext.Database.ExecuteSqlCommand("ApplyDataTagDefaults @CustomerId, @DataTagId, @FieldsCsv", parameters);
        }

        public void InferMissingAssetTypes(int customerId, System.Guid? assetId = null)
        {
            // Reuses the context's connection, so the call goes through the Dapper wrapper rather
            // than the EF interceptor.
            InferMissingAssetTypes(_dbContext.Database.Connection, customerId, assetId);
        }

        #region Statics - can be reused when we don't have a dbContext

        public static void InferMissingAssetTypes(System.Data.Common.DbConnection connection, int customerId, System.Guid? assetId = null)
        {
            // Binds to SqlMapper.Execute in ZenlaLix.Dal.Infrastructure, because that namespace is
            // imported here and Dapper's is not.
            connection.Execute("EXEC [dbo].[InferMissingAssetTypes] @customerId, @assetId", new { customerId, assetId });
        }

        public static void EnsureDefaultCustomerAssetTypes(System.Data.Common.DbConnection connection, int customerId)
        {
            connection.Execute("EXEC [dbo].[EnsureDefaultCustomerAssetTypes] @customerId", new { customerId });
        }

		#endregion
	}
}
