/*
 * Models a customer account as a flat set of settings plus collections of related records, and
 * makes it the root of a hierarchy. The constructor fills every collection property with an empty
 * HashSet, so code can add to them at once. Through explicit IHierarchyNode members, the account
 * reports no Guid id, no parent id and no parent, each of which throws. Client is its only child
 * type, and Children, AddChildren and RemoveChildren all work on the Clients collection. The
 * interface's CustomerId is the same value as Id, so reading or setting either touches one field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// Sits at the top of the hierarchy: it has no parent, and Client is the only type it takes as
    /// a child.
    /// </summary>
    public class MasterCustomer : IBaseClass, IHierarchyNode
    {
        /// <summary>
        /// Gives every collection property an empty HashSet, so a new account can be enumerated or
        /// added to without null checks. An element equal to one already held is not added twice.
        /// Country is a single reference rather than a collection, so it stays null until something
        /// sets it.
        /// </summary>
        public MasterCustomer()
        {
            ArchivedReports = new HashSet<ArchivedReport>();
            AssetClasses = new HashSet<AssetClass>();
            AssetDecommissionReasons = new HashSet<AssetDecommissionReason>();
            AssetQuarantineReasons = new HashSet<AssetQuarantineReason>();
            Calendars = new HashSet<Calendar>();
            // Clients is the set that the hierarchy members read and change. Its setter is public,
            // so replacing it with null later makes Children, AddChildren and RemoveChildren
            // throw.
            Clients = new HashSet<Client>();
            CustomerAssetClassesOverrides = new HashSet<CustomerAssetClassesOverride>();
            CustomerAssetDecommissionReasonsOverrides = new HashSet<CustomerAssetDecommissionReasonsOverride>();
            CustomerAssetDescriptions = new HashSet<CustomerAssetDescription>();
            CustomerAssetMakes = new HashSet<CustomerAssetMake>();
            CustomerAssetQuarantineReasonsOverrides = new HashSet<CustomerAssetQuarantineReasonsOverride>();
            CustomerAssetTestTypes = new HashSet<CustomerAssetTestType>();
            CustomerFileTypes = new HashSet<CustomerFileType>();
            CustomerReportScheduleLogs = new HashSet<CustomerReportScheduleLog>();
            CustomerReportSchedules = new HashSet<CustomerReportSchedule>();
            CustomerSamlProviders = new HashSet<CustomerSamlProvider>();
            CustomerTestCategoriesOverrides = new HashSet<CustomerTestCategoriesOverride>();
            CustomerTestProcedures = new HashSet<CustomerTestProcedure>();
            CustomerTestResultGroupsOverrides = new HashSet<CustomerTestResultGroupsOverride>();
            CustomerTestStandards = new HashSet<CustomerTestStandard>();
            CustomerTestTypes = new HashSet<CustomerTestType>();
            DefaultTestResultGroups = new HashSet<DefaultTestResultGroup>();
            EmailHistories = new HashSet<EmailHistory>();
            ExportQueues = new HashSet<ExportQueue>();
            Files = new HashSet<File>();
            Instruments = new HashSet<Instrument>();
            MeggerGroupPositions = new HashSet<MeggerGroupPosition>();
            ReferrerDebits = new HashSet<ReferrerDebit>();
            ReferrerBalances = new HashSet<ReferrerBalance>();
            ShortCodesAssets = new HashSet<ShortCodesAsset>();
            ShortCodesTrees = new HashSet<ShortCodesTree>();
            TestCategories = new HashSet<TestCategory>();
            Users = new HashSet<User>();
            ZohoPayments = new HashSet<ZohoPayment>();
            CustomerCustomFields = new HashSet<CustomerCustomField>();
            ImportHistories = new HashSet<ImportHistory>();
            ImportQueues = new HashSet<ImportQueue>();
            CustomerAssetTypes = new HashSet<CustomerAssetType>();
        }

        /// <summary>
        /// Integer key of the account. IHierarchyNode.CustomerId reads and writes this same value,
        /// and Identifier turns it into text. The interface's Guid Id is unrelated and throws.
        /// </summary>
        public int Id { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerAddress { get; set; }
        public string CustomerCity { get; set; }
        public string CustomerState { get; set; }
        public string CustomerPostcode { get; set; }
        public string EmailFrom { get; set; }
        public string EmailCC { get; set; }
        public string EmailSignature { get; set; }
        public string CompanyName { get; set; }
        public string CompanyNameShort { get; set; }
        public string CompanyABN { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyPhone { get; set; }
        public string CompanyFax { get; set; }
        public string CompanyEmail { get; set; }
        public string CompanyCertNo { get; set; }
        public string CompanyAdditionalClientCertificateInfo { get; set; }
        public string CompanyCity { get; set; }
        public string CompanyState { get; set; }
        public string CompanyPostcode { get; set; }
        public byte[] CompanyLogo { get; set; }
        public string CompanyLogoContentType { get; set; }
        public decimal? SubscriptionPrice { get; set; }
        public string SubscriptionCurrency { get; set; }
        public bool SubscriptionActive { get; set; }
        public DateTime? SubscriptionNextPayment { get; set; }
        public string SubscriptionNotes { get; set; }
        public string ZohoCustomerId { get; set; }
        public string ZohoSubscriptionId { get; set; }
        public string ZohoPlanCode { get; set; }
        /// <summary>
        /// CreatedDate and ModifiedDate are non-nullable, so a new object holds DateTime.MinValue
        /// in both until they are assigned. Nothing in this class fills them in.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string InvoiceNotes { get; set; }
        public string InvoicePaymentTerms { get; set; }
        public decimal? InvoiceDefaultUnitCost { get; set; }
        public string InvoiceTaxName { get; set; }
        public decimal? InvoiceTaxRate { get; set; }
        public string InvoiceHeader { get; set; }
        /// <summary>
        /// Nullable flags like this one have three states. Code that reads them must decide what
        /// null means, as SubscriptionType does by treating null like false.
        /// </summary>
        public bool? ReportsUseClientDetails { get; set; }
        public bool? ReportsUseClientLogo { get; set; }
        public bool? ReportsShowOurLogo { get; set; }
        public bool? ReportsShowEngineers { get; set; }
        public string ReportsCarriedOutByHeading { get; set; }
        public bool? ReportsAssetRegisterIncludeUntested { get; set; }
        public string ReferredByCode { get; set; }
        public string ReferralCode { get; set; }
        public int? ReferralDirectPercent { get; set; }
        public int? ReferralSubPercent { get; set; }
        public string ReferralBankDetails { get; set; }
        public DateTime? ReferralAgreementEndDate { get; set; }
        public string CurrentRmsSubdomain { get; set; }
        public string CurrentRmsAuthToken { get; set; }
        public bool? CurrentRmsHealthy { get; set; }
        public string AssetTypeRestrictLevel { get; set; }
        public int? SubscriptionStorage { get; set; }
        public bool? EnableSiteLocationAssetIdMatching { get; set; }
        public string NextIdUniqueLevel { get; set; }
        public string NextIdUniqueMode { get; set; }
        public int? SubscriptionUsers { get; set; }
        public string UserAttributeIdentityLabel { get; set; }
        public int? SubscriptionClients { get; set; }
        public int? SubscriptionAssets { get; set; }
        public string AttachmentLinkLabel { get; set; }
        public string AttachmentLinkFormat { get; set; }
        public bool? EnableCodeScanning { get; set; }
        public string CountryOverride { get; set; }
        public bool? EnablePathTracking { get; set; }
        public bool? AreAssetIdsUnique { get; set; }
        public bool? DefaultMoveMatchedAssetsOnImport { get; set; }
        public bool? OnImportUpdateAssets { get; set; }
        public bool? RequireSsoLogin { get; set; }
        public bool? IsRestrictAssetDeleteToAdminOnly { get; set; }
        public string DefaultAssetArchiveAction { get; set; }
        public bool? PreventDeleteHierarchyWithActiveOrDecommissionedAssets { get; set; }
        public bool? UserAttributeIdentityShow { get; set; }
        public bool? EnableAssetDecommission { get; set; }
        public bool? EnableIAMUserRole { get; set; }
        public bool? EnableReportScheduling { get; set; }
        public bool? EnableDataTags { get; set; }
        public bool? EnableFileRecycleBin { get; set; }
        public string DefaultFileDeleteAction { get; set; }
        public bool? IsRestrictFileDeletePermanentToAdminOnly { get; set; }
        public bool? UsersGuestsEnable { get; set; }
        public int? UsersGuestsLimit { get; set; }
        /// <summary>
        /// SubscriptionType reads this flag: true gives DOWNLOADABLE, while false and null both
        /// give MANUAL.
        /// </summary>
        public bool? DownloadsEnable { get; set; }
        public bool? ReferralEnable { get; set; }
        public bool? InvoiceEnable { get; set; }
        public bool? AttachmentsEnable { get; set; }
        public bool? AssetsAuditEnable { get; set; }
        public bool? SearchDefaultStartsWithEnable { get; set; }
        public bool? SearchAssetsOnlyEnable { get; set; }
        public bool? UsersInvalidateSessionsEnable { get; set; }
        public DateTime? DynamicDataTagsLastUpdated { get; set; }
        /// <summary>
        /// The ListsLock flags are plain bools, unlike their nullable neighbours, so a new object
        /// starts with each of them false.
        /// </summary>
        public bool ListsLockAssetDescription { get; set; }
        public bool ListsLockAssetMake { get; set; }
        public bool ListsLockAssetModel { get; set; }
        public string CurrentRmsNoteFormat { get; set; }
        public bool ListsLockTestCategory { get; set; }
        public bool? CustomFieldsEnable { get; set; }
        public bool? NextTestDateRefersToNextFullTest { get; set; }
        public bool? IsRestrictAssetIdChangeToAdminOnly { get; set; }
        public bool? AssetMakeRequired { get; set; }
        public bool? AssetModelRequired { get; set; }
        public bool? AssetSerialNumberRequired { get; set; }
        public bool? IsRestrictDefaultValueChangeToAdminOnly { get; set; }
        public bool? OnImportIgnoreDuplicateTests { get; set; }
        public bool? InspectionsEnable { get; set; }
        public bool? RiskAssessmentsEnable { get; set; }
        public string DefaultDateFilter { get; set; }
        public string DashboardDateFormat { get; set; }
        public string ZohoCouponCode { get; set; }
        public string HireHopIntegrationKey { get; set; }
        public long? HireHopUserId { get; set; }
        public DateTime? HireHopProcessedTestsDate { get; set; }
        public bool? HireHopHealthy { get; set; }
        /// <summary>
        /// This and DeviceSettingsJson are kept as single strings. This class neither parses nor
        /// checks them, so any text is accepted here.
        /// </summary>
        public string ReportSettingsJson { get; set; }
        public string DeviceSettingsJson { get; set; }
        public bool? ReportCustomisationsEnable { get; set; }

        /// <summary>
        /// The collections are declared virtual, so a subclass may override them. Each one starts
        /// as the empty HashSet assigned in the constructor.
        /// </summary>
        public virtual ICollection<ArchivedReport> ArchivedReports { get; set; }
        public virtual ICollection<AssetClass> AssetClasses { get; set; }
        public virtual ICollection<AssetDecommissionReason> AssetDecommissionReasons { get; set; }
        public virtual ICollection<AssetQuarantineReason> AssetQuarantineReasons { get; set; }
        public virtual ICollection<Calendar> Calendars { get; set; }
        public virtual ICollection<Client> Clients { get; set; }
        /// <summary>
        /// The only single-valued related record. Unlike the collections, it is not created by the
        /// constructor and may be null.
        /// </summary>
        public virtual Country Country { get; set; }
        public virtual ICollection<CustomerAssetClassesOverride> CustomerAssetClassesOverrides { get; set; }
        public virtual ICollection<CustomerAssetDecommissionReasonsOverride> CustomerAssetDecommissionReasonsOverrides { get; set; }
        public virtual ICollection<CustomerAssetDescription> CustomerAssetDescriptions { get; set; }
        public virtual ICollection<CustomerAssetMake> CustomerAssetMakes { get; set; }
        public virtual ICollection<CustomerAssetQuarantineReasonsOverride> CustomerAssetQuarantineReasonsOverrides { get; set; }
        public virtual ICollection<CustomerAssetTestType> CustomerAssetTestTypes { get; set; }
        public virtual ICollection<CustomerFileType> CustomerFileTypes { get; set; }
        public virtual ICollection<CustomerReportScheduleLog> CustomerReportScheduleLogs { get; set; }
        public virtual ICollection<CustomerReportSchedule> CustomerReportSchedules { get; set; }
        public virtual ICollection<CustomerSamlProvider> CustomerSamlProviders { get; set; }
        public virtual ICollection<CustomerTestCategoriesOverride> CustomerTestCategoriesOverrides { get; set; }
        public virtual ICollection<CustomerTestProcedure> CustomerTestProcedures { get; set; }
        public virtual ICollection<CustomerTestResultGroupsOverride> CustomerTestResultGroupsOverrides { get; set; }
        public virtual ICollection<CustomerTestStandard> CustomerTestStandards { get; set; }
        public virtual ICollection<CustomerTestType> CustomerTestTypes { get; set; }
        public virtual ICollection<DefaultTestResultGroup> DefaultTestResultGroups { get; set; }
        public virtual ICollection<EmailHistory> EmailHistories { get; set; }
        public virtual ICollection<ExportQueue> ExportQueues { get; set; }
        public virtual ICollection<File> Files { get; set; }
        public virtual ICollection<Instrument> Instruments { get; set; }
        public virtual ICollection<MeggerGroupPosition> MeggerGroupPositions { get; set; }
        public virtual ICollection<ReferrerDebit> ReferrerDebits { get; set; }
        public virtual ICollection<ReferrerBalance> ReferrerBalances { get; set; }
        public virtual ICollection<ShortCodesAsset> ShortCodesAssets { get; set; }
        public virtual ICollection<ShortCodesTree> ShortCodesTrees { get; set; }
        public virtual ICollection<TestCategory> TestCategories { get; set; }
        public virtual ICollection<User> Users { get; set; }
        public virtual ICollection<ZohoPayment> ZohoPayments { get; set; }
        public virtual ICollection<CustomerCustomField> CustomerCustomFields { get; set; }
        public virtual ICollection<ImportHistory> ImportHistories { get; set; }
        public virtual ICollection<ImportQueue> ImportQueues { get; set; }
        public virtual ICollection<CustomerAssetType> CustomerAssetTypes { get; set; }

        /// <summary>
        /// Builds a label from CustomerEmail alone. An email of x gives Customer "x" with the
        /// quotes, and a null email gives Customer "" because concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            return "Customer \"" + CustomerEmail + "\"";
        }

        /// <summary>
        /// Explicit implementation, so it is reached only through an IHierarchyNode reference and
        /// does not hide the public int Id. Both reading and writing throw, so hierarchy code must
        /// identify this node by Identifier or CustomerId instead.
        /// </summary>
        Guid IHierarchyNode.Id
        {
            get { throw new InvalidOperationException("MasterCustomer has no guid id."); }
            set { throw new InvalidOperationException("MasterCustomer has no guid id."); }
        }

        /// <summary>
        /// Throws on get and set because the account is the root and has nothing above it. Code
        /// walking upward must stop at this type before asking.
        /// </summary>
        Guid IHierarchyNode.ParentId
        {
            get { throw new InvalidOperationException("MasterCustomer has no parent item."); }
            set { throw new InvalidOperationException("MasterCustomer has no parent item."); }
        }

        /// <summary>
        /// Lists Client as the sole child type, building a new one-element array on each read.
        /// </summary>
        IEnumerable<Type> IHierarchyNode.ChildTypes =>
            new[] {typeof(Client)};

        /// <summary>
        /// Returns a new list of the current clients viewed as IHierarchyNode. Adding to or
        /// removing from that list does not change Clients.
        /// </summary>
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            switch (childType)
            {
                // Matches only the exact Client type. A Type for a subclass of Client, or any
                // other type, falls through to the throw below.
                case Type t when t == typeof(Client):
                    return Clients.ToList<IHierarchyNode>();
            }
            // A null childType matches no case and reaches here. The ?. keeps building the message
            // from failing, so the text just ends without a type name.
            throw new InvalidOperationException("This type does not have children of the requested type " + childType?.Name + ".");
        }

        /// <summary>
        /// Reading Parent always throws, in line with ParentId, since nothing sits above this node.
        /// </summary>
        IHierarchyNode IHierarchyNode.Parent => throw new InvalidOperationException("MasterCustomer has no Parent.");

        /// <summary>
        /// Adds each given node to Clients in order; only this collection changes, and nothing is
        /// set on the child. A node that is not a Client throws InvalidCastException partway
        /// through, and the nodes before it stay added. A null entry casts without error and is
        /// passed to Add. A client already held is not added again while Clients is the
        /// constructor's HashSet.
        /// </summary>
        public void AddChildren(IList<IHierarchyNode> children)
        {
            foreach (var child in children)
            {
                Clients.Add((Client)child);
            }
        }

        /// <summary>
        /// Removes each given node from Clients. A node that is not present is skipped, since the
        /// false result of Remove is ignored. As in AddChildren, a non-Client throws partway
        /// through the loop, and the removals before it stay in place.
        /// </summary>
        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            foreach (var child in children)
            {
                Clients.Remove((Client)child);
            }
        }
        /// <summary>
        /// nameof yields the text MasterCustomer and follows the class name if it is renamed.
        /// </summary>
        string IHierarchyNode.TypeName => nameof(MasterCustomer);
        /// <summary>
        /// The int key as text, for example Id 42 gives 42. It stands in for the Guid id this type
        /// does not have.
        /// </summary>
        string IHierarchyNode.Identifier => Id.ToString();

        /// <summary>
        /// The account is its own customer, so this is an alias of Id: setting it changes the Id
        /// field itself.
        /// </summary>
        int IHierarchyNode.CustomerId
        {
            get => Id;
            set => Id = value;
        }

        /// <summary>
        /// Computed on each read and has no setter, so it cannot be assigned. See DownloadsEnable
        /// for how the value maps to each result.
        /// </summary>
        public string SubscriptionType => DownloadsEnable == true ? "DOWNLOADABLE" : "MANUAL";


    }
}
