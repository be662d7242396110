/*
 * Maps a database-first Entity Framework model onto entity and view sets, typed wrappers for
 * stored procedure function imports, and a StoredProcedures helper bound to this instance. Every
 * save path runs BeforeSaveChanges first. It stamps audit fields on added and modified entities
 * and, when deletions are pending, writes the current user description into the SQL Server session
 * context on the context's own connection before EF writes. The cache helpers run raw SQL through
 * ExecSql on a separate connection built from the same configuration entry, then hand the
 * customer-wide rebuild to Hangfire, skipping the enqueue when an equivalent job is already
 * waiting or more than one is running. Validation failures are rethrown with each property error
 * folded into the message.
 */
namespace ZenlaLix.Dal
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Validation;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Hangfire;
    using Hangfire.Common;
    using Hangfire.Server;
    using Hangfire.States;
    using Hangfire.Storage.Monitoring;
    using NLog;
    using ZenlaLix.Dal.Infrastructure;
    using Humanizer;
    using System.Data;
    using ZenlaLix.Logging;
    using System.Configuration;
    using Polly;
    using System.Data.Entity.Core.EntityClient;

    /// <summary>
    /// Tells Entity Framework to use MyConfiguration as the code-based configuration for this
    /// context, found through this attribute before the context is first used.
    /// </summary>
    [DbConfigurationType(typeof(MyConfiguration))]
    public class ZenlaLixEntities : DbContext
    {
        /// <summary>
        /// Backing field for StoredProcs; it stays null until the getter first runs, and every
        /// later call on this context reuses the same helper.
        /// </summary>
        private StoredProcedures _storedProcs;

        private const int sqlWarningThresholdMs = 4000;

        public StoredProcedures StoredProcs
        {
            get
            {
                // Created on first use with this context instance passed in, so the helper lives
                // and dies with the context that created it.
                if (_storedProcs == null)
                {
                    _storedProcs = new StoredProcedures(this);
                }

                return _storedProcs;
            }
        }

        /// <summary>
        /// Resolves the connection by the configuration entry named ZenlaLixEntities, the same
        /// entry DapperConnectionString reads, so EF queries and raw SQL go to one database.
        /// </summary>
        public ZenlaLixEntities()
            : base("name=ZenlaLixEntities")
        {
        }

        /// <summary>
        /// Accepts a full connection string or a name=... reference; because OnModelCreating
        /// throws, the string must carry EDMX metadata (an entity connection string) rather than a
        /// plain SQL Server string.
        /// </summary>
        public ZenlaLixEntities(string connectionString)
            : base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The model is loaded from EDMX metadata, so EF does not call this method when the
            // context is built from an entity connection string. Reaching it means EF was handed a
            // plain connection string and tried to build a Code First model, which this exception
            // stops.
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// Each set is a query root over an entity in the EDMX model; sets prefixed vw_ are named
        /// after database views, and how each is mapped lives in that model, not in this class.
        /// </summary>
        public virtual DbSet<AssetClass> AssetClasses { get; set; }
        public virtual DbSet<Folder> Folders { get; set; }
        public virtual DbSet<Impact> Impacts { get; set; }
        public virtual DbSet<Instrument> Instruments { get; set; }
        public virtual DbSet<Location> Locations { get; set; }
        public virtual DbSet<PG3LicenseKey> PG3LicenseKeys { get; set; }
        public virtual DbSet<Probability> Probabilities { get; set; }
        public virtual DbSet<RetestPeriodUnit> RetestPeriodUnits { get; set; }
        public virtual DbSet<Role> Roles { get; set; }
        public virtual DbSet<ScheduledTask> ScheduledTasks { get; set; }
        public virtual DbSet<Site> Sites { get; set; }
        public virtual DbSet<TestStatus> TestStatus { get; set; }
        public virtual DbSet<UserPasswordReset> UserPasswordResets { get; set; }
        public virtual DbSet<UserSingleSignOn> UserSingleSignOns { get; set; }
        public virtual DbSet<vw_Locations> vw_Locations { get; set; }
        public virtual DbSet<vw_Sites> vw_Sites { get; set; }
        public virtual DbSet<vw_UserApiAccess> vw_UserApiAccess { get; set; }
        public virtual DbSet<vw_FileStorage> vw_FileStorage { get; set; }
        public virtual DbSet<DefaultTestLimit> DefaultTestLimits { get; set; }
        public virtual DbSet<DefaultTestType> DefaultTestTypes { get; set; }
        public virtual DbSet<DefaultTestOutput> DefaultTestOutputs { get; set; }
        public virtual DbSet<TestResult> TestResults { get; set; }
        public virtual DbSet<ArchivedReport> ArchivedReports { get; set; }
        public virtual DbSet<vw_ExportView_Locations> vw_ExportView_Locations { get; set; }
        public virtual DbSet<vw_ExportView_Clients> vw_ExportView_Clients { get; set; }
        public virtual DbSet<vw_ExportView_EmailHistory> vw_ExportView_EmailHistory { get; set; }
        public virtual DbSet<vw_ExportView_Sites> vw_ExportView_Sites { get; set; }
        public virtual DbSet<vw_ExportView_TestResults> vw_ExportView_TestResults { get; set; }
        public virtual DbSet<vw_ExportView_Tests> vw_ExportView_Tests { get; set; }
        public virtual DbSet<vw_ExportView_Calendar> vw_ExportView_Calendar { get; set; }
        public virtual DbSet<vw_ExportView_Instruments> vw_ExportView_Instruments { get; set; }
        public virtual DbSet<ExportQueue> ExportQueues { get; set; }
        public virtual DbSet<vw_ExportView_RiskAssessmentActions> vw_ExportView_RiskAssessmentActions { get; set; }
        public virtual DbSet<vw_ExportView_RiskAssessments> vw_ExportView_RiskAssessments { get; set; }
        public virtual DbSet<vw_AssetsUnscheduled> vw_AssetsUnscheduled { get; set; }
        public virtual DbSet<vw_ReportView_AssetRegister> vw_ReportView_AssetRegister { get; set; }
        public virtual DbSet<vw_ReportView_ConciseTest> vw_ReportView_ConciseTest { get; set; }
        public virtual DbSet<vw_ReportView_DetailedAsset> vw_ReportView_DetailedAsset { get; set; }
        public virtual DbSet<vw_ReportView_Risk> vw_ReportView_Risk { get; set; }
        public virtual DbSet<vw_ReportView_SummaryTest> vw_ReportView_SummaryTest { get; set; }
        public virtual DbSet<vw_ReportView_TestCertificate> vw_ReportView_TestCertificate { get; set; }
        public virtual DbSet<Calendar> Calendars { get; set; }
        public virtual DbSet<RiskAssessmentAction> RiskAssessmentActions { get; set; }
        public virtual DbSet<RiskAssessment> RiskAssessments { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<Repair> Repairs { get; set; }
        public virtual DbSet<vw_ExportView_Repairs> vw_ExportView_Repairs { get; set; }
        public virtual DbSet<vw_ReportView_Repair> vw_ReportView_Repair { get; set; }
        public virtual DbSet<vw_ReportView_DetailedTest> vw_ReportView_DetailedTest { get; set; }
        public virtual DbSet<vw_TestTagView_Export_Actions> vw_TestTagView_Export_Actions { get; set; }
        public virtual DbSet<vw_TestTagView_Export_Repairs> vw_TestTagView_Export_Repairs { get; set; }
        public virtual DbSet<vw_TestTagView_Export_Risks> vw_TestTagView_Export_Risks { get; set; }
        public virtual DbSet<EmailHistory> EmailHistories { get; set; }
        public virtual DbSet<CustomerAssetDescription> CustomerAssetDescriptions { get; set; }
        public virtual DbSet<CustomerTestType> CustomerTestTypes { get; set; }
        public virtual DbSet<vw_ReportView_Failure> vw_ReportView_Failure { get; set; }
        public virtual DbSet<Client> Clients { get; set; }
        public virtual DbSet<vw_OverdueClients> vw_OverdueClients { get; set; }
        public virtual DbSet<vw_OverdueLocations> vw_OverdueLocations { get; set; }
        public virtual DbSet<vw_OverdueSites> vw_OverdueSites { get; set; }
        public virtual DbSet<vw_ReportView_OverdueAssets> vw_ReportView_OverdueAssets { get; set; }
        public virtual DbSet<vw_ReportView_UpcomingTests> vw_ReportView_UpcomingTests { get; set; }
        public virtual DbSet<vw_ReportView_ClientCertificate> vw_ReportView_ClientCertificate { get; set; }
        public virtual DbSet<ShortCodesAsset> ShortCodesAssets { get; set; }
        public virtual DbSet<ShortCodesTree> ShortCodesTrees { get; set; }
        public virtual DbSet<vw_ExportView_Assets> vw_ExportView_Assets { get; set; }
        public virtual DbSet<ZohoPayment> ZohoPayments { get; set; }
        public virtual DbSet<CustomerAssetTestType> CustomerAssetTestTypes { get; set; }
        public virtual DbSet<ReferrerBalance> ReferrerBalances { get; set; }
        public virtual DbSet<ReferrerDebit> ReferrerDebits { get; set; }
        public virtual DbSet<CurrentRmsStockLevel> CurrentRmsStockLevels { get; set; }
        public virtual DbSet<CustomerSamlProvider> CustomerSamlProviders { get; set; }
        public virtual DbSet<CustomerAssetClassesOverride> CustomerAssetClassesOverrides { get; set; }
        public virtual DbSet<DefaultAssetTestType> DefaultAssetTestTypes { get; set; }
        public virtual DbSet<CustomerTestProcedure> CustomerTestProcedures { get; set; }
        public virtual DbSet<CustomerTestResultGroupsOverride> CustomerTestResultGroupsOverrides { get; set; }
        public virtual DbSet<CustomerTestStandard> CustomerTestStandards { get; set; }
        public virtual DbSet<DefaultTestResultGroupMapping> DefaultTestResultGroupMappings { get; set; }
        public virtual DbSet<DefaultTestResultGroup> DefaultTestResultGroups { get; set; }
        public virtual DbSet<CustomerTestCategoriesOverride> CustomerTestCategoriesOverrides { get; set; }
        public virtual DbSet<TestCategory> TestCategories { get; set; }
        public virtual DbSet<Test> Tests { get; set; }
        public virtual DbSet<AssetAction> AssetActions { get; set; }
        public virtual DbSet<AssetActionLog> AssetActionLogs { get; set; }
        public virtual DbSet<AssetDecommissionReason> AssetDecommissionReasons { get; set; }
        public virtual DbSet<AssetDecommission> AssetDecommissions { get; set; }
        public virtual DbSet<AssetQuarantineReason> AssetQuarantineReasons { get; set; }
        public virtual DbSet<AssetQuarantine> AssetQuarantines { get; set; }
        public virtual DbSet<UserHierarchyAccess> UserHierarchyAccesses { get; set; }
        public virtual DbSet<FileDecommissionReason> FileDecommissionReasons { get; set; }
        public virtual DbSet<ZenlaLix.Dal.File> Files { get; set; }
        public virtual DbSet<vw_FileList> vw_FileList { get; set; }
        public virtual DbSet<UserHierarchyManager> UserHierarchyManagers { get; set; }
        public virtual DbSet<CustomerReportSchedule> CustomerReportSchedules { get; set; }
        public virtual DbSet<CustomerReportScheduleLog> CustomerReportScheduleLogs { get; set; }
        public virtual DbSet<GaClientLog> GaClientLogs { get; set; }
        public virtual DbSet<GaTrackingLog> GaTrackingLogs { get; set; }
        public virtual DbSet<ImportMapping> ImportMappings { get; set; }
        public virtual DbSet<Asset> Assets { get; set; }
        public virtual DbSet<Country> Countries { get; set; }
        public virtual DbSet<MeggerGroup> MeggerGroups { get; set; }
        public virtual DbSet<MeggerGroupTest> MeggerGroupTests { get; set; }
        public virtual DbSet<MeggerTestType> MeggerTestTypes { get; set; }
        public virtual DbSet<CustomerCodeScanningFormat> CustomerCodeScanningFormats { get; set; }
        public virtual DbSet<MeggerGroupPosition> MeggerGroupPositions { get; set; }
        public virtual DbSet<vw_RecentTests> vw_RecentTests { get; set; }
        public virtual DbSet<CurrentRmsInspectionResult> CurrentRmsInspectionResults { get; set; }
        public virtual DbSet<CurrentRmsLinkQueue> CurrentRmsLinkQueues { get; set; }
        public virtual DbSet<vw_CurrentRmsAssets> vw_CurrentRmsAssets { get; set; }
        public virtual DbSet<ReportExportQueue> ReportExportQueues { get; set; }
        public virtual DbSet<UserAccessHistory> UserAccessHistories { get; set; }
        public virtual DbSet<Cache_AssetFields> Cache_AssetFields { get; set; }
        public virtual DbSet<vw_TestTagView_Export_TestResults> vw_TestTagView_Export_TestResults { get; set; }
        public virtual DbSet<vw_TestTagView_Export_Tests> vw_TestTagView_Export_Tests { get; set; }
        public virtual DbSet<vw_Clients> vw_Clients { get; set; }
        public virtual DbSet<vw_Tests> vw_Tests { get; set; }
        public virtual DbSet<vw_AssetsDetailed> vw_AssetsDetailed { get; set; }
        public virtual DbSet<vw_AssetsSimple> vw_AssetsSimple { get; set; }
        public virtual DbSet<vw_Hierarchy> vw_Hierarchy { get; set; }
        public virtual DbSet<vw_HierarchyDateFrom> vw_HierarchyDateFrom { get; set; }
        public virtual DbSet<CustomerFileType> CustomerFileTypes { get; set; }
        public virtual DbSet<DataTag> DataTags { get; set; }
        public virtual DbSet<DataTagExtendedStatu> DataTagExtendedStatus { get; set; }
        public virtual DbSet<DataTagRiskLevel> DataTagRiskLevels { get; set; }
        public virtual DbSet<DataTagStatu> DataTagStatus { get; set; }
        public virtual DbSet<CustomerAssetDecommissionReasonsOverride> CustomerAssetDecommissionReasonsOverrides { get; set; }
        public virtual DbSet<CustomerAssetQuarantineReasonsOverride> CustomerAssetQuarantineReasonsOverrides { get; set; }
        public virtual DbSet<CustomerAssetMake> CustomerAssetMakes { get; set; }
        public virtual DbSet<CustomerAssetModel> CustomerAssetModels { get; set; }
        public virtual DbSet<Assets_log> Assets_log { get; set; }
        public virtual DbSet<CustomerWeeklyStat> CustomerWeeklyStats { get; set; }
        public virtual DbSet<vw_DataTags_Full> vw_DataTags_Full { get; set; }
        public virtual DbSet<vw_CurrentRmsUnsyncedAssets> vw_CurrentRmsUnsyncedAssets { get; set; }
        public virtual DbSet<CurrentRmsJobQueue> CurrentRmsJobQueues { get; set; }
        public virtual DbSet<vw_TestTagView_Export_Assets> vw_TestTagView_Export_Assets { get; set; }
        public virtual DbSet<MasterCustomer> MasterCustomers { get; set; }
        public virtual DbSet<HireHopAsset> HireHopAssets { get; set; }
        public virtual DbSet<HireHopJobQueue> HireHopJobQueues { get; set; }
        public virtual DbSet<HireHopTestResult> HireHopTestResults { get; set; }
        public virtual DbSet<vw_HireHopUnsyncedTests> vw_HireHopUnsyncedTests { get; set; }
        public virtual DbSet<IPLockout> IPLockouts { get; set; }
        public virtual DbSet<vw_HireHopSyncedTests> vw_HireHopSyncedTests { get; set; }
        public virtual DbSet<vw_DataTags> vw_DataTags { get; set; }
        public virtual DbSet<CustomerCustomField> CustomerCustomFields { get; set; }
        public virtual DbSet<vw_OverdueAssetsByManager> vw_OverdueAssetsByManager { get; set; }
        public virtual DbSet<vw_OverdueAssetsByManagerSummary> vw_OverdueAssetsByManagerSummary { get; set; }
        public virtual DbSet<vw_ReportView_OverdueAndUpcoming> vw_ReportView_OverdueAndUpcoming { get; set; }
        public virtual DbSet<ImportHistory> ImportHistories { get; set; }
        public virtual DbSet<ImportQueue> ImportQueues { get; set; }
        public virtual DbSet<CustomerAssetType> CustomerAssetTypes { get; set; }

        /// <summary>
        /// The function imports below share one pattern: a nullable argument with a value becomes
        /// an ObjectParameter holding it, while a null one becomes an ObjectParameter declared only
        /// by type, which EF sends as a database NULL. The non-generic ExecuteFunction returns the
        /// rows-affected count reported by the provider, not a result set.
        /// </summary>
        public virtual int InsertAssetCalendarMapping(Nullable<global::System.Guid> assetId, Nullable<global::System.Guid> calendarId)
        {
            var assetIdParameter = assetId.HasValue ?
                new ObjectParameter("AssetId", assetId) :
                new ObjectParameter("AssetId", typeof(global::System.Guid));

            var calendarIdParameter = calendarId.HasValue ?
                new ObjectParameter("CalendarId", calendarId) :
                new ObjectParameter("CalendarId", typeof(global::System.Guid));

            // The string names passed to ObjectParameter and ExecuteFunction must match the
            // function import and its parameters in the EDMX model; a mismatch fails at run time,
            // not at compile time.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("InsertAssetCalendarMapping", assetIdParameter, calendarIdParameter);
        }

        public virtual int InsertInstrumentCalendarMapping(Nullable<int> instrumentId, Nullable<global::System.Guid> calendarId)
        {
            var instrumentIdParameter = instrumentId.HasValue ?
                new ObjectParameter("InstrumentId", instrumentId) :
                new ObjectParameter("InstrumentId", typeof(int));

            var calendarIdParameter = calendarId.HasValue ?
                new ObjectParameter("CalendarId", calendarId) :
                new ObjectParameter("CalendarId", typeof(global::System.Guid));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("InsertInstrumentCalendarMapping", instrumentIdParameter, calendarIdParameter);
        }

        public virtual int InsertEmailFileMapping(Nullable<int> emailId, Nullable<int> fileId)
        {
            var emailIdParameter = emailId.HasValue ?
                new ObjectParameter("EmailId", emailId) :
                new ObjectParameter("EmailId", typeof(int));

            var fileIdParameter = fileId.HasValue ?
                new ObjectParameter("FileId", fileId) :
                new ObjectParameter("FileId", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("InsertEmailFileMapping", emailIdParameter, fileIdParameter);
        }

        public virtual int InsertInstrumentFileMapping(Nullable<int> instrumentId, Nullable<int> fileId)
        {
            var instrumentIdParameter = instrumentId.HasValue ?
                new ObjectParameter("InstrumentId", instrumentId) :
                new ObjectParameter("InstrumentId", typeof(int));

            var fileIdParameter = fileId.HasValue ?
                new ObjectParameter("FileId", fileId) :
                new ObjectParameter("FileId", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("InsertInstrumentFileMapping", instrumentIdParameter, fileIdParameter);
        }

        /// <summary>
        /// totalCount is an output parameter that the caller creates and passes in; EF fills its
        /// Value only after the returned ObjectResult has been read to the end, so reading it
        /// before enumerating gives no count.
        /// </summary>
        public virtual ObjectResult<SearchSite_Result> SearchSite(string searchTerm, Nullable<int> customerId, Nullable<int> top, Nullable<bool> topInGroup, string assetId, string assetDescription, string assetMake, string assetType, ObjectParameter totalCount)
        {
            var searchTermParameter = searchTerm != null ?
                new ObjectParameter("SearchTerm", searchTerm) :
                new ObjectParameter("SearchTerm", typeof(string));

            var customerIdParameter = customerId.HasValue ?
                new ObjectParameter("CustomerId", customerId) :
                new ObjectParameter("CustomerId", typeof(int));

            var topParameter = top.HasValue ?
                new ObjectParameter("Top", top) :
                new ObjectParameter("Top", typeof(int));

            var topInGroupParameter = topInGroup.HasValue ?
                new ObjectParameter("TopInGroup", topInGroup) :
                new ObjectParameter("TopInGroup", typeof(bool));

            var assetIdParameter = assetId != null ?
                new ObjectParameter("AssetId", assetId) :
                new ObjectParameter("AssetId", typeof(string));

            var assetDescriptionParameter = assetDescription != null ?
                new ObjectParameter("AssetDescription", assetDescription) :
                new ObjectParameter("AssetDescription", typeof(string));

            var assetMakeParameter = assetMake != null ?
                new ObjectParameter("AssetMake", assetMake) :
                new ObjectParameter("AssetMake", typeof(string));

            var assetTypeParameter = assetType != null ?
                new ObjectParameter("AssetType", assetType) :
                new ObjectParameter("AssetType", typeof(string));

            // The ObjectResult streams from an open reader and can be enumerated only once;
            // materialise it, for example with ToList, before reading totalCount or iterating a
            // second time.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SearchSite_Result>("SearchSite", searchTermParameter, customerIdParameter, topParameter, topInGroupParameter, assetIdParameter, assetDescriptionParameter, assetMakeParameter, assetTypeParameter, totalCount);
        }

        /// <summary>
        /// A null Start or End is still sent, as a typed NULL, so how a missing bound of the range
        /// is treated is decided by the procedure.
        /// </summary>
        public virtual ObjectResult<CalendarUnscheduledInstruments_Result> CalendarUnscheduledInstruments(Nullable<int> customerId, Nullable<global::System.DateTime> start, Nullable<global::System.DateTime> end)
        {
            var customerIdParameter = customerId.HasValue ?
                new ObjectParameter("CustomerId", customerId) :
                new ObjectParameter("CustomerId", typeof(int));

            var startParameter = start.HasValue ?
                new ObjectParameter("Start", start) :
                new ObjectParameter("Start", typeof(global::System.DateTime));

            var endParameter = end.HasValue ?
                new ObjectParameter("End", end) :
                new ObjectParameter("End", typeof(global::System.DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<CalendarUnscheduledInstruments_Result>("CalendarUnscheduledInstruments", customerIdParameter, startParameter, endParameter);
        }

        /// <summary>
        /// Client, site and location ids are Guids while the customer id is an int; each null is
        /// still sent as a typed parameter, so the procedure always receives all six parameters.
        /// </summary>
        public virtual ObjectResult<CalendarUnscheduledAssets_Result> CalendarUnscheduledAssets(Nullable<int> customerId, Nullable<global::System.Guid> clientId, Nullable<global::System.Guid> siteId, Nullable<global::System.Guid> locationId, Nullable<global::System.DateTime> startDateTimeUtc, Nullable<global::System.DateTime> endDateTimeUtc)
        {
            var customerIdParameter = customerId.HasValue ?
                new ObjectParameter("CustomerId", customerId) :
                new ObjectParameter("CustomerId", typeof(int));

            var clientIdParameter = clientId.HasValue ?
                new ObjectParameter("ClientId", clientId) :
                new ObjectParameter("ClientId", typeof(global::System.Guid));

            var siteIdParameter = siteId.HasValue ?
                new ObjectParameter("SiteId", siteId) :
                new ObjectParameter("SiteId", typeof(global::System.Guid));

            var locationIdParameter = locationId.HasValue ?
                new ObjectParameter("LocationId", locationId) :
                new ObjectParameter("LocationId", typeof(global::System.Guid));

            var startDateTimeUtcParameter = startDateTimeUtc.HasValue ?
                new ObjectParameter("StartDateTimeUtc", startDateTimeUtc) :
                new ObjectParameter("StartDateTimeUtc", typeof(global::System.DateTime));

            var endDateTimeUtcParameter = endDateTimeUtc.HasValue ?
                new ObjectParameter("EndDateTimeUtc", endDateTimeUtc) :
                new ObjectParameter("EndDateTimeUtc", typeof(global::System.DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<CalendarUnscheduledAssets_Result>("CalendarUnscheduledAssets", customerIdParameter, clientIdParameter, siteIdParameter, locationIdParameter, startDateTimeUtcParameter, endDateTimeUtcParameter);
        }

        /// <summary>
        /// Yields the procedure's rows as strings rather than a row count; the procedure runs when
        /// this method is called, whether or not the caller reads the result.
        /// </summary>
        public virtual ObjectResult<string> DeleteAllCustomerData(Nullable<int> customerId)
        {
            var customerIdParameter = customerId.HasValue ?
                new ObjectParameter("CustomerId", customerId) :
                new ObjectParameter("CustomerId", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<string>("DeleteAllCustomerData", customerIdParameter);
        }

        /// <summary>
        /// Parameter names here are lower camel case (fromDate, toDate, clientId), unlike the
        /// Pascal case used elsewhere, and must stay that way to match this function import's
        /// parameter names.
        /// </summary>
        public virtual ObjectResult<GetSitesInfo_Result> GetSitesInfo(Nullable<global::System.DateTime> fromDate, Nullable<global::System.DateTime> toDate, Nullable<global::System.Guid> clientId)
        {
            var fromDateParameter = fromDate.HasValue ?
                new ObjectParameter("fromDate", fromDate) :
                new ObjectParameter("fromDate", typeof(global::System.DateTime));

            var toDateParameter = toDate.HasValue ?
                new ObjectParameter("toDate", toDate) :
                new ObjectParameter("toDate", typeof(global::System.DateTime));

            var clientIdParameter = clientId.HasValue ?
                new ObjectParameter("clientId", clientId) :
                new ObjectParameter("clientId", typeof(global::System.Guid));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetSitesInfo_Result>("GetSitesInfo", fromDateParameter, toDateParameter, clientIdParameter);
        }

        /// <summary>
        /// Same shape and naming as GetSitesInfo, taking siteId where that method takes clientId.
        /// </summary>
        public virtual ObjectResult<GetLocationsInfo_Result> GetLocationsInfo(Nullable<global::System.DateTime> fromDate, Nullable<global::System.DateTime> toDate, Nullable<global::System.Guid> siteId)
        {
            var fromDateParameter = fromDate.HasValue ?
                new ObjectParameter("fromDate", fromDate) :
                new ObjectParameter("fromDate", typeof(global::System.DateTime));

            var toDateParameter = toDate.HasValue ?
                new ObjectParameter("toDate", toDate) :
                new ObjectParameter("toDate", typeof(global::System.DateTime));

            var siteIdParameter = siteId.HasValue ?
                new ObjectParameter("siteId", siteId) :
                new ObjectParameter("siteId", typeof(global::System.Guid));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetLocationsInfo_Result>("GetLocationsInfo", fromDateParameter, toDateParameter, siteIdParameter);
        }

        /// <summary>
        /// Takes no parameters and yields a one-column sequence of nullable DateTime values, so a
        /// caller must pick an element, for example with FirstOrDefault, and handle null.
        /// </summary>
        public virtual ObjectResult<Nullable<global::System.DateTime>> GetServerDateTime()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<global::System.DateTime>>("GetServerDateTime");
        }

        /// <summary>
        /// Passes both ids straight to the procedure; what the merge does to each asset is decided
        /// there, and the int returned is the provider's rows-affected count.
        /// </summary>
        public virtual int MergeAsset(Nullable<global::System.Guid> oldAssetId, Nullable<global::System.Guid> targetAssetId)
        {
            var oldAssetIdParameter = oldAssetId.HasValue ?
                new ObjectParameter("oldAssetId", oldAssetId) :
                new ObjectParameter("oldAssetId", typeof(global::System.Guid));

            var targetAssetIdParameter = targetAssetId.HasValue ?
                new ObjectParameter("targetAssetId", targetAssetId) :
                new ObjectParameter("targetAssetId", typeof(global::System.Guid));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("MergeAsset", oldAssetIdParameter, targetAssetIdParameter);
        }

        /// <summary>
        /// Top is forwarded as given; a null Top is sent as a typed NULL and the procedure decides
        /// what an absent limit means.
        /// </summary>
        public virtual ObjectResult<SearchAsset_Result> SearchAsset(string searchTerm, Nullable<int> customerId, Nullable<global::System.Guid> locationId, Nullable<global::System.Guid> siteId, Nullable<global::System.Guid> clientId, Nullable<int> top, string assetId, string assetDescription, string assetMake, string assetType, ObjectParameter totalCount)
        {
            var searchTermParameter = searchTerm != null ?
                new ObjectParameter("SearchTerm", searchTerm) :
                new ObjectParameter("SearchTerm", typeof(string));

            var customerIdParameter = customerId.HasValue ?
                new ObjectParameter("CustomerId", customerId) :
                new ObjectParameter("CustomerId", typeof(int));

            var locationIdParameter = locationId.HasValue ?
                new ObjectParameter("LocationId", locationId) :
                new ObjectParameter("LocationId", typeof(global::System.Guid));

            var siteIdParameter = siteId.HasValue ?
                new ObjectParameter("SiteId", siteId) :
                new ObjectParameter("SiteId", typeof(global::System.Guid));

            var clientIdParameter = clientId.HasValue ?
                new ObjectParameter("ClientId", clientId) :
                new ObjectParameter("ClientId", typeof(global::System.Guid));

            var topParameter = top.HasValue ?
                new ObjectParameter("Top", top) :
                new ObjectParameter("Top", typeof(int));

            var assetIdParameter = assetId != null ?
                new ObjectParameter("AssetId", assetId) :
                new ObjectParameter("AssetId", typeof(string));

            var assetDescriptionParameter = assetDescription != null ?
                new ObjectParameter("AssetDescription", assetDescription) :
                new ObjectParameter("AssetDescription", typeof(string));

            var assetMakeParameter = assetMake != null ?
                new ObjectParameter("AssetMake", assetMake) :
                new ObjectParameter("AssetMake", typeof(string));

            var assetTypeParameter = assetType != null ?
                new ObjectParameter("AssetType", assetType) :
                new ObjectParameter("AssetType", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SearchAsset_Result>("SearchAsset", searchTermParameter, customerIdParameter, locationIdParameter, siteIdParameter, clientIdParameter, topParameter, assetIdParameter, assetDescriptionParameter, assetMakeParameter, assetTypeParameter, totalCount);
        }

        /// <summary>
        /// Takes the SearchAsset filters minus Top and totalCount and returns its count as a mapped
        /// SearchAssetTotalCount_Result row instead of through an output parameter.
        /// </summary>
        public virtual ObjectResult<SearchAssetTotalCount_Result> SearchAssetTotalCount(string searchTerm, Nullable<int> customerId, Nullable<global::System.Guid> locationId, Nullable<global::System.Guid> siteId, Nullable<global::System.Guid> clientId, string assetId, string assetDescription, string assetMake, string assetType)
        {
            var searchTermParameter = searchTerm != null ?
                new ObjectParameter("SearchTerm", searchTerm) :
                new ObjectParameter("SearchTerm", typeof(string));

            var customerIdParameter = customerId.HasValue ?
                new ObjectParameter("CustomerId", customerId) :
                new ObjectParameter("CustomerId", typeof(int));

            var locationIdParameter = locationId.HasValue ?
                new ObjectParameter("LocationId", locationId) :
                new ObjectParameter("LocationId", typeof(global::System.Guid));

            var siteIdParameter = siteId.HasValue ?
                new ObjectParameter("SiteId", siteId) :
                new ObjectParameter("SiteId", typeof(global::System.Guid));

            var clientIdParameter = clientId.HasValue ?
                new ObjectParameter("ClientId", clientId) :
                new ObjectParameter("ClientId", typeof(global::System.Guid));

            var assetIdParameter = assetId != null ?
                new ObjectParameter("AssetId", assetId) :
                new ObjectParameter("AssetId", typeof(string));

            var assetDescriptionParameter = assetDescription != null ?
                new ObjectParameter("AssetDescription", assetDescription) :
                new ObjectParameter("AssetDescription", typeof(string));

            var assetMakeParameter = assetMake != null ?
                new ObjectParameter("AssetMake", assetMake) :
                new ObjectParameter("AssetMake", typeof(string));

            var assetTypeParameter = assetType != null ?
                new ObjectParameter("AssetType", assetType) :
                new ObjectParameter("AssetType", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SearchAssetTotalCount_Result>("SearchAssetTotalCount", searchTermParameter, customerIdParameter, locationIdParameter, siteIdParameter, clientIdParameter, assetIdParameter, assetDescriptionParameter, assetMakeParameter, assetTypeParameter);
        }

        /// <summary>
        /// The counterpart of SearchSite without Top, TopInGroup and totalCount, so the count comes
        /// back as a mapped row.
        /// </summary>
        public virtual ObjectResult<SearchSiteTotalCount_Result> SearchSiteTotalCount(string searchTerm, Nullable<int> customerId, string assetId, string assetDescription, string assetMake, string assetType)
        {
            var searchTermParameter = searchTerm != null ?
                new ObjectParameter("SearchTerm", searchTerm) :
                new ObjectParameter("SearchTerm", typeof(string));

            var customerIdParameter = customerId.HasValue ?
                new ObjectParameter("CustomerId", customerId) :
                new ObjectParameter("CustomerId", typeof(int));

            var assetIdParameter = assetId != null ?
                new ObjectParameter("AssetId", assetId) :
                new ObjectParameter("AssetId", typeof(string));

            var assetDescriptionParameter = assetDescription != null ?
                new ObjectParameter("AssetDescription", assetDescription) :
                new ObjectParameter("AssetDescription", typeof(string));

            var assetMakeParameter = assetMake != null ?
                new ObjectParameter("AssetMake", assetMake) :
                new ObjectParameter("AssetMake", typeof(string));

            var assetTypeParameter = assetType != null ?
                new ObjectParameter("AssetType", assetType) :
                new ObjectParameter("AssetType", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SearchSiteTotalCount_Result>("SearchSiteTotalCount", searchTermParameter, customerIdParameter, assetIdParameter, assetDescriptionParameter, assetMakeParameter, assetTypeParameter);
        }

        /// <summary>
        /// Takes the same six parameters, in the same order, as CalendarUnscheduledAssets; only the
        /// procedure called and the result type mapped differ.
        /// </summary>
        public virtual ObjectResult<CalendarUnscheduledAssetsSummary_Result> CalendarUnscheduledAssetsSummary(Nullable<int> customerId, Nullable<global::System.Guid> clientId, Nullable<global::System.Guid> siteId, Nullable<global::System.Guid> locationId, Nullable<global::System.DateTime> startDateTimeUtc, Nullable<global::System.DateTime> endDateTimeUtc)
        {
            var customerIdParameter = customerId.HasValue ?
                new ObjectParameter("CustomerId", customerId) :
                new ObjectParameter("CustomerId", typeof(int));

            var clientIdParameter = clientId.HasValue ?
                new ObjectParameter("ClientId", clientId) :
                new ObjectParameter("ClientId", typeof(global::System.Guid));

            var siteIdParameter = siteId.HasValue ?
                new ObjectParameter("SiteId", siteId) :
                new ObjectParameter("SiteId", typeof(global::System.Guid));

            var locationIdParameter = locationId.HasValue ?
                new ObjectParameter("LocationId", locationId) :
                new ObjectParameter("LocationId", typeof(global::System.Guid));

            var startDateTimeUtcParameter = startDateTimeUtc.HasValue ?
                new ObjectParameter("StartDateTimeUtc", startDateTimeUtc) :
                new ObjectParameter("StartDateTimeUtc", typeof(global::System.DateTime));

            var endDateTimeUtcParameter = endDateTimeUtc.HasValue ?
                new ObjectParameter("EndDateTimeUtc", endDateTimeUtc) :
                new ObjectParameter("EndDateTimeUtc", typeof(global::System.DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<CalendarUnscheduledAssetsSummary_Result>("CalendarUnscheduledAssetsSummary", customerIdParameter, clientIdParameter, siteIdParameter, locationIdParameter, startDateTimeUtcParameter, endDateTimeUtcParameter);
        }

        
        /// <summary>
        /// Unwraps the entity connection string from the ZenlaLixEntities configuration entry and
        /// returns only its provider part, the plain SQL Server string a SqlConnection can open;
        /// the metadata and provider keywords are dropped. It is re-read from configuration on each
        /// access, and a missing entry makes ConnectionStrings return null, so the access throws
        /// NullReferenceException.
        /// </summary>
        public static string DapperConnectionString
        {
            get
            {
                return (new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ZenlaLixEntities"].ConnectionString)).ProviderConnectionString;
            }
        }

        public int? CurrentUserId { get; set; }

        /// <summary>
        /// When set, every entity stamped in a save gets this exact time; when null, each stamp
        /// reads DateTime.UtcNow on its own, so timestamps within one save can differ by the time
        /// the loop takes.
        /// </summary>
        public DateTime? CurrentUtcNow { get; set; }

        /// <summary>
        /// Raw value behind CurrentUserDescription; it may be null or blank, which the getter
        /// replaces.
        /// </summary>
        private String _currentUserDescription;

        public string CurrentUserDescription
        {
            // Never returns null or whitespace: a null, empty or blank value yields
            // System/Default, the same literal UpdateCacheForAsset writes into CreatedBy and
            // ModifiedBy for rows it inserts.
            get => !string.IsNullOrWhiteSpace( _currentUserDescription )
                    ? _currentUserDescription
                    : "System/Default";
            set => _currentUserDescription = value;
        }

        
        /// <summary>
        /// All three save entry points are overridden, so no path into EF's save skips the audit
        /// stamping and session context work in BeforeSaveChanges.
        /// </summary>
        public override Task<int> SaveChangesAsync()
        {
            return SaveChangesWrapperAsync();
        }

        public override Task<int> SaveChangesAsync(CancellationToken cancellationToken)
        {
            // Forwards the caller's token; the wrapper turns a missing token into
            // CancellationToken.None.
            return SaveChangesWrapperAsync(cancellationToken);
        }

        public override int SaveChanges()
        {
            return SaveChangesWrapper();
        }

        /// <summary>
        /// Stamping has to happen before base.SaveChanges, because EF validates the entities and
        /// builds its SQL from the property values as they stand at that point; values set
        /// afterwards would not be written.
        /// </summary>
        private int SaveChangesWrapper()
        {
            try
            {
                BeforeSaveChanges();
                return base.SaveChanges();
            }
            catch (DbEntityValidationException ex)
            {
                // Only validation exceptions are rewrapped; update, concurrency and SQL errors
                // from base.SaveChanges pass through unchanged.
                throw CreateDbEntityValidationExceptionWrapper(ex);
            }
        }

        /// <summary>
        /// The nullable token lets both async overloads share one body; null becomes
        /// CancellationToken.None, so a save started without a token cannot be cancelled.
        /// BeforeSaveChanges, including its session context command, runs synchronously before the
        /// first await.
        /// </summary>
        private async Task<int> SaveChangesWrapperAsync( CancellationToken? cancellationToken = null)
        {
            try
            {
                BeforeSaveChanges();
                return await base.SaveChangesAsync( cancellationToken ?? CancellationToken.None);
            }
            catch (DbEntityValidationException ex)
            {
                throw CreateDbEntityValidationExceptionWrapper(ex);
            }
        }

        /// <summary>
        /// Runs inside every save, before EF writes. The first pass covers added and modified
        /// entries: it logs hierarchy nodes that have no customer and stamps audit fields on
        /// IBaseClass entities. The second step runs only when something is being deleted and tags
        /// the database session with the current user description.
        /// </summary>
        private void BeforeSaveChanges()
        {
            // Entries() runs change detection first, so entities edited as plain objects are
            // already Modified here; ToList fixes the set of Added and Modified entries before the
            // loop starts changing their property values.
            var modifiedEntities = ChangeTracker.Entries().Where(x => x.State == EntityState.Added || x.State == EntityState.Modified ).ToList();
            foreach (var entity in modifiedEntities)
            {
                var hier = entity.Entity as IHierarchyNode;
                // MasterCustomer is excluded from the check. A CustomerId of 0 is only logged,
                // with the entity type, the entity and a stack trace that shows which caller saved
                // it; the save still goes ahead.
                if (hier != null && !(hier is MasterCustomer) && hier.CustomerId == 0)
                {
                    _logger.Error("Non-fatal: Validation failed on save. CustomerId must be set. {Type} '{Entity}'\n{StackTrace}", entity.Entity.GetType(), entity.Entity, new StackTrace( true ).ToString());
                }
                // Entities that don't implement IBaseClass get no audit fields but have still been
                // through the hierarchy check above.
                var baseClass = entity.Entity as IBaseClass;

                if (baseClass == null)
                { continue; }

                // New rows get their created and modified stamps from the same user; with
                // CurrentUtcNow null, the two separate DateTime.UtcNow reads can differ slightly.
                if (entity.State == EntityState.Added)
                {
                    baseClass.CreatedDate = CurrentUtcNow ?? DateTime.UtcNow;
                    baseClass.CreatedBy = CurrentUserDescription;
                }
                else if (entity.State == EntityState.Modified)
                {
                    // For modified rows the created stamps are reset to the values loaded from the
                    // database, so any change a caller made to CreatedDate or CreatedBy is
                    // discarded rather than saved. Both properties must exist on the entity, since
                    // OriginalValues is read by name.
                    baseClass.CreatedDate = entity.OriginalValues.GetValue<DateTime>("CreatedDate");
                    baseClass.CreatedBy = entity.OriginalValues.GetValue<string>("CreatedBy");
                }

                // Runs for both added and modified entries, so ModifiedDate and ModifiedBy always
                // reflect this save.
                baseClass.ModifiedDate = CurrentUtcNow ?? DateTime.UtcNow;
                baseClass.ModifiedBy = CurrentUserDescription;
            }
            // Checked over all tracked entries after the loop; a save with only additions or
            // updates skips the extra round trip below.
            var hasDeletedEntities = ChangeTracker.Entries().Any( e => e.State == EntityState.Deleted);
            if ( hasDeletedEntities )
            {
                var username = CurrentUserDescription ?? (object)DBNull.Value;
                // https://dba.stackexchange.com/questions/17027/how-to-choose-appropriate-username-key-and-value-for-sys-sp-set-session-context
                // Set the session context. it allows a nice way to communicate msg from .NET to the database using stored procedures. Can also be used for security
                var connection = base.Database.Connection;
                // The session context belongs to the connection, so it must be set on the same
                // connection EF will use for the delete. When this code opens the connection, EF
                // does not close a connection it did not open, so it stays open, with the key set,
                // through base.SaveChanges and until the context is disposed.
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (var command = connection.CreateCommand())
                {
                    // sys.sp_set_session_context stores AppUser for the rest of this session, so
                    // SQL run later on the same connection can read it with
                    // SESSION_CONTEXT(N'AppUser'); a later save with deletions overwrites it.
                    command.CommandText = "EXEC sys.sp_set_session_context @key=N'AppUser', @value=@val;";
                    command.CommandType = CommandType.Text;
                    var p = command.CreateParameter();
                    p.ParameterName = "@val";
                    // The user description travels as a command parameter, not as part of the SQL
                    // text, so whatever characters it contains reach the database as a value.
                    p.Value = username;
                    command.Parameters.Add(p);
                    // If a transaction was started with Database.BeginTransaction, SqlClient
                    // rejects a command on that connection unless the command carries the same
                    // transaction; with none, this is null and the command runs on its own.
                    command.Transaction = base.Database.CurrentTransaction?.UnderlyingTransaction;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Flattens every entity's validation errors into one message. Example: two failed
        /// properties on an Asset append ' The validation errors are: [Entity: Asset, Property:
        /// Name] …; [Entity: Asset, Property: Code] …' to the original message, while
        /// EntityValidationErrors is passed on so callers can still inspect the structured list.
        /// </summary>
        private static DbEntityValidationException CreateDbEntityValidationExceptionWrapper( DbEntityValidationException ex)
        {
            // Pairs each failing entry with its entity's type name, then SelectMany expands that
            // to one tuple per property error, so an entity with three errors gives three tuples.
            var errorMessages = ex.EntityValidationErrors
                         .Select(eve => (eve, entity: eve.Entry.Entity.GetType().Name))
                         .SelectMany(e => e.eve.ValidationErrors, (e, ev) => (Entity: e.entity, ev.PropertyName, ev.ErrorMessage));

            string fullErrorMessage = string.Join("; ", errorMessages.Select(e => $"[Entity: {e.Entity}, Property: {e.PropertyName}] {e.ErrorMessage}"));

            string exceptionMessage = ex.Message + " The validation errors are: " + fullErrorMessage;
            // A new exception is built and returned, not thrown; both save wrappers throw it from
            // their catch blocks.
            return new DbEntityValidationException(exceptionMessage, ex.EntityValidationErrors);
        }

        /// <summary>
        /// Refreshes the cache row for one asset synchronously through UpdateCache_SingleAsset,
        /// then asks for a customer-wide background refresh. Pass suppressCacheUpdate when the
        /// caller will queue that refresh itself, for example after touching many assets one by
        /// one.
        /// </summary>
        public void InvalidateCacheForAsset( int customerId, Guid assetId, bool suppressCacheUpdate = false )
        {
            // Runs through ExecSql on its own connection, so it is not part of this context's
            // transaction and does not see changes this context has not yet saved.
            ExecSql( "exec UpdateCache_SingleAsset @assetId;"
            , new { assetId } );
            if ( !suppressCacheUpdate )
                UpdateCache( customerId );
        }

        public void UpdateCacheForAsset( int customerId, Guid assetId )
        {
            ExecSql( "UPDATE Cache_AssetFields" +
                           " SET Cache_NextTestDate = C.[NextTestDate], Cache_RetestPeriod = C.RetestPeriod, Cache_LastTestId = C.LastTestId" +
                           ", Cache_LastTestFailed = C.LastTestFailed, Cache_LastTestDate = C.LastTestDate" +
                           ", Cache_IsQuarantined = C.IsQuarantined" +
                           ", Processed = 1  FROM dbo.Cache_AssetFields JOIN [vw_Slow_AssetFields] C ON C.Id = Cache_AssetFields.AssetId" +
                           " WHERE C.Id = @assetId AND C.CustomerId = @customerId; IF @@ROWCOUNT = 0" +
                           " INSERT INTO dbo.Cache_AssetFields ( CustomerId, AssetId, Cache_NextTestDate, Cache_RetestPeriod, Cache_LastTestId, Cache_LastTestFailed, Cache_LastTestDate, Cache_IsQuarantined, Processed, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)" +
                           " SELECT @customerId, C.Id, C.[NextTestDate], C.RetestPeriod, C.LastTestId, C.LastTestFailed, C.LastTestDate, C.IsQuarantined, 1, 'System/Default', GETUTCDATE(), 'System/Default', GETUTCDATE()" +
                           " FROM dbo.vw_Slow_AssetFields C WHERE C.Id = @assetId AND C.CustomerId = @customerId;",
                           new { assetId, customerId } );
        }

        public void InvalidateCacheForAssets( int customerId, IList<Guid> assetIds )
        {
            ExecSql( "UPDATE dbo.Cache_AssetFields SET Processed = 0 WHERE AssetId IN @assetIds; exec UpdateCache_AssetFields @customerId;", new { assetIds, customerId } );
            UpdateCache( customerId );
        }

        // Checks if a job is a ZenlaLix.Dal.Infrastructure.DbCacheHelper.UpdateCustomer job with the specified customer ID.
        private static bool IsUpdateCustomerJob( Job job, int customerId )
            => job != null
            && job.Type == typeof(DbCacheHelper)
            && job.Method?.Name == nameof(DbCacheHelper.UpdateCustomer)

            // The job must have at least one argument (the customer ID)
            && job.Args != null && job.Args.Count > 0

            // The first argument of the job is the customer ID, and we are interested only in jobs with the specified customer ID.
            && Convert.ToInt32( job.Args[ 0 ] ) == customerId;

        /// <summary>
        /// Queues DbCacheHelper.UpdateCustomer for a customer unless an equivalent job is already
        /// waiting in the default queue, or two or more are already running. Only the first 1000
        /// entries of the enqueued list and of the processing list are inspected, so a match beyond
        /// them is not seen. JobStorage.Current must be configured before this runs, or Hangfire
        /// throws.
        /// </summary>
        public void UpdateCache( int customerId )
        {
            var monitoringApi = JobStorage.Current.GetMonitoringApi();

            // If the job is already enqueued, don't do anything
            if ( monitoringApi.EnqueuedJobs( EnqueuedState.DefaultQueue, from: 0, perPage: 1000 ).Select( j => j.Value.Job ).Any( job => IsUpdateCustomerJob( job, customerId ) ) )
            {
                return;
            }

            // If more than one such job is already being processed, don't do anything
            if ( monitoringApi.ProcessingJobs( 0, 1000 ).Select( j => j.Value.Job ).Count( job => IsUpdateCustomerJob( job, customerId ) ) > 1 )
            {
                return;
            }

            // Exactly one running job still lets a new one be queued, so changes made after that
            // job read its data are picked up later. Example: one running job for customer 7 gives
            // a count of 1, so a job is queued; the next call finds it enqueued and returns at the
            // first check. Hangfire stores customerId as the first job argument, which is what
            // IsUpdateCustomerJob reads through Args[0].
            BackgroundJob.Enqueue( () => DbCacheHelper.UpdateCustomer( customerId, null ) );
        }

        /// <summary>
        /// Queued without the duplicate check that UpdateCache does, so every call adds a job.
        /// </summary>
        public void UpdateCache_AfterChangeToSettingNextTestDateRefersToNextFullTest( int customerId )
        {
            BackgroundJob.Enqueue( () => DbCacheHelper.UpdateCustomerAfterChangeToSettingNextTestDateRefersToNextFullTest( customerId, null ) );
        }

        public void EnqueueRecalcDataTagAssetMapping()
        {
            // Takes no customer or asset argument; like the two methods below, it queues a new job
            // on every call with no duplicate check.
            BackgroundJob.Enqueue( () => DataTagAssetMappingManager.RecalculateAll( null ) );
        }

        public void EnqueueRecalcDataTagAssetMappingForCustomer( int customerId )
        {
            BackgroundJob.Enqueue( () => DataTagAssetMappingManager.RecalculateCustomer( customerId, null ) );
        }

        public void EnqueueRecalcDataTagAssetMappingForAsset( Guid assetId )
        {
            // Only the asset id is stored as a job argument; the customer is not passed.
            BackgroundJob.Enqueue( () => DataTagAssetMappingManager.RecalculateAsset( assetId, null ) );
        }
        /// <summary>
        /// Shared by all instances; BeforeSaveChanges uses it to report entities saved with no
        /// customer id.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void ExecSql( string sql, object param, int timeoutInSeconds = 300 )
        {
            // Only a SqlException whose message contains 'deadlocked' is retried, up to three more
            // times after a fixed 10-second wait each, so a persistent deadlock costs at most four
            // attempts and 30 seconds of waiting before the last exception is rethrown; any other
            // error propagates at once.
            using ( var cn = new SqlConnection( DapperConnectionString ) )
            {
                // Deadlock detected when attempting to modify a table.
                // Solution: Refresh page. Too infrequent to care too much.
                Policy.Handle<SqlException>( ex => ex.Message.Contains( "deadlocked" ) )
                .WaitAndRetry( 3, retryAttempt => TimeSpan.FromSeconds( 10 ) )
                .Execute
                ( () => cn.Execute( sql, param: param, commandTimeout: timeoutInSeconds )
                );
            }
        }
    }
}
