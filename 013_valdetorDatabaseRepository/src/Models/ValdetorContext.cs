/*
 * Declares the Entity Framework Core session for the application's database: one context type that
 * receives prebuilt options and exposes each entity type as a queryable, trackable set. Callers
 * get an instance whose options already name the provider and connection. They then query through
 * a set property, change or add entities, and call SaveChanges so the context writes every tracked
 * change in one batch. All sets share the context's change tracker, so entities loaded through
 * different properties of one instance are saved together. An instance should serve one unit of
 * work at a time, because DbContext does not support concurrent operations.
 */
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Models;

public partial class ValdetorContext : DbContext
{
    /// <summary>
    /// Takes options typed to this context so a registration such as
    /// AddDbContext&lt;ValdetorContext&gt; can build and supply them. The provider, connection
    /// string and other settings all arrive through this argument and pass unchanged to the
    /// DbContext base. Options typed for a different context will not compile here, which keeps the
    /// configurations of several contexts apart.
    /// </summary>
    public ValdetorContext(DbContextOptions<ValdetorContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// The context derives from plain DbContext, not an Identity context type, so these
    /// AspNet-prefixed sets are mapped like any other entity set; their keys, tables and relations
    /// come from the entity classes and model configuration.
    /// </summary>
    public virtual DbSet<AspNetRole> AspNetRoles { get; set; }

    public virtual DbSet<AspNetRoleClaim> AspNetRoleClaims { get; set; }

    public virtual DbSet<AspNetUser> AspNetUsers { get; set; }

    public virtual DbSet<AspNetUserClaim> AspNetUserClaims { get; set; }

    public virtual DbSet<AspNetUserLogin> AspNetUserLogins { get; set; }

    public virtual DbSet<AspNetUserToken> AspNetUserTokens { get; set; }

    /// <summary>
    /// Each set is virtual with a public setter: DbContext finds such properties on construction
    /// and assigns them set instances, so they are usable without an initializer, and the virtual
    /// modifier lets a test double override them.
    /// </summary>
    public virtual DbSet<TblAction> TblActions { get; set; }

    public virtual DbSet<TblActionEntity> TblActionEntities { get; set; }

    /// <summary>
    /// Add followed by SaveChanges inserts a row without loading existing ones; reading a large
    /// table with AsNoTracking keeps its rows out of the change tracker, which otherwise keeps a
    /// snapshot of every tracked entity.
    /// </summary>
    public virtual DbSet<TblActionExecutionLog> TblActionExecutionLogs { get; set; }

    /// <summary>
    /// Rows read here are tracked by default; if two context instances change the same row, the
    /// later SaveChanges overwrites the earlier one unless the entity has a concurrency token, in
    /// which case EF Core throws DbUpdateConcurrencyException.
    /// </summary>
    public virtual DbSet<TblActionExecutionQueue> TblActionExecutionQueues { get; set; }

    public virtual DbSet<TblActionStep> TblActionSteps { get; set; }

    public virtual DbSet<TblActionTrigger> TblActionTriggers { get; set; }

    public virtual DbSet<TblActionlog> TblActionlogs { get; set; }

    public virtual DbSet<TblAgentArtifact> TblAgentArtifacts { get; set; }

    public virtual DbSet<TblAiDashboard> TblAiDashboards { get; set; }

    public virtual DbSet<TblAiInvestigation> TblAiInvestigations { get; set; }

    public virtual DbSet<TblAiInvestigationInput> TblAiInvestigationInputs { get; set; }

    public virtual DbSet<TblAiReport> TblAiReports { get; set; }

    public virtual DbSet<TblAlarm> TblAlarms { get; set; }

    public virtual DbSet<TblAlarmAction> TblAlarmActions { get; set; }

    public virtual DbSet<TblAlertActionlog> TblAlertActionlogs { get; set; }

    public virtual DbSet<TblAlertJob> TblAlertJobs { get; set; }

    public virtual DbSet<TblAlertSentLog> TblAlertSentLogs { get; set; }

    public virtual DbSet<TblApiKey> TblApiKeys { get; set; }

    public virtual DbSet<TblApp> TblApps { get; set; }

    public virtual DbSet<TblAppItem> TblAppItems { get; set; }

    public virtual DbSet<TblAppItemCategory> TblAppItemCategories { get; set; }

    public virtual DbSet<TblAppPermission> TblAppPermissions { get; set; }

    public virtual DbSet<TblAppSetting> TblAppSettings { get; set; }

    public virtual DbSet<TblBackgroundRunnerHealth> TblBackgroundRunnerHealths { get; set; }

    public virtual DbSet<TblBlock> TblBlocks { get; set; }

    public virtual DbSet<TblBlockTemplate> TblBlockTemplates { get; set; }

    public virtual DbSet<TblBlocktype> TblBlocktypes { get; set; }

    public virtual DbSet<TblBotTenantConfig> TblBotTenantConfigs { get; set; }

    public virtual DbSet<TblBpmFeedback> TblBpmFeedbacks { get; set; }

    public virtual DbSet<TblBpmnAiInvestigation> TblBpmnAiInvestigations { get; set; }

    public virtual DbSet<TblBpmnAiInvestigationInput> TblBpmnAiInvestigationInputs { get; set; }

    public virtual DbSet<TblBpmnAiInvestigationOutput> TblBpmnAiInvestigationOutputs { get; set; }

    public virtual DbSet<TblBpmnApproval> TblBpmnApprovals { get; set; }

    public virtual DbSet<TblBpmnApprovalDecision> TblBpmnApprovalDecisions { get; set; }

    public virtual DbSet<TblBpmnAuditEvent> TblBpmnAuditEvents { get; set; }

    public virtual DbSet<TblBpmnComment> TblBpmnComments { get; set; }

    public virtual DbSet<TblBpmnDiagram> TblBpmnDiagrams { get; set; }

    public virtual DbSet<TblBpmnDiagramRevision> TblBpmnDiagramRevisions { get; set; }

    /// <summary>
    /// LINQ queries start from these property names, for example
    /// context.TblCentralAgentSessions.Where(...); SQL is generated and sent only when the query is
    /// enumerated or awaited with a method such as ToListAsync, not when the property is read.
    /// </summary>
    public virtual DbSet<TblCentralAgentActivityEvent> TblCentralAgentActivityEvents { get; set; }

    public virtual DbSet<TblCentralAgentArtifact> TblCentralAgentArtifacts { get; set; }

    public virtual DbSet<TblCentralAgentChatMessage> TblCentralAgentChatMessages { get; set; }

    public virtual DbSet<TblCentralAgentLifecycleEvent> TblCentralAgentLifecycleEvents { get; set; }

    public virtual DbSet<TblCentralAgentSession> TblCentralAgentSessions { get; set; }

    public virtual DbSet<TblCentralCostEvent> TblCentralCostEvents { get; set; }

    public virtual DbSet<TblCentralCostRate> TblCentralCostRates { get; set; }

    public virtual DbSet<TblCentralEmailNotification> TblCentralEmailNotifications { get; set; }

    public virtual DbSet<TblChatKnownPrompt> TblChatKnownPrompts { get; set; }

    public virtual DbSet<TblChatNotebookHistory> TblChatNotebookHistories { get; set; }

    public virtual DbSet<TblChatbotResult> TblChatbotResults { get; set; }

    public virtual DbSet<TblCopilotAssistant> TblCopilotAssistants { get; set; }

    public virtual DbSet<TblCopilotNotebookRun> TblCopilotNotebookRuns { get; set; }

    public virtual DbSet<TblDashboard> TblDashboards { get; set; }

    public virtual DbSet<TblDashboardPanel> TblDashboardPanels { get; set; }

    public virtual DbSet<TblDataset> TblDatasets { get; set; }

    public virtual DbSet<TblDatasetActivityInfo> TblDatasetActivityInfos { get; set; }

    public virtual DbSet<TblDatasetAlarm> TblDatasetAlarms { get; set; }

    public virtual DbSet<TblDatasetAttributeView> TblDatasetAttributeViews { get; set; }

    public virtual DbSet<TblDatasetEdgeInfo> TblDatasetEdgeInfos { get; set; }

    public virtual DbSet<TblDatasetHistory> TblDatasetHistories { get; set; }

    public virtual DbSet<TblDatasetPipeline> TblDatasetPipelines { get; set; }

    public virtual DbSet<TblDatasetPipelineQueue> TblDatasetPipelineQueues { get; set; }

    public virtual DbSet<TblDatasetSelector> TblDatasetSelectors { get; set; }

    public virtual DbSet<TblDatasetStep> TblDatasetSteps { get; set; }

    public virtual DbSet<TblDatasetUserActivity> TblDatasetUserActivities { get; set; }

    public virtual DbSet<TblDatasetVariantInfo> TblDatasetVariantInfos { get; set; }

    public virtual DbSet<TblEasyValdetor> TblEasyValdetors { get; set; }

    public virtual DbSet<TblEnrichment> TblEnrichments { get; set; }

    public virtual DbSet<TblEnrichmentBlock> TblEnrichmentBlocks { get; set; }

    public virtual DbSet<TblEnrichmentModel> TblEnrichmentModels { get; set; }

    public virtual DbSet<TblEnrichmentNotebook> TblEnrichmentNotebooks { get; set; }

    public virtual DbSet<TblEntityGroup> TblEntityGroups { get; set; }

    public virtual DbSet<TblEntityLink> TblEntityLinks { get; set; }

    public virtual DbSet<TblEntityType> TblEntityTypes { get; set; }

    public virtual DbSet<TblEtlDatasource> TblEtlDatasources { get; set; }

    public virtual DbSet<TblGatewayDatasource> TblGatewayDatasources { get; set; }

    public virtual DbSet<TblGatewayJob> TblGatewayJobs { get; set; }

    public virtual DbSet<TblGatewayJobAction> TblGatewayJobActions { get; set; }

    public virtual DbSet<TblGatewayJobExecution> TblGatewayJobExecutions { get; set; }

    public virtual DbSet<TblGatewayJobGroup> TblGatewayJobGroups { get; set; }

    public virtual DbSet<TblGatewayJobPackage> TblGatewayJobPackages { get; set; }

    public virtual DbSet<TblGatewayJobUpdateDataset> TblGatewayJobUpdateDatasets { get; set; }

    public virtual DbSet<TblGatewayJobUpdateDatasetLog> TblGatewayJobUpdateDatasetLogs { get; set; }

    /// <summary>
    /// Find on a set first checks entities this context already tracks for the key and queries the
    /// database only when none matches, so repeated Find calls for one key within a unit of work
    /// cost a single round trip.
    /// </summary>
    public virtual DbSet<TblGlobalCopilotRun> TblGlobalCopilotRuns { get; set; }

    public virtual DbSet<TblGlobalCopilotThread> TblGlobalCopilotThreads { get; set; }

    public virtual DbSet<TblGlobalLog> TblGlobalLogs { get; set; }

    public virtual DbSet<TblGroup> TblGroups { get; set; }

    public virtual DbSet<TblGroupUser> TblGroupUsers { get; set; }

    public virtual DbSet<TblInfoLog> TblInfoLogs { get; set; }

    public virtual DbSet<TblInsight> TblInsights { get; set; }

    public virtual DbSet<TblInvestigation> TblInvestigations { get; set; }

    public virtual DbSet<TblInvestigationFolder> TblInvestigationFolders { get; set; }

    public virtual DbSet<TblLicenseLookup> TblLicenseLookups { get; set; }

    public virtual DbSet<TblLlmModel> TblLlmModels { get; set; }

    public virtual DbSet<TblLlmProvider> TblLlmProviders { get; set; }

    public virtual DbSet<TblMddProject> TblMddProjects { get; set; }

    public virtual DbSet<TblNotebook> TblNotebooks { get; set; }

    public virtual DbSet<TblNotebookExecution> TblNotebookExecutions { get; set; }

    public virtual DbSet<TblNotebookTemplate> TblNotebookTemplates { get; set; }

    public virtual DbSet<TblNotification> TblNotifications { get; set; }

    public virtual DbSet<TblNotificationTracking> TblNotificationTrackings { get; set; }

    public virtual DbSet<TblOpportunity> TblOpportunities { get; set; }

    public virtual DbSet<TblPackage> TblPackages { get; set; }

    public virtual DbSet<TblPackageItem> TblPackageItems { get; set; }

    public virtual DbSet<TblPiProject> TblPiProjects { get; set; }

    public virtual DbSet<TblPiProjectBackup> TblPiProjectBackups { get; set; }

    public virtual DbSet<TblPiProjectKey> TblPiProjectKeys { get; set; }

    public virtual DbSet<TblPiScreenVisit> TblPiScreenVisits { get; set; }

    public virtual DbSet<TblProject> TblProjects { get; set; }

    public virtual DbSet<TblProjectPermission> TblProjectPermissions { get; set; }

    public virtual DbSet<TblProjectSetting> TblProjectSettings { get; set; }

    public virtual DbSet<TblRecommendation> TblRecommendations { get; set; }

    public virtual DbSet<TblReportPackage> TblReportPackages { get; set; }

    public virtual DbSet<TblRole> TblRoles { get; set; }

    /// <summary>
    /// Without explicit table mapping, EF Core names an entity's table after its DbSet property, so
    /// renaming a property here can change the mapped table and require a migration.
    /// </summary>
    public virtual DbSet<TblSaasSuperAdmin> TblSaasSuperAdmins { get; set; }

    public virtual DbSet<TblSaasUsageAccount> TblSaasUsageAccounts { get; set; }

    public virtual DbSet<TblSaasUsageAccountChange> TblSaasUsageAccountChanges { get; set; }

    public virtual DbSet<TblSaasUsageEntry> TblSaasUsageEntries { get; set; }

    public virtual DbSet<TblSaasUsagePayment> TblSaasUsagePayments { get; set; }

    public virtual DbSet<TblSaasLlmLicenseAccount> TblSaasLlmLicenseAccounts { get; set; }

    public virtual DbSet<TblSaasLlmLicenseEntry> TblSaasLlmLicenseEntries { get; set; }

    public virtual DbSet<TblSaasLlmLicensePayment> TblSaasLlmLicensePayments { get; set; }

    /// <summary>
    /// Remove marks a tracked entity as Deleted; the DELETE runs at SaveChanges, and dependent rows
    /// follow the delete behavior configured for the relationship.
    /// </summary>
    public virtual DbSet<TblSignupStripeEvent> TblSignupStripeEvents { get; set; }

    public virtual DbSet<TblSaasLlmLicenseModel> TblSaasLlmLicenseModels { get; set; }

    public virtual DbSet<TblSaasLlmLicenseChange> TblSaasLlmLicenseChanges { get; set; }

    public virtual DbSet<TblSaasUsageNotification> TblSaasUsageNotifications { get; set; }

    public virtual DbSet<TblSaasUsageRegionTenant> TblSaasUsageRegionTenants { get; set; }

    public virtual DbSet<TblSaasUsageTenant> TblSaasUsageTenants { get; set; }

    public virtual DbSet<TblSaasUsageTenantAdmin> TblSaasUsageTenantAdmins { get; set; }

    public virtual DbSet<TblSaasLlmModel> TblSaasLlmModels { get; set; }

    public virtual DbSet<TblSaasLlmProvider> TblSaasLlmProviders { get; set; }

    public virtual DbSet<TblSaasUsageRegionSpool> TblSaasUsageRegionSpools { get; set; }

    public virtual DbSet<TblSecretVault> TblSecretVaults { get; set; }

    public virtual DbSet<TblServerSetting> TblServerSettings { get; set; }

    public virtual DbSet<TblSupportingFile> TblSupportingFiles { get; set; }

    public virtual DbSet<TblTag> TblTags { get; set; }

    public virtual DbSet<TblTagObject> TblTagObjects { get; set; }

    public virtual DbSet<TblTask> TblTasks { get; set; }

    public virtual DbSet<TblTenant> TblTenants { get; set; }

    public virtual DbSet<TblTenantSetting> TblTenantSettings { get; set; }

    public virtual DbSet<TblTenantUserSetting> TblTenantUserSettings { get; set; }

    public virtual DbSet<TblTinyUrl> TblTinyUrls { get; set; }

    public virtual DbSet<TblTinyUrlUser> TblTinyUrlUsers { get; set; }

    public virtual DbSet<TblTransformerExtractionRun> TblTransformerExtractionRuns { get; set; }

    public virtual DbSet<TblTransformerQuery> TblTransformerQueries { get; set; }

    /// <summary>
    /// Related entities load in the same query only when requested with Include; otherwise
    /// navigation properties on loaded entities stay empty or null unless lazy loading is
    /// configured.
    /// </summary>
    public virtual DbSet<TblUser> TblUsers { get; set; }

    public virtual DbSet<TblUserExternalAuth> TblUserExternalAuths { get; set; }

    public virtual DbSet<TblUserFavorite> TblUserFavorites { get; set; }

    public virtual DbSet<TblUserSetting> TblUserSettings { get; set; }

    public virtual DbSet<TblUserTenant> TblUserTenants { get; set; }

    public virtual DbSet<TblVersion> TblVersions { get; set; }

    public virtual DbSet<TblWarehouseTableInfo> TblWarehouseTableInfos { get; set; }

    public virtual DbSet<TblWeeklyReportLog> TblWeeklyReportLogs { get; set; }

    public virtual DbSet<TblWeeklyReportRecipient> TblWeeklyReportRecipients { get; set; }

    /// <summary>
    /// The Vw-prefixed sets are declared the same way as the other sets; whether EF Core can insert
    /// or update through them depends on how their entity types are mapped, such as whether a key
    /// is configured.
    /// </summary>
    public virtual DbSet<VwActionlog> VwActionlogs { get; set; }

    /// <summary>
    /// Update on a set makes the tracker treat an entity built outside the context as existing and
    /// marks every property modified, so SaveChanges writes all its columns rather than only the
    /// changed ones.
    /// </summary>
    public virtual DbSet<VwCentralCostEventPriced> VwCentralCostEventPriceds { get; set; }
}
