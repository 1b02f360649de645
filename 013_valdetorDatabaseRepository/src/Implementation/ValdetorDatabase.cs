/*
 * Gives callers database access for one user, or for a built-in global profile, through
 * repositories that each wrap a newly created ValdetorContext. A constructor first stores an
 * optional connection string and builds a PermissionProfile. Each repository property then asks
 * GetContextWithConnectionString for a context and passes that profile to the repositories whose
 * constructors accept it. The connection string is the instance value when one was given,
 * otherwise the process-wide static value, and its text decides between SQLite and SQL Server. The
 * copy methods load their inputs through the repository properties and hand this object to
 * CopyHelper.
 */
using System;
using System.Data.Common;
using System.Linq;
using valdetor.DatabaseRepository.Cloning;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation
{
    public class ValdetorDatabase : IDisposable
    {
        /// <summary>
        /// Set once by a constructor and passed unchanged to every repository getter that takes a
        /// profile. With the user-id constructor it is a snapshot of the user, role and tenant rows
        /// at construction time, so later changes to those rows are not seen by this instance.
        /// </summary>
        public readonly PermissionProfile Permissions;
        /// <summary>
        /// Process-wide fallback shared by every instance and used whenever an instance has no
        /// non-empty connection string of its own. If this is also null or empty, every attempt to
        /// create a context throws ArgumentNullException naming this property.
        /// </summary>
        public static string StaticConnectionString { get; set; }

        /// <summary>
        /// Assigned only when a constructor receives a non-empty string, so it is either null or
        /// non-empty. When it is set, it takes precedence over StaticConnectionString in every
        /// lookup in this class.
        /// </summary>
        private string NonStaticConnectionString { get; set; }

        /// <summary>
        /// Used by valdetor API
        /// </summary>
        /// <param name="userId">Valdetor user Id with which to load permissions</param>
        /// <param name="connectionString">Connection string to the databse</param>
        public ValdetorDatabase(Guid userId, string connectionString = null)
        {
            // A null or empty argument is not stored, which leaves the instance on the static
            // fallback.
            if (!String.IsNullOrEmpty(connectionString))
            {
                NonStaticConnectionString = connectionString;
            }
            // Must come after the connection string is stored, because LoadPermissions opens
            // contexts through it. If neither string is usable, the constructor itself throws
            // ArgumentNullException before any repository is touched.
            Permissions = LoadPermissions(userId);
        }

        /// <summary>
        /// Used by valdetor API... default global permissions, not really much going on but still as a super admin for compatibility
        /// </summary>
        /// <param name="connectionString">Connection string to the databse</param>
        public ValdetorDatabase(string connectionString = null)
        {
            // Same rule as the other constructor: empty input leaves the static fallback in
            // effect.
            if (!String.IsNullOrEmpty(connectionString))
            {
                NonStaticConnectionString = connectionString;
            }
            // Nothing is read from the database here, so this constructor succeeds even with no
            // connection string set. The in-memory profile uses Guid.Empty as the user, role 5
            // rather than the role 10 that LoadPermissions maps to all tenants, and an empty
            // tenant list.
            Permissions = new PermissionProfile()
            {
                ValdetorUserId = Guid.Empty,
                UserAndRoleData = new TblUser()
                {
                    UserId = Guid.Empty,
                    RoleId = 5,
                    DisplayName = "Global API Administrator",
                    Emails = "global-api@system",
                    Disabled = false,
                    Role = new TblRole()
                    {
                        RoleId = 5,
                        Name = "Administrator",
                        NormalizedName = "ADMINISTRATOR"
                    }
                },
                TenantList = Array.Empty<TblTenant>()
            };
        }

        #region "Database managers"

        /// <summary>
        /// Each getter creates a fresh ValdetorContext on every access. Two reads of the same
        /// property give two repositories with separate change tracking, so an entity loaded
        /// through one is not tracked by the other. This class keeps no reference to the contexts
        /// it creates.
        /// </summary>
        public ActionRepository Actions
        {
            get 
            {
                // Every read of this property runs GetContextWithConnectionString. For an instance
                // built with the parameterless constructor and no static string, the
                // ArgumentNullException therefore surfaces here rather than at construction.
                return new ActionRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public ActionExecutionLogRepository ActionExecutionLogs
        {
            // Receives only the new context; no PermissionProfile is handed to this repository by
            // this class.
            get { return new ActionExecutionLogRepository(GetContextWithConnectionString()); }
        }

        public ActionExecutionQueueRepository ActionExecutionQueues
        {
            get { return new ActionExecutionQueueRepository(GetContextWithConnectionString()); }
        }

        public TblApiKeyRepository ApiKeys
        {
            // Receives Permissions alongside the context. Whether a repository gets the profile is
            // decided solely by which constructor its getter calls, so a new getter has to pick
            // the matching overload.
            get { return new TblApiKeyRepository(GetContextWithConnectionString(), Permissions); }
        }

        public BotTenantConfigRepository BotTenantConfigs
        {
            get { return new BotTenantConfigRepository(GetContextWithConnectionString()); }
        }

        public ReportPackageRepository ReportPackages
        {
            get { return new ReportPackageRepository(GetContextWithConnectionString()); }
        }

        public BpmnDiagramRepository BpmnDiagrams
        {
            get { return new BpmnDiagramRepository(GetContextWithConnectionString()); }
        }

        public BpmnAiInvestigationRepository BpmnAiInvestigations
        {
            get { return new BpmnAiInvestigationRepository(GetContextWithConnectionString()); }
        }

        public PiProjectRepository PiProjects
        {
            get { return new PiProjectRepository(GetContextWithConnectionString()); }
        }

        public CentralAgentSessionRepository CentralAgentSessions
        {
            get { return new CentralAgentSessionRepository(GetContextWithConnectionString()); }
        }

        public CentralAgentChatMessageRepository CentralAgentChatMessages
        {
            get { return new CentralAgentChatMessageRepository(GetContextWithConnectionString()); }
        }

        public CentralAgentArtifactRepository CentralAgentArtifacts
        {
            get { return new CentralAgentArtifactRepository(GetContextWithConnectionString()); }
        }

        public CentralAgentLifecycleRepository CentralAgentLifecycleEvents
        {
            get { return new CentralAgentLifecycleRepository(GetContextWithConnectionString()); }
        }

        public CentralAgentActivityRepository CentralAgentActivityEvents
        {
            get { return new CentralAgentActivityRepository(GetContextWithConnectionString()); }
        }

        public CentralCostRepository CentralCosts
        {
            get { return new CentralCostRepository(GetContextWithConnectionString()); }
        }

        public LlmServiceCatalogRepository LlmServiceCatalog
        {
            get { return new LlmServiceCatalogRepository(GetContextWithConnectionString()); }
        }

        public UsageRepository Usage
        {
            get { return new UsageRepository(GetContextWithConnectionString()); }
        }

        public LlmLicenseCreditRepository LlmLicenseCredits
        {
            get { return new LlmLicenseCreditRepository(GetContextWithConnectionString()); }
        }

        public LlmLicenseControlRepository LlmLicenseControls
        {
            get { return new LlmLicenseControlRepository(GetContextWithConnectionString()); }
        }

        public SignupStripeEventRepository SignupStripeEvents
        {
            get { return new SignupStripeEventRepository(GetContextWithConnectionString()); }
        }

        public AiUsageReportRepository AiUsageReports
        {
            get { return new AiUsageReportRepository(GetContextWithConnectionString()); }
        }

        public CentralEmailNotificationRepository CentralEmailNotifications
        {
            get { return new CentralEmailNotificationRepository(GetContextWithConnectionString()); }
        }

        public WeeklyReportLogRepository WeeklyReportLogs
        {
            get { return new WeeklyReportLogRepository(GetContextWithConnectionString()); }
        }

        public WeeklyReportRecipientRepository WeeklyReportRecipients
        {
            get { return new WeeklyReportRecipientRepository(GetContextWithConnectionString()); }
        }

        public SaasSuperAdminRepository SaasSuperAdmins
        {
            get { return new SaasSuperAdminRepository(GetContextWithConnectionString()); }
        }

        public SupportingFileRepository SupportingFiles
        {
            get { return new SupportingFileRepository(GetContextWithConnectionString()); }
        }

        public BpmnDiagramRevisionRepository BpmnDiagramRevisions
        {
            get { return new BpmnDiagramRevisionRepository(GetContextWithConnectionString()); }
        }

        public BpmnApprovalRepository BpmnApprovals
        {
            get { return new BpmnApprovalRepository(GetContextWithConnectionString()); }
        }

        public BpmnAuditEventRepository BpmnAuditEvents
        {
            get { return new BpmnAuditEventRepository(GetContextWithConnectionString()); }
        }

        public BpmnCommentRepository BpmnComments
        {
            get { return new BpmnCommentRepository(GetContextWithConnectionString()); }
        }

        public BpmFeedbackRepository BpmFeedbacks
        {
            get { return new BpmFeedbackRepository(GetContextWithConnectionString()); }
        }

        public UserRepository Users
        {
            get 
            {
                // The user repository gets the profile that LoadPermissions built from the users
                // table, including the role id as adjusted there, for example 0 for a disabled
                // user.
                return new UserRepository(GetContextWithConnectionString(), Permissions);
            }
        }
        public UserSettingRepository UserSettings
        {
            get
            {
                // Like the other user- and tenant-scoped repositories in this group, it is given
                // both a new context and the profile.
                return new UserSettingRepository(GetContextWithConnectionString(), Permissions);
            }
        }
        public TenantUserSettingRepository TenantUserSettings
        {
            get
            {
                return new TenantUserSettingRepository(GetContextWithConnectionString(), Permissions);
            }
        }
        public TenantRepository Tenants
        {
            get
            {
                // Repeated reads of Tenants yield separate repositories and contexts, so an entity
                // read through one instance and saved through another is not tracked by the
                // second.
                return new TenantRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public ProjectSettingRepository ProjectSettings
        {
            get
            {
                return new ProjectSettingRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public AppSettingRepository AppSettings
        {
            get
            {
                return new AppSettingRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public TenantSettingRepository TenantSettings
        {
            get
            {
                return new TenantSettingRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public ServerSettingRepository ServerSettings
        {
            get
            {
                return new ServerSettingRepository(GetContextWithConnectionString(), Permissions);
            }
        }
        
        public UserTenantRepository UserTenants
        {
            get
            {
                return new UserTenantRepository(GetContextWithConnectionString(), Permissions);
            }
        }
        public RoleRepository Roles
        {
            get
            {
                // Built from the context alone, unlike the user and tenant repositories around it,
                // which also receive the profile.
                return new RoleRepository(GetContextWithConnectionString());
            }
        }
        
        public DatasetRepository Datasets
        {
            get
            {
                // The copy methods below read datasets through this getter, so the destination of
                // CopyInvestigation is loaded by a repository that holds the profile.
                return new DatasetRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasetVarientInfoRepository DatasetVariants
        {
            get
            {
                return new DatasetVarientInfoRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasetActivityInfoRepository DataseActivityInfos
        {
            get
            {
                return new DatasetActivityInfoRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasetEdgeInfoRepository DatasetEdgeInfos
        {
            get
            {
                return new DatasetEdgeInfoRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasetAlarmRepository DatasetAlarms
        {
            get
            {
                return new DatasetAlarmRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public AlarmRepository Alarms
        {
            get
            {
                return new AlarmRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasourceRepository Datasources
        {
            get
            {
                return new DatasourceRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public GatewayJobRepository GatewayJobs
        {
            get
            {
                return new GatewayJobRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public GatewayJobExecutionRepository GatewayJobExecutions
        {
            get
            {
                return new GatewayJobExecutionRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public InvestigationRepository Investigations
        {
            get
            {
                // CopyNotebook, CopyInvestigationNotebooks and CopyInvestigation all load
                // investigations through this getter, each call creating its own repository and
                // context.
                return new InvestigationRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public InvestigationFolderRepository InvestigationFolders
        {
            get
            {
                return new InvestigationFolderRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public NotebookRepository Notebooks
        {
            get
            {
                // Notebooks gets the profile, whereas NotebookExecutions and NotebookSync below
                // receive only a context.
                return new NotebookRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public NotebookExecutionRepository NotebookExecutions
        {
            get { return new NotebookExecutionRepository(GetContextWithConnectionString()); }
        }

        public NotebookSyncRepository NotebookSync
        {
            get { return new NotebookSyncRepository(GetContextWithConnectionString()); }
        }

        public BlockRepository Blocks
        {
            get
            {
                return new BlockRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public BlockTemplateRepository BlockTemplates
        {
            get
            {
                return new BlockTemplateRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public ProjectRepository Projects
        {
            get
            {
                return new ProjectRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public ProjectPermissionRepository ProjectPermissions
        {
            get
            {
                return new ProjectPermissionRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DashboardRepository Dashboards
        {
            get
            {
                return new DashboardRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DashboardPanelRepository DashboardPanels
        {
            get
            {
                return new DashboardPanelRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public ActionLogRepository ActionLogs
        {
            get
            {
                // Constructed without the profile, as are the other log-style repositories such as
                // GlobalLogs further down.
                return new ActionLogRepository(GetContextWithConnectionString());
            }
        }

        public TasksRepository Tasks
        {
            get
            {
                return new TasksRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public TagRepository Tags
        {
            get
            {
                return new TagRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public TagObjectRepository TagObjects
        {
            get
            {
                return new TagObjectRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public RecommendationRepository Recommendations
        {
            get
            {
                return new RecommendationRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public GroupRepository Groups
        {
            get
            {
                return new GroupRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public AlertJobRepository AlertJobs
        {
            get
            {
                return new AlertJobRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public AlertSentRepository AlertSent
        {
            get
            {
                return new AlertSentRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public AlertActionLogRepository AlertActionLog
        {
            get
            {
                // Same pattern as the other alert getters: a new context plus the profile on each
                // access.
                return    new AlertActionLogRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public EntityLinkRepository EntityLinks
        {
            get
            {
                return new EntityLinkRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public TinyUrlRepository TinyUrls
        {
            get
            {
                return new TinyUrlRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public EntityGroupRepository EntityGroups
        {
            get
            {
                return new EntityGroupRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasetPipelineRepository DatasetPipelines
        {
            get
            {
                return new DatasetPipelineRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasetPipelineQueueRepository DatasetPipelineQueue
        {
            get
            {
                return new DatasetPipelineQueueRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasetSelectorRepository DatasetSelectors
        {
            get
            {
                return new DatasetSelectorRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public EnrichmentRepository Enrichments
        {
            get
            {
                return new EnrichmentRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public PackageRepository Packages
        {
            get
            {
                return new PackageRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public EnrichmentNotebookRepository EnrichmentNotebooks
        {
            get
            {
                return new EnrichmentNotebookRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public EnrichmentBlockRepository EnrichmentBlocks
        {
            get
            {
                return new EnrichmentBlockRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public EnrichmentModelRepository EnrichmentModels
        {
            get
            {
                // Unlike the other enrichment repositories around it, this one is given no
                // PermissionProfile.
                return new EnrichmentModelRepository(GetContextWithConnectionString());
            }
        }

        public BackgroundRunnerHealthRepository BackgroundRunnerHealth
        {
            get
            {
                // Receives only a context; the health repository is not scoped by the profile.
                return new BackgroundRunnerHealthRepository(GetContextWithConnectionString());
            }
        }

        public DatasetAttributeViewRepository DatasetAttributeViews
        {
            get
            {
                return new DatasetAttributeViewRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public DatasetUserActivityRepository DatasetUserActivities
        {
            get
            {
                return new DatasetUserActivityRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public UserFavoriteRepository UserFavorites
        {
            get
            {
                return new UserFavoriteRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public NotebookTemplateRepository NotebookTemplates
        {
            get
            {
                // Notebook templates are built without the profile, unlike Notebooks.
                return new NotebookTemplateRepository(GetContextWithConnectionString());
            }
        }

        public GatewayJobActionRepository GatewayJobActions
        {
            get
            {
                return new GatewayJobActionRepository(GetContextWithConnectionString());
            }
        }

        public ChatbotResultRepository ChatbotResults
        {
            get
            {
                return new ChatbotResultRepository(GetContextWithConnectionString());
            }
        }

        public ChatNotebookHistoriesRepository ChatNotebookHistories
        {
            get
            {
                return new ChatNotebookHistoriesRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        public ChatKnownPromptRepository ChatKnownPrompts
        {
            get
            {
                return new ChatKnownPromptRepository(GetContextWithConnectionString());
            }
        }

        public LicenseLookupRepository LicenseLookups
        {
            get
            {
                return new LicenseLookupRepository(GetContextWithConnectionString());
            }
        }

        public GlobalCopilotRunRepository GlobalCopilotRuns
        {
            get
            {
                return new GlobalCopilotRunRepository(GetContextWithConnectionString());
            }
        }

        public GlobalCopilotThreadRepository GlobalCopilotThreads
        {
            get { return new GlobalCopilotThreadRepository(GetContextWithConnectionString()); }
        }

        public GlobalLogRepository GlobalLogs
        {
            get
            {
                return new GlobalLogRepository(GetContextWithConnectionString());
            }
        }

        public EtlDatasourceRepository EtlDatasources
        {
            get
            {
                return new EtlDatasourceRepository(GetContextWithConnectionString());
            }
        }

        public AppRepository Apps
        {
            get { return new AppRepository(GetContextWithConnectionString(), Permissions); }
        }

        public AppPermissionRepository AppPermissions
        {
            get { return new AppPermissionRepository(GetContextWithConnectionString(), Permissions); }
        }

        /// <summary>
        /// Manage data for the valdetor Application... hence a special name
        /// </summary>
        public ValdetorApplicationRepository MindizeApps
        {
            // The property name differs from the returned type; callers reach
            // ValdetorApplicationRepository only through MindizeApps.
            get { return new ValdetorApplicationRepository(GetContextWithConnectionString(), Permissions); }
        }

        /// <summary>
        /// Storage of copilot data
        /// </summary>
        public CopilotNotebookRunRepository CopilotNotebookRuns
        {
            get
            {
                // Receives only a context, like the other copilot and assistant repositories
                // below.
                return new CopilotNotebookRunRepository(GetContextWithConnectionString());
            }
        }

        /// <summary>
        /// Another view of the chatbot repository
        /// </summary>
        public CopilotAssistantsRepository CopilotAssistants
        {
            get
            {
                return new CopilotAssistantsRepository(GetContextWithConnectionString());
            }
        }

        /// <summary>
        /// A different view of the chatbot repository
        /// </summary>
        public AssistantsRepository Assistants
        {
            get
            {
                return new AssistantsRepository(GetContextWithConnectionString());
            }
        }

        public EasyValdetorRepository EasyValdetors
        {
            get
            {
                return new EasyValdetorRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        /// <summary>
        /// Only used by the AI Councel... used when debugging copilot instances
        /// </summary>
        public LlmProviderRepository LlmProviders
        {
            get
            {
                // This getter and the two that follow pass the profile along with the context.
                return new LlmProviderRepository(GetContextWithConnectionString(), Permissions);
            }
        }


        /// <summary>
        /// Only used by the AI Councel... used when debugging copilot instances
        /// </summary>
        public AiChoiceRepository AiChoices
        {
            get
            {
                return new AiChoiceRepository(GetContextWithConnectionString(), Permissions);
            }
        }

        /// <summary>
        /// Only used by the AI Councel... used when debugging copilot instances
        /// </summary>
        public LlmModelRepository LlmModels
        {
            get
            {
                return new LlmModelRepository(GetContextWithConnectionString(), Permissions);
            }
        }
        /// <summary>
        /// Manage the cleanup scripts that are used to fix data
        /// </summary>
        public CleanupScriptsHelper CleanupScrtipts
        {
            get
            {
                // Does not create a ValdetorContext. It resolves a connection string with the same
                // precedence as the other lookups and gives that string to CleanupScriptsHelper.
                // The guard throws only when both values are null; the instance value, when
                // present, is never empty because the constructors skip empty input.
                if ((NonStaticConnectionString == null) && (StaticConnectionString == null))
                {
                    throw new ArgumentNullException(nameof(StaticConnectionString));
                }
                string connectionString = StaticConnectionString;

                // Example: with an instance string set and a static string also set, the instance
                // string is used; with no instance string, the static one is used.
                if (!String.IsNullOrEmpty(NonStaticConnectionString))
                {
                    connectionString = NonStaticConnectionString;
                }
                return new CleanupScriptsHelper(connectionString);
            }
        }

        /// <summary>
        /// Get the database connection string
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {
            // Precedence is the instance string, then the static string, then
            // ArgumentNullException. Example: an instance built with no argument while
            // StaticConnectionString is set returns the static value unchanged.
            string connectionString = NonStaticConnectionString;

            if (String.IsNullOrEmpty(connectionString))
            {
                connectionString = StaticConnectionString;
            }
            if (String.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(StaticConnectionString));
            }
            return connectionString;
        }

        /// <summary>
        /// Create a ValdetorContext connected to the connection provided by the constructor
        /// </summary>
        /// <returns></returns>
        public ValdetorContext CreateCentralFunnelContext()
        {
            // Returns a new context on each call, and the caller owns it. This class never
            // disposes it, and Dispose below does nothing.
            return GetContextWithConnectionString();
        }

        /// <summary>
        /// Builds a fresh DbContextOptions on every call, and nothing is cached. The provider is
        /// chosen from the connection string text alone, so the same string always selects the same
        /// provider.
        /// </summary>
        private ValdetorContext GetContextWithConnectionString()
        {
            string connectionString = NonStaticConnectionString;

            if (String.IsNullOrEmpty(connectionString))
            {
                connectionString = StaticConnectionString;
            }

            if (String.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(StaticConnectionString));
            }
            var optionsBuilder = new DbContextOptionsBuilder<ValdetorContext>();

            // Any case-insensitive "Mode=" anywhere in the string, or an ending of ".db" or
            // ".db;", selects SQLite. Example: "Data Source=app.db" and "Data Source=app.db;" go
            // to SQLite. "Data Source=app.db; " with a trailing space and "Server=s;Database=d;"
            // both go to SQL Server.
            if (connectionString.Contains("Mode=", StringComparison.OrdinalIgnoreCase)
                || connectionString.EndsWith(".db", StringComparison.OrdinalIgnoreCase)
                || connectionString.EndsWith(".db;", StringComparison.OrdinalIgnoreCase))
            {
                optionsBuilder.UseSqlite(connectionString);
            }
            else
            {
                // EF Core's retrying execution strategy re-runs operations that fail with
                // transient SQL Server errors, up to 10 retries, before the error reaches the
                // caller. Under this strategy, EF Core rejects transactions started by the caller
                // unless they run through the strategy's Execute.
                optionsBuilder.UseSqlServer(connectionString, x => x.EnableRetryOnFailure(10));
            }
            // Each context built here is independent. Two contexts made one after another do not
            // share tracked entities or a connection.
            return new ValdetorContext(optionsBuilder.Options);
        }

        /// <summary>
        /// Opens its own context and disposes it before returning. Include loads the Role
        /// navigation eagerly, so Role is still populated on the returned entity after the context
        /// is gone.
        /// </summary>
        public TblUser GetUserAndRole(Guid userId)
        {
            using (var connection = GetContextWithConnectionString())
            {
                if (connection != null)
                {
                    var count = connection.TblUsers.Count();
                    // FirstOrDefault gives null when no user row has this id; the method then
                    // returns that null.
                    return connection.TblUsers
                        .Include(user => user.Role)
                        .FirstOrDefault(p => p.UserId == userId);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the user and role with one context, then reads tenants with a second context. The
        /// result depends on three cases: an unknown id, a disabled user, or an enabled user whose
        /// role id decides the tenant query.
        /// </summary>
        private PermissionProfile LoadPermissions(Guid userId)
        {
            var user = GetUserAndRole(userId);
            // ValdetorUserId is always the requested id, even when the user row does not exist.
            PermissionProfile p = new PermissionProfile() { ValdetorUserId = userId, UserAndRoleData = user };

            if (p.UserAndRoleData == null)
            {
                // For an unknown user the profile has null UserAndRoleData, and TenantList is not
                // assigned here. Repositories receiving it see whatever PermissionProfile holds by
                // default for that property.
                return p;
            }

            // The role change affects only the loaded object. The context that read it is already
            // disposed, and nothing here saves it.
            if (p.UserAndRoleData.Disabled)
            {
                // The user is disabled. Change the role ID so that it doesn't match any permissions
                p.UserAndRoleData.RoleId = 0;
            }

            // Checked after the role reset, so a disabled user skips both tenant queries and falls
            // through to the empty list.
            if (!p.UserAndRoleData.Disabled)
            {
                using (var connection = GetContextWithConnectionString())
                {
                    // admins get access to everything

                    if (p.UserAndRoleData.RoleId == 10)
                    {
                        // Role 10 reads every tenant row. Other role ids go through the
                        // user-tenant join, including the 5 used by the parameterless constructor
                        // and the 0 given to disabled users.
                        p.TenantList = connection.TblTenants.ToArray();
                    }
                    else
                    {
                        // Inner join of user-tenant links to tenants on TenantId, filtered on the
                        // profile's UserId. No Distinct is applied, so the array has one entry per
                        // matching link row, and a user with no links gets an empty array.
                        p.TenantList = connection.TblUserTenants
                            .Join(connection.TblTenants, userTenant => userTenant.TenantId, tenant => tenant.TenantId,
                            (userTenant, tenant) => new { userTenant, tenant })
                            .Where(a => a.userTenant.UserId == p.UserId)
                            .Select(a => a.tenant)
                            .ToArray();
                    }
                }
            }
            else
            {
                // A disabled user always ends with an empty array rather than null.
                p.TenantList = Array.Empty<TblTenant>();
            }

            return p;
        }

        /// <summary>
        /// Empty. The contexts handed out by the getters and CreateCentralFunnelContext are not
        /// tracked, so disposing this object does not release them.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Copy a notebook on an investigation into a different investigation
        /// </summary>
        /// <param name="currentUserId"></param>
        /// <param name="sourceInvestigationId"></param>
        /// <param name="sourceNotebookId"></param>
        /// <param name="destinationInvestigationId"></param>
        /// <returns></returns>
        public CopyResult CopyNotebook(Guid currentUserId, Guid sourceInvestigationId, Guid sourceNotebookId, Guid destinationInvestigationId)
        {
            // Each repository access builds its own context, so the three lookups run on three
            // separate contexts. The loaded entities are therefore not tracked together.
            var sourceInvestigation = Investigations.Get(sourceInvestigationId);
            var sourceNotebook = Notebooks.Find(sourceNotebookId);
            var destinationInvestigation = Investigations.Get(destinationInvestigationId);

            // All three queries run before any check, even if the first returns null. The first
            // null found raises ArgumentNullException carrying that variable's name, for example
            // sourceNotebook.
            ArgumentNullException.ThrowIfNull(sourceInvestigation);
            ArgumentNullException.ThrowIfNull(sourceNotebook);
            ArgumentNullException.ThrowIfNull(destinationInvestigation);

            // Passes this instance, so CopyHelper can reach repositories built with the same
            // connection string and profile.
            return CopyHelper.CopyNotebook(this, currentUserId, sourceInvestigation, sourceNotebook, destinationInvestigation);
        }

        /// <summary>
        /// Copy all of the notebooks from the investigateion to another investigation
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="sourceInvestigationId"></param>
        /// <param name="destinationInvestigationId"></param>
        /// <returns></returns>
        public CopyResult CopyInvestigationNotebooks(Guid userId, Guid sourceInvestigationId, Guid destinationInvestigationId)
        {
            // Both investigations are loaded through separate Investigations accesses, and
            // therefore separate contexts, before either is checked.
            var sourceInvestigation = Investigations.Get(sourceInvestigationId);
            var destinationInvestigation = Investigations.Get(destinationInvestigationId);

            ArgumentNullException.ThrowIfNull(sourceInvestigation);
            ArgumentNullException.ThrowIfNull(destinationInvestigation);

            // The copy itself is done by CopyHelper; this method only loads and validates the two
            // investigations.
            return CopyHelper.CopyInvestigationNotebooks(this, userId, sourceInvestigation, destinationInvestigation);
        }

        /// <summary>
        /// Copy an investigation into a dataset. The investigation does not need to be in the dataset.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="sourceInvestigationId"></param>
        /// <param name="destinationDatasetId"></param>
        /// <returns></returns>
        public CopyResult CopyInvestigation(Guid userId, Guid sourceInvestigationId, Guid destinationDatasetId)
        {
            var sourceInvestigation = Investigations.Get(sourceInvestigationId);
            // The source comes from the Investigations getter and the destination from the
            // Datasets getter; both repositories receive Permissions.
            var destinationDataset = Datasets.Get(destinationDatasetId);

            ArgumentNullException.ThrowIfNull(sourceInvestigation);
            ArgumentNullException.ThrowIfNull(destinationDataset);

            // Both inputs are known to be non-null here. Any failure inside the copy comes from
            // CopyHelper, not from this method.
            return CopyHelper.CopyInvestigation(this, userId, sourceInvestigation, destinationDataset);
        }

        #endregion
    }
}
