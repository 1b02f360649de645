using LicenseSpring;
using Serilog;
using Serilog.Context;
using valdetor.Actions;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Runner;
using valdetor.Api.Client;
using valdetor.Blazor.Configuration;
using valdetor.Blazor.Configuration.IdentityModels;
using valdetor.BlockViews.Visualization.Export;
using valdetor.BpmnStudio.Resources;
using valdetor.BpmnStudio.Services;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.DatabaseUpgrade;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.DataDesigner.Blazor.Components.Layout;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Gateway.Models;
using valdetor.Helpers;
using valdetor.Installer;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Dashboard.Panels;
using valdetor.Studio.Dashboard.Panels.Calculator;
using valdetor.Studio.Dashboard.Panels.SingleValue;
using valdetor.Studio.Helpers;
using valdetor.Studio.Optimus;
using valdetor.Studio.Shared.Components.Notebook;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Pages.Project;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Services.AiInvestigation;
using valdetor.Studio.Shared.Services.ApiCache;
using valdetor.Studio.Shared.Services.AutoConfig;
using valdetor.Studio.Shared.Services.ColumnAnalysis;
using valdetor.Studio.Shared.Services.Migration;
using valdetor.Studio.Shared.Services.Preview;
using valdetor.Studio.Shared.Services.ServerConnections;
using valdetor.Studio.Shared.Services.SubProcessDetection;
using valdetor.Studio.Shared.Services.SubProcessDetection.EngineContract;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Types;
using valdetor.Studio.Website.Bot;
using valdetor.Studio.Website.Components;
using valdetor.Studio.Website.Helpers;
using valdetor.Studio.Website.Middleware;
using valdetor.Studio.Website.Services;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.Bot.Builder;
using Microsoft.Bot.Builder.Integration.AspNet.Core;
using Microsoft.Bot.Connector.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Web;
using Swashbuckle.AspNetCore.Swagger;
using System.Diagnostics.CodeAnalysis;
using valdetor.Studio.Api.Swagger;
using valdetor.Studio.Api.Handlers;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Data.Sqlite;
using valdetor.SecretsVault;
using valdetor.Studio.CoPilot;
using valdetor.SemanticKernel.ProcessMining.Services;


namespace valdetor.Studio.Website
{
	public class Program
	{

		public static void Main(string[] args)
		{
			try
			{
		/// ========================
		/// Prepare Builder and Settings
		/// ========================
		var builder = WebApplication.CreateBuilder(args);

		builder.Logging.ClearProviders();
		builder.Logging.AddSerilog();	// the host's own logs go to Serilog's sinks (whose filter drops the authorization service's)
		builder.Logging.AddFilter("Microsoft.AspNetCore.Authorization.DefaultAuthorizationService", LogLevel.Information);  // Enable authorization debugging
		builder.Logging.AddFilter("Microsoft.EntityFrameworkCore.Database.Command", LogLevel.Warning); // Hide SQL queries from Entity Framework Core logs()


		var isDesktop = ConfigurationStartupHelper.IsDesktop(args);
		ConfigurationStartupHelper.GetAppSettingsIntoValdetorStatic(builder, isDesktop);	// gets values for 'CyraNexStaticInfo'
		CyraNexStaticInfo.IsDesktop = isDesktop;

		// Configure server connection service (needed before Serilog initialization)
		var serverConnectionService = new ServerConnectionService();
		builder.Services.AddSingleton(serverConnectionService);
		Log.Information($"Configure: {nameof(ServerConnectionService)}");

		// Configure API connection service
		var apiConnectionService = new ApiConnectionService();
		builder.Services.AddSingleton(apiConnectionService);
		Log.Information($"Configure: {nameof(ApiConnectionService)}");

		// Configure BPMN Studio services (scoped per user session)
		builder.Services.AddScoped<BpmnSessionService>();
		builder.Services.AddScoped<BpmnTabService>();

		// Add AntDesign component services
		builder.Services.AddAntDesign();

		ConfigurationStartupHelper.InitializeSerilog("cyraNex", CyraNexStaticInfo.DefaultLoggingLevel, serverConnectionService);

		// Configure the mode and load settings
		if (isDesktop)
		{
			GlobalLogContext.PushProperty("ProductName", "Desktop");
			CyraNexStaticInfo.VaultName = "Desktop";
 			Log.Information($"VaultName: {CyraNexStaticInfo.VaultName}");
			InitializeSqliteDatabaseIfNeeded(CyraNexStaticInfo.VaultName);
		}
		else
		{
			GlobalLogContext.PushProperty("ProductName", "Enterprise");
		}

		Log.Information($"ProductName: {CyraNexStaticInfo.GetcyraNexModuleName()}, ProductDisplayName: {CyraNexStaticInfo.GetcyraNexModuleDisplayName()}");
		ConfigurationStartupHelper.SetProductVersion();

		/// ==========================
		/// Check License and create the web site
		/// ==========================
		if (!ConfigurationStartupHelper.CheckLicence(CyraNexStaticInfo.IsDesktop))
		{
			ConfigurationStartupHelper.ServeStaticLicenseErrorPage(args);
			return;
		}

		var license = valdetor.Engine.Licensing.LicenseHelper.GetCurrentLicense();

		//creates a secrets vault, this will cause errors if not found
		if (string.IsNullOrEmpty(CyraNexStaticInfo.VaultName))
		{
			Log.Error("The vault name hasn't been set in appsettings");
			ConfigurationStartupHelper.ServeStaticErrorPage(args);
			return;
		}

		ValdetorSecrets.Instance.Initialize(CyraNexStaticInfo.VaultName);
		Log.Information("ValdetorSecrets initialized");
		ValdetorDatabase.StaticConnectionString = ValdetorSecrets.Instance.SqlConnectionString;

		// Read IsMainServer from the secrets vault
		var isMainServerSecret = ValdetorSecrets.Instance.GetSecretValue("IsMainServer");
		if (!string.IsNullOrEmpty(isMainServerSecret) && bool.TryParse(isMainServerSecret, out var isMainServer))
		{
			CyraNexStaticInfo.IsMainServer = isMainServer;
			if (isMainServer)
			{
				Log.Warning($"========================================================");
				Log.Warning($"THIS IS THE MAIN DISTRIBUTION SERVER");
				Log.Warning($"========================================================");
				Log.Warning($"IsMainServer = TRUE");
				Log.Warning($"Template synchronization will be DISABLED");
				Log.Warning($"This server distributes templates to all other servers");
				Log.Warning($"========================================================");
			}
		}
		else
		{
			// Default to false if not configured (safer default - not main server)
			CyraNexStaticInfo.IsMainServer = false;
		}

		CyraNexStaticInfo.LocalStorageDirectory = ValdetorSecrets.Instance.GetSecretValue("LocalStorageDirectory");

		if (CyraNexStaticInfo.ApiBaseUrl == null)
		{
			Log.Error("CyraNexStaticInfo.ApiBaseUrl is null");
			ConfigurationStartupHelper.ServeStaticErrorPage(args);
			return;
		}

		GlobalTemplatesClient.BaseUrl = CyraNexStaticInfo.ApiBaseUrl;
		ActionRunner.BaseApiUrl = CyraNexStaticInfo.ApiBaseUrl;
		MindizeCopilotAssistantsClient.BaseUrl = CyraNexStaticInfo.ApiBaseUrl;

		var packaging = new DashboardPanelCalculator();

		valdetor.Studio.Types.CyraNexStaticInfo.IsValdetorSass = false;  // Default: not running as SaaS
		var valdetorSAAS = ValdetorSecrets.Instance.GetSecretValue("valdetorSAAS");
		if (!string.IsNullOrWhiteSpace(valdetorSAAS) && bool.TryParse(valdetorSAAS, out var isValdetorSAAS))
		{
			CyraNexStaticInfo.IsValdetorSass = isValdetorSAAS;
		}

		// Check Offline Mode setting from the secrets vault
		// Offline mode is configurable (default false)
		CyraNexStaticInfo.IsOfflineMode = false;  // Default to false
		var offlineModeSecret = ValdetorSecrets.Instance.GetSecretValue("Enterprise:OfflineMode");
		if (!string.IsNullOrWhiteSpace(offlineModeSecret) && bool.TryParse(offlineModeSecret, out var isOfflineMode))
		{
			CyraNexStaticInfo.IsOfflineMode = isOfflineMode;
			if (isOfflineMode)
			{
				Log.Information("Offline Mode is ENABLED - network-dependent features will be disabled");
			}
		}

		// Enable telemetry by default for ALL modes (SaaS, Desktop, and Enterprise)
		CyraNexStaticInfo.IsTelemetryEnabled = true;

		// Disable telemetry when offline mode is enabled
		if (CyraNexStaticInfo.IsOfflineMode)
		{
			CyraNexStaticInfo.IsTelemetryEnabled = false;
			Log.Information("Telemetry is DISABLED (offline mode is enabled)");
		}

		StartupHelpers.AddSecretsToConfiguation(builder.Configuration);
		StartupHelpers.ConfigureServices(builder.Services, builder.Configuration);
		var scriptDir = builder.Configuration["ScriptsDirectory"];
		if (!string.IsNullOrEmpty(scriptDir))
		{
			Log.Information($"Using configured ScriptsDirectory from appsettings");
		}
		else if (isDesktop)
		{
			scriptDir = Path.Combine(AppContext.BaseDirectory, "..", "Scripts");
		}
		else
		{
			scriptDir = Path.Combine(AppContext.BaseDirectory, "daltaRex", "Scripts");
		}

		Log.Information($"ScriptDir: {scriptDir}");
		if (ValdetorSecrets.Instance.IsSqlite)
		{
			Log.Information($"UpgradeDatabase: SKIPPED - SQLite database (upgrade scripts not applicable)");
		}
		else
		{
			UpgradeDatabase(scriptDir);
		}
		if (ValdetorSecrets.Instance.IsSqlite)
		{
			Log.Information($"CleanupDatabase: SKIPPED - SQLite database (cleanup scripts not applicable)");
		}
		else
		{
			CleanupDatabase();
		}

		// Desktop: Run startup sync if network available, otherwise fall back to offline package
		if (valdetor.Studio.Types.CyraNexStaticInfo.IsDesktop)
		{
			Log.Information($"Configure: Desktop startup sync - syncing templates and copilot assistants...");
			try
			{
				var dbService = new ValdetorDbService();
				dbService.InitFullPermissions(ValdetorSecrets.Instance.SqlConnectionString);

				var hasNetwork = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
				var offlinePackageDir = Path.Combine(AppContext.BaseDirectory, "OfflinePackage");
				var hasOfflinePackage = Directory.Exists(Path.Combine(offlinePackageDir, "templates"));

				bool syncSucceeded = false;

				if (hasNetwork)
				{
					// Has network — try syncing from the main server (with timeout)
					Log.Information($"Configure: Network available - syncing from API");
					var syncTimeout = TimeSpan.FromSeconds(10);
					using var syncCts = new System.Threading.CancellationTokenSource(syncTimeout);
					var syncTask = Task.Run(async () =>
					{
						var templateService = new TemplateSyncService(dbService);
						var templateResult = await templateService.SyncServerTemplates();
						var count = templateResult;
						Log.Information($"Configure: Template sync complete - {{TemplateCount}} templates synchronized", count);
						syncCts.Token.ThrowIfCancellationRequested();
						await CopilotAssistantsSyncService.UpdateMelletraCopilotAssistantsAsync(dbService);
						Log.Information($"Configure: Copilot assistant sync complete");
					}, syncCts.Token);
					try
					{
						if (syncTask.Wait(syncTimeout))
						{
							Log.Information($"Configure: Desktop startup sync completed");
							syncSucceeded = true;
						}
						else
						{
							Log.Warning($"Configure: Desktop startup sync timed out after {{Timeout}}s - will try offline package", syncTimeout.TotalSeconds);
						}
					}
					catch (AggregateException syncEx)
					{
						Log.Warning(syncEx, $"Configure: Desktop startup sync failed - will try offline package");
					}
				}

				// If sync failed or no network, try offline package
				if (!syncSucceeded && hasOfflinePackage)
				{
					Log.Information($"Configure: Using offline package for templates and assistants");
					valdetor.Studio.Types.CyraNexStaticInfo.IsOfflineMode = !hasNetwork;

					// Import offline templates and assistants
					var templateResult = OfflineTemplateImporter.Import(dbService, offlinePackageDir);
					Log.Information($"Configure: Offline template import complete - {templateResult.Inserted} added, {templateResult.Updated} updated, {templateResult.Deleted} deleted");

					var assistantResult = OfflineAssistantImporter.Import(dbService, offlinePackageDir);
					Log.Information($"Configure: Offline assistant import complete - {assistantResult.Inserted} added, {assistantResult.Updated} updated, {assistantResult.Deleted} deleted");
				}
				else if (!syncSucceeded && !hasOfflinePackage)
				{
					Log.Warning($"Configure: No successful sync and no OfflinePackage found. Starting with cached templates if available.");
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Configure: Desktop startup sync failed - continuing with cached templates");
			}
		}
		else
		{
			// Enterprise/Server: Fire-and-forget template sync in background
			// This runs after the app starts to avoid blocking deployment with failed sync attempts
			Log.Information($"Configure: Template startup synchronization");
			_ = Task.Run(async () =>
			{
				try
				{
					// Give the app time to fully start before syncing
					await Task.Delay(5000);
					await TemplateStartupHelper.SyncTemplatesOnStartupAsync(CyraNexStaticInfo.IsMainServer);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error in background template sync on startup");
				}
			});
			Log.Information($"Template startup sync initiated in background");
		}

		ConfigureWebServices(builder.Services, builder.Configuration);

		// Add authentication with the appropriate nonce cookie prefix from ConfigurationStartupHelper
		var noncePrefix = "ms-2025-04-04.";
		ConfigurationStartupHelper.ConfigureAuthenticationMode(builder, noncePrefix);

		Log.Information("Configure: FillPythonInstalledOptions");
		ConfigurationStartupHelper.FillPythonInstalledOptions();

		Log.Information("Configure: PopulateAdvanceUploaderSetting");
		ConfigurationStartupHelper.PopulateAdvanceUploaderSetting();

		Log.Information("Configure: InitializeExecutionQueue");
		InitializeExecutionQueue();

		// Set static wwwRoot path for file path resolution
		CyraNexStaticInfo.WwwRoot = builder.Environment.WebRootPath;

		// Set wwwRoot for template path discovery (NotebookTemplatesHelper)
		NotebookTemplatesHelper.WwwRoot = builder.Environment.WebRootPath;
		ProjectTemplateHelper.WwwRoot = builder.Environment.WebRootPath;
		Log.Information($"wwwRoot = {NotebookTemplatesHelper.WwwRoot}");

		// Template sync is managed by Windows service now that we're in a cluster
		Log.Information($"Template synchronization managed by Windows service");

		builder.Services.AddAuthentication()
			.AddScheme<AuthenticationSchemeOptions, CyraNexApiAuthenticationHandler>("CyraNexAPIAuthentication", null);

        // Serve static web assets from referenced projects
        builder.WebHost.UseStaticWebAssets();

		// Configure form options for large file uploads (1GB limit)
		builder.Services.Configure<FormOptions>(options =>
		{
			options.MultipartBodyLengthLimit = 1073741824; // 1GB in bytes
		});

		// Configure Kestrel for large file uploads
		builder.WebHost.ConfigureKestrel(options =>
		{
			options.Limits.MaxRequestBodySize = 1073741824; // 1GB in bytes
		});

		builder.Services.AddControllers();

		// Configure Teams Bot from server settings
		if (!valdetor.Studio.Types.CyraNexStaticInfo.IsDesktop)
		{

			var teamsBotAppId = valdetor.Studio.Helpers.ServerSettingsTableHelper.GetServerSettingValue("TeamsBotAppId") ?? string.Empty;
			if (!string.IsNullOrEmpty(teamsBotAppId))
			{

				var teamsBotPassword = valdetor.Studio.Helpers.ServerSettingsTableHelper.GetServerSettingValue("TeamsBotAppPassword") ?? string.Empty;
				var teamsBotTenantId = valdetor.Studio.Helpers.ServerSettingsTableHelper.GetServerSettingValue("TeamsBotTenantId") ?? string.Empty;

				// Set configuration values for Bot Framework
				builder.Configuration["MicrosoftAppType"] = "SingleTenant";
				builder.Configuration["MicrosoftAppId"] = teamsBotAppId;
				builder.Configuration["MicrosoftAppPassword"] = teamsBotPassword;
				builder.Configuration["MicrosoftAppTenantId"] = teamsBotTenantId;

				// Register Bot services
				builder.Services.AddSingleton<BotFrameworkAuthentication, ConfigurationBotFrameworkAuthentication>();
				builder.Services.AddSingleton<IBotFrameworkHttpAdapter, AdapterWithErrorHandler>();
				builder.Services.AddSingleton<BotConversationStore>();
				builder.Services.AddSingleton<BotApiKeyResolver>();
				builder.Services.AddSingleton<BotAgentService>();
				builder.Services.AddTransient<IBot, ValdetorCopilotBot>();

				Log.Information($"Teams Bot configured with App ID: {teamsBotAppId}");
			}
			else
			{
				Log.Warning($"Teams Bot: No App ID configured in server settings. Bot endpoint disabled.");
			}
		}

 		builder.Services.AddRazorComponents()
			.AddInteractiveServerComponents(options =>
			{
				// Configure Blazor Server circuit options for long-running operations
				options.JSInteropDefaultCallTimeout = TimeSpan.FromMinutes(30); // Increased from default 1 minute
				options.DetailedErrors = builder.Environment.IsDevelopment();
			})
			.AddHubOptions(options =>
			{
				// Configure SignalR timeouts for long-running operations like file uploads
				options.ClientTimeoutInterval = TimeSpan.FromMinutes(30); // Increased from default 30 seconds
			})
			.AddMicrosoftIdentityConsentHandler();

		builder.Services.AddRazorPages().WithRazorPagesRoot("/Components/Pages");

		// Configure Swagger/OpenAPI for the public Data API
		builder.Services.ConfigurePublicApiSwagger();

		builder.Services.AddHttpClient();
		builder.Services.AddHttpContextAccessor();
		builder.Services.AddDistributedMemoryCache();
		builder.Services.AddSession(options =>
		{
			options.IdleTimeout = TimeSpan.FromMinutes(30);
			options.Cookie.HttpOnly = true;
			options.Cookie.IsEssential = true;
		});

		// Add shared Project services
		builder.Services.AddScoped<MddProjectState>();
		builder.Services.AddScoped<MddTabService>();

		// Add Azure AD Configuration Service for per-tenant multi-tenant support
		builder.Services.AddScoped<valdetor.Studio.Website.Services.IAzureADConfigurationService, valdetor.Studio.Website.Services.AzureADConfigurationService>();

		// Add tenant cache service for async authentication
		builder.Services.AddMemoryCache();
		builder.Services.AddSingleton<ITenantCacheService, TenantCacheService>();
		Log.Information($"Configure:{nameof(TenantCacheService)}");

		// Register the Block Image Renderer Service for sharing (full-page screenshots of block results)
		builder.Services.AddScoped<IBlockImageRendererService, BlockImageRendererService>();
		Log.Information($"Configure:{nameof(BlockImageRendererService)}");

		// Register the SVG Image Renderer Service for fast server-side chart rendering
		builder.Services.AddSingleton<SvgImageRendererService>();
		builder.Services.AddSingleton<VisualizationExporter>();
		builder.Services.AddScoped<IFastBlockRendererService, FastBlockRendererService>();
		Log.Information($"Configure:{nameof(SvgImageRendererService)},{nameof(VisualizationExporter)},{nameof(FastBlockRendererService)} (fast SVG rendering)");

		// Register Performance Tracker Service for viewer performance metrics
		builder.Services.AddScoped<valdetor.Shared.Services.IPerformanceTracker, valdetor.Shared.Services.PerformanceTrackerService>();
		Log.Information($"Configure:{nameof(valdetor.Shared.Services.PerformanceTrackerService)}");

		builder.Services.AddDbContext<ValdetorContext>(options =>
		{
			var connStr = ValdetorSecrets.Instance.SqlConnectionString ?? throw new InvalidOperationException("SqlConnectionString is not configured");
			var isSqliteConnStr = connStr.Contains("Mode=", StringComparison.OrdinalIgnoreCase) ||
								  connStr.EndsWith(".db", StringComparison.OrdinalIgnoreCase) ||
								  connStr.EndsWith(".db;", StringComparison.OrdinalIgnoreCase);
			if (isSqliteConnStr)
			{
				options.UseSqlite(connStr);
				return;
			}
			options.UseSqlServer(connStr, x => x.EnableRetryOnFailure(10)); // Retry up to 10 times if SQL Server is still starting
		}, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

		// Dataset migration status and background migration service
		builder.Services.AddSingleton<DatasetMigrationStatusService>();
		builder.Services.AddSingleton<IDatasetMigrationStatusService>(sp => sp.GetRequiredService<DatasetMigrationStatusService>());
		builder.Services.AddSingleton<IDatasetMigrationStatusWriter>(sp => sp.GetRequiredService<DatasetMigrationStatusService>());
		builder.Services.AddSingleton<MigrationModeSettings>();
		builder.Services.AddSingleton<MigrationSweepCompletionSettings>();
		builder.Services.AddHostedService<DatasetMigrationHostedService>();
		Log.Information("Configure:DatasetMigrationHostedService (v360 cutover)");

		// Configure cookie authentication
		// Secure cookies are required everywhere except local development
		var isLocalDevEnvironment = builder.Environment.IsDevelopment() || builder.Environment.EnvironmentName == "Localhost";
		builder.Services.PostConfigure<CookieAuthenticationOptions>(
			CookieAuthenticationDefaults.AuthenticationScheme,
			options =>
			{
				options.Cookie.SecurePolicy = isLocalDevEnvironment ? CookieSecurePolicy.SameAsRequest : CookieSecurePolicy.Always;
				options.Cookie.HttpOnly = true;
				options.Cookie.SameSite = SameSiteMode.Lax;

				// Session timeout: 12 hours max session lifetime
				options.ExpireTimeSpan = TimeSpan.FromHours(12);
				options.SlidingExpiration = true;
			});
		Log.Information("Configured cookie security settings: {SecurePolicy}, HttpOnly, SameSite=Lax, 12hr timeout",
			isLocalDevEnvironment ? "SameAsRequest (localhost HTTP allowed)" : "HTTPS-only");

		// Configure Azure AD authentication schemes for all tenants
		var authBuilder = builder.Services.AddAuthentication();

		// Load all tenants with Azure AD authentication and register their schemes
		try
		{
			var authDatabase = new ValdetorDatabase();
			var azureADTenants = authDatabase.Tenants.GetAllTenants()
				.Where(t => t.AuthenticationMethod == "EntraID" || t.AuthenticationMethod == "AzureAD")  // Support both naming conventions
				.Where(t => !string.IsNullOrEmpty(t.AuthenticationSettings))
				.ToList();

			foreach (var tenant in azureADTenants)
			{
				try
				{
					if (string.IsNullOrEmpty(tenant.AuthenticationSettings))
					{
						continue;
					}

					// Capture tenant name for use in the event handlers
					var currentTenantName = tenant.Name;

					// Parse Azure AD configuration
					var config = System.Text.Json.JsonSerializer.Deserialize<valdetor.Studio.Website.Services.AzureADConfig>(tenant.AuthenticationSettings);
					if (config == null || string.IsNullOrEmpty(config.TenantId) || string.IsNullOrEmpty(config.ClientId) || string.IsNullOrEmpty(config.ClientSecret))
					{
						continue;
					}

					// Register tenant-specific OIDC scheme
					var schemeName = $"AzureAD-{currentTenantName}";

					authBuilder.AddOpenIdConnect(schemeName, $"{tenant.DisplayName} Azure AD Login", options =>
					{
						options.Authority = "https://login.microsoftonline.com/" + config.TenantId + "/v2.0";
						options.ClientId = config.ClientId;
						options.ClientSecret = config.ClientSecret;


						options.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
						options.ResponseType = "code";
						options.SaveTokens = false;
						options.UsePkce = true;
						options.CallbackPath = $"/company/{currentTenantName}/signin-oidc";
						options.SignedOutCallbackPath = $"/company/{currentTenantName}/signout-callback-oidc";
						options.RemoteSignOutPath = $"/company/{currentTenantName}/signout-oidc";

						// Clear existing scopes and add required ones
						options.Scope.Clear();
						options.Scope.Add("openid");
						options.Scope.Add("profile");
						options.Scope.Add("email");

						options.TokenValidationParameters.ValidateIssuer = true;
						options.TokenValidationParameters.ValidIssuers = new[] {
							"https://login.microsoftonline.com/" + config.TenantId + "/v2.0",
							"https://sts.windows.net/" + config.TenantId + "/"
						};

						// Add audience validation
						options.TokenValidationParameters.ValidateAudience = true;
						options.TokenValidationParameters.ValidAudiences = new[] { config.ClientId };

						options.TokenValidationParameters.ValidateLifetime = true;
						options.TokenValidationParameters.ClockSkew = TimeSpan.FromMinutes(5);
						options.TokenValidationParameters.NameClaimType = "preferred_username";

					options.Events = new OpenIdConnectEvents
					{
						OnRedirectToIdentityProvider = context =>
						{
							// CRITICAL: Set tenant in authentication properties BEFORE OAuth redirect
							// This ensures the tenant information is serialized in the OAuth state and survives the roundtrip
							context.Properties.Items["tenant"] = currentTenantName;

							// Log redirect initiation for security audit trail
							Log.Information("Redirecting to Azure AD for tenant: {TenantName}, State will include tenant", currentTenantName);

							return Task.CompletedTask;
						},

				OnTokenValidated = context =>
				{
					var preferredUsername = context.Principal?.FindFirst("preferred_username")?.Value ??
										   context.Principal?.FindFirst("email")?.Value;

					var authenticatedUserEmail = preferredUsername;

					if (context.Properties == null || !context.Properties.Items.ContainsKey("tenant"))
					{
						Log.Error("CRITICAL: No tenant in authentication state for scheme {Scheme}. With tenant-specific callbacks, this should never happen.",
							context.Scheme.Name);
						context.Fail("No tenant information found in authentication state");
						return Task.CompletedTask;
					}

					// The tenant name travels in the authentication state
					var actualTenantName = context.Properties.Items["tenant"];

					Log.Information("Azure AD user authenticated for tenant {TenantName}: {Email}",
						actualTenantName, authenticatedUserEmail);

					// Add claims if we have user info
					if (!string.IsNullOrEmpty(authenticatedUserEmail))
					{
						var identity = context.Principal?.Identity as System.Security.Claims.ClaimsIdentity;
						if (identity != null)
						{
							try
							{
								// Look up user in valdetor database
								var database = new ValdetorDatabase();
								var user = database.Users.FindUserByEmail(authenticatedUserEmail);

								if (user != null)
								{
									// Add user claims from database
									identity.AddClaim(new System.Security.Claims.Claim("ValdetorUserId", user.UserId.ToString()));

									if (user.DisplayName != null)
									{
										identity.AddClaim(new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.Name, user.DisplayName));
									}
									else
									{
										identity.AddClaim(new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.Name, authenticatedUserEmail));
									}

									identity.AddClaim(new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.Email, user.Emails ?? authenticatedUserEmail));

									// Add role claim for authorization policies
									if (user.RoleId > 0)
									{
										var roleName = user.RoleId switch
										{
											valdetor.Roles.ValdetorRole.UserRoleId => "USER",
											valdetor.Roles.ValdetorRole.AnalystRoleId => "ANALYST",
											valdetor.Roles.ValdetorRole.ITAdminRoleId => "ITADMIN",
											valdetor.Roles.ValdetorRole.AdministratorRoleId => "ADMINISTRATOR",
											valdetor.Roles.ValdetorRole.TenantAdminId => "TENANTADMIN",
											valdetor.Roles.ValdetorRole.DeveloperId => "DEVELOPER",
											_ => "USER"
										};
										identity.AddClaim(new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.Role, roleName));
										Log.Information("Added role claim {Role} for user {Email}", roleName, authenticatedUserEmail);
									}

									Log.Information("Successfully mapped Azure AD user {Email} to valdetor user ID {UserId}",
										authenticatedUserEmail, user.UserId);
								}
								else
								{
										// User not found in valdetor database - deny authentication
										Log.Warning("Azure AD user {Email} not found in valdetor database for tenant {TenantName}. Authentication denied.",
											authenticatedUserEmail, actualTenantName);

										// Fail authentication - user must exist in database to be authorized for this tenant
										context.Fail($"User {authenticatedUserEmail} is not authorized to access this tenant. Please contact your administrator to set up your account.");
										return Task.CompletedTask;
									}
								}
							catch (Exception ex)
							{
								Log.Error(ex, "Error mapping Azure AD user {Email} to valdetor database", authenticatedUserEmail);
								context.Fail("Unable to verify the user account. Please try again later.");
								return Task.CompletedTask;
							}
						}
					}

					return Task.CompletedTask;
				},

					OnAuthenticationFailed = context =>
					{
						if ( context.Properties == null || ! context.Properties.Items.ContainsKey("tenant")) {
							Log.Error("CRITICAL: No tenant in authentication state for scheme {Scheme}. With tenant-specific callbacks, this should never happen.",
								context.Scheme.Name);
							// Fallback: redirect to AccessDenied since tenant is missing
							context.Response.Redirect("/Account/AccessDenied");
							context.HandleResponse();
							return Task.CompletedTask;
						}

						var tenantFromState = context.Properties.Items["tenant"];
						if (string.IsNullOrEmpty(tenantFromState))
						{
							Log.Error("CRITICAL: Tenant from state is null or empty in OnAuthenticationFailed for scheme {Scheme}",
								context.Scheme.Name);
							tenantFromState = "unknown";
						}

						// Log authentication failure with full context for security audit trail
						Log.Error("Azure AD authentication failed for tenant {TenantName}: {Error}",
							tenantFromState, context.Exception?.Message);

						// Redirect to error page with tenant information (preserved for better UX)
						context.Response.Redirect($"/Account/AccessDenied?error={Uri.EscapeDataString($"Azure AD authentication failed for tenant {tenantFromState}: {context.Exception?.Message ?? "Unknown error"}")}");
						context.HandleResponse();
						return Task.CompletedTask;
					},
				OnTicketReceived = context =>
				{
					if ( context.Properties == null || ! context.Properties.Items.ContainsKey("tenant")) {
						Log.Error("CRITICAL: No tenant in authentication state for scheme {Scheme}. With tenant-specific callbacks, this should never happen.",
							context.Scheme.Name);
						// Fallback: redirect to AccessDenied since tenant is missing
						context.Response.Redirect("/Account/AccessDenied");
						context.HandleResponse();
						return Task.CompletedTask;
					}

					var tenantFromState = context.Properties.Items["tenant"];
					if (string.IsNullOrEmpty(tenantFromState))
					{
						Log.Error("CRITICAL: Tenant from state is null or empty in OnTicketReceived for scheme {Scheme}",
							context.Scheme.Name);
						context.Response.Redirect("/Account/AccessDenied?error=Tenant+information+missing+from+authentication+state");
						context.HandleResponse();
						return Task.CompletedTask;
					}

					Log.Information("OnTicketReceived: Tenant from state: {TenantFromState}, Current: {CurrentTenant}",
						tenantFromState, currentTenantName);

					// Security: Verify callback path matches expected tenant-specific path
					var expectedCallbackPath = $"/company/{tenantFromState}/signin-oidc";
					var actualPath = context.HttpContext.Request.Path.Value ?? string.Empty;

					// Log if there's a path mismatch (could indicate security issue)
					if (!string.Equals(actualPath, expectedCallbackPath, StringComparison.OrdinalIgnoreCase))
					{
						Log.Warning("Callback path mismatch for tenant {Tenant}: Expected {Expected}, Actual {Actual}. This could indicate a routing issue or security concern.",
							tenantFromState, expectedCallbackPath, actualPath);
					}

					// Set the return URL to redirect back to the tenant's dashboard after successful authentication
					context.Properties.RedirectUri = $"/company/{tenantFromState}/Dashboard";

					// Store the correct tenant name in session for consistency
					context.HttpContext.Session.SetString("TenantName", tenantFromState);

					return Task.CompletedTask;
				},
				OnRemoteFailure = context =>
				{
					if ( context.Properties == null || ! context.Properties.Items.ContainsKey("tenant")) {
						Log.Error("CRITICAL: No tenant in authentication state for scheme {Scheme}. With tenant-specific callbacks, this should never happen.",
							context.Scheme.Name);
						// Fallback: redirect to AccessDenied since tenant is missing
						context.Response.Redirect("/Account/AccessDenied");
						context.HandleResponse();
						return Task.CompletedTask;
					}

					var tenantFromState = context.Properties.Items["tenant"];
					if (string.IsNullOrEmpty(tenantFromState))
					{
						Log.Error("CRITICAL: Tenant from state is null or empty in OnRemoteFailure for scheme {Scheme}",
							context.Scheme.Name);
						tenantFromState = "unknown";
					}

					Log.Error("Remote failure for tenant {TenantName}: {Error}", tenantFromState, context.Failure?.Message);

					// DIAGNOSTIC: Log what data is available in OnRemoteFailure
					Log.Information("OnRemoteFailure diagnostic: Tenant from state: {TenantFromState}, Current: {CurrentTenant}, State present: {StatePresent}, Items count: {ItemsCount}",
						tenantFromState,
						currentTenantName,
						context.Properties != null,
						context.Properties?.Items?.Count ?? 0);

					// Redirect to error page with tenant information (preserved for better UX)
					context.Response.Redirect($"/Account/AccessDenied?error={Uri.EscapeDataString($"Azure AD remote failure for tenant {tenantFromState}: {context.Failure?.Message ?? "Authentication failed"}")}");
					context.HandleResponse();
					return Task.CompletedTask;
				},
				OnRedirectToIdentityProviderForSignOut = context =>
				{
					// Redirect to AzureAD logout with prompt=select_account to skip confirmation
					Log.Information("Redirecting to Azure AD logout for tenant: {TenantName}", currentTenantName);

					// Build the post-logout redirect URI from the current request
					var request = context.Request;
					context.ProtocolMessage.PostLogoutRedirectUri = request.Scheme + "://" + request.Host + "/Account/LoggedOut";

					// Add prompt=select_account to auto-logout from AzureAD when user logs out locally
					context.ProtocolMessage.SetParameter("prompt", "select_account");

					return Task.CompletedTask;
				}
			};
			});

					Log.Information("Registered Azure AD authentication scheme '{SchemeName}' for tenant '{TenantName}'", schemeName, currentTenantName);
						}
						catch (Exception ex)
						{
							Log.Error(ex, "Failed to register Azure AD scheme for tenant: {TenantName}", tenant.Name);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Failed to load Azure AD tenants for authentication scheme registration");
				}

		// Add health check endpoints for Kubernetes readiness/liveness probes
		builder.Services.AddHealthChecks();

		var app = builder.Build();

		// Check disk space remaining in local storage
		try {
			var diskCheck = DiskSpaceUtility.CheckDiskSpace(CyraNexStaticInfo.LocalStorageDirectory);
			if (diskCheck)
			{
				CyraNexStaticInfo.LowDiskSpace = diskCheck;
			}
		}
		catch (Exception e)
		{
			Log.Error(e, "Error checking disk space remaining.");
		}

		// Start server cache monitoring
		var serverCacheMonitorService = new Studio.Shared.Services.ServerConnections.ServerCacheMonitorService(serverConnectionService);

		// Start API cache monitoring (for sitemap caching)
		var apiCacheMonitorService = new ApiCacheMonitorService();
		Log.Information("API Cache Monitor Service started");

		app.Use(async (context, next) =>
		{
			var requestUri = $"{context.Request.Scheme}://{context.Request.Host}{context.Request.PathBase}";
			Log.Information($"BaseUri: {requestUri}");

			var refinedUrl = UrlHelper.RefineUrl(requestUri);

			// Outside Desktop mode, the CyraNexBaseUrl secret takes the request URL only while none is stored;
			// a stored one is kept, and the web base URI is taken from it, whatever host a request names
			if (!isDesktop)
			{
				var existingBaseUrl = ValdetorSecrets.Instance.GetSecret("CyraNexBaseUrl");
				if (existingBaseUrl == null)
				{
					ValdetorSecrets.Instance.AddSecret("CyraNexBaseUrl", refinedUrl);
					Log.Information("Added CyraNexBaseUrl secret: {StudioBaseUrl}", refinedUrl);
				}
				else if (string.IsNullOrWhiteSpace(existingBaseUrl.SecretValue))
				{
					// Fill in the secret value when the stored value is blank
					ValdetorSecrets.Instance.UpdateSecret("CyraNexBaseUrl", refinedUrl);
					Log.Information("Updated CyraNexBaseUrl secret: {StudioBaseUrl}", refinedUrl);
				}
				else
				{
					requestUri = existingBaseUrl.SecretValue.TrimEnd('/');
				}
			}
			CyraNexStaticInfo.WebBaseUri = requestUri;

			await next();
		});

		ConfigurationStartupHelper.ConfigureLoggingParameters(app);

		// Configure Swagger middleware (must be before static files for proper routing)
		app.UseSwagger();
		app.UseSwaggerUI();

		// Configure the HTTP request pipeline.
		if (!valdetor.Studio.Types.CyraNexStaticInfo.IsDesktop )
		{
			if (app.Environment.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}
			else
			{
				app.UseExceptionHandler("/Error");
			}

			// Only use HTTPS redirection when not in desktop mode
			if (!isDesktop)
			{
			app.UseHsts();

				// Middleware to redirect external (non-localhost) HTTP requests to HTTPS
				// Local development on localhost stays on HTTP
				app.Use(async (context, next) =>
				{
					// Only enforce HTTPS for external (non-localhost) requests
					var host = context.Request.Host.Host.ToLowerInvariant();
					var isLocalhost = host == "localhost" || host == "127.0.0.1" || host == "::1";
					var isHttps = context.Request.IsHttps;

					// Allow HTTP for localhost and HTTPS for all requests
					// Redirect HTTP for non-localhost to HTTPS
					if (!isLocalhost && !isHttps)
					{
						var httpsUrl = $"https://{context.Request.Host}{context.Request.Path}{context.Request.QueryString}";
						context.Response.Redirect(httpsUrl, permanent: true);
						return;
					}

					await next();
				});
			}

			// Configure security headers
			// Skip CSP headers for Desktop mode and localhost to prevent mixed content errors
			app.Use(async (context, next) =>
			{
				try
				{
					// Check if request is for localhost - skip CSP headers to prevent mixed content errors
					var host = context.Request.Host.Host.ToLowerInvariant();
					var isLocalhost = host == "localhost" || host == "127.0.0.1" || host == "::1";

					// Set safe security headers that don't conflict with Blazor Server
					context.Response.Headers.Append("X-Content-Type-Options", "nosniff");
					context.Response.Headers.Append("X-Frame-Options", "SAMEORIGIN");

					// Set Content Security Policy based on deployment type
					// Skip CSP for Desktop mode and localhost development to prevent mixed content errors
					if (!isDesktop && !isLocalhost)
					{
						// Block mixed content and automatically upgrade insecure HTTP requests to HTTPS
						context.Response.Headers.Append("Content-Security-Policy",
							"block-all-mixed-content; upgrade-insecure-requests;");
					}

					context.Response.Headers.Append("Referrer-Policy", "no-referrer-when-downgrade");
					context.Response.Headers.Append("Permissions-Policy",
						"accelerometer=(), camera=(), geolocation=(), gyroscope=(), magnetometer=(), microphone=(), payment=(), usb=()");
				}
				catch (Exception exception)
				{
					// Log but do not fail the request if setting headers fails
					Log.Error(exception, "Error setting response headers in startup");
				}
				finally
				{
				    await next(context);
				}
			});
		}

		// Configure static files
		// Custom content type provider for .cjs files (not mapped by default)
		var provider = new FileExtensionContentTypeProvider();
		provider.Mappings[".cjs"] = "application/javascript";

		app.UseStaticFiles(new StaticFileOptions
		{
			ContentTypeProvider = provider,
			// Don't cache static files to ensure updates are loaded immediately
			OnPrepareResponse = ctx =>
			{
				ctx.Context.Response.Headers.CacheControl = "no-cache";
			}
		});

		app.UseRouting();

		// Schema-version guard: blocks requests when the database schema is behind the required version
		app.UseMiddleware<SchemaVersionGuardMiddleware>();

		// Add request localization middleware
		var supportedCultures = new[]
		{
			new System.Globalization.CultureInfo("en-US"),
			new System.Globalization.CultureInfo("de-DE"),
			new System.Globalization.CultureInfo("fr-FR"),
			new System.Globalization.CultureInfo("es-ES"),
			new System.Globalization.CultureInfo("nl-NL"),
			new System.Globalization.CultureInfo("tr-TR"),
			new System.Globalization.CultureInfo("ja-JP"),
			new System.Globalization.CultureInfo("da-DK")
		};

		var localizationOptions = new RequestLocalizationOptions
		{
			DefaultRequestCulture = new Microsoft.AspNetCore.Localization.RequestCulture("en-US"),
			SupportedCultures = supportedCultures,
			SupportedUICultures = supportedCultures
		};

		// Only use cookie if it exists; otherwise rely on the Accept-Language header
		localizationOptions.RequestCultureProviders = new List<Microsoft.AspNetCore.Localization.IRequestCultureProvider>
		{
			new Microsoft.AspNetCore.Localization.CookieRequestCultureProvider
			{
				CookieName = ".AspNetCore.Culture"
			},
			new Microsoft.AspNetCore.Localization.AcceptLanguageHeaderRequestCultureProvider()
		};

		app.UseRequestLocalization(localizationOptions);

		// Session and Cookie Authentication
		app.UseSession();  // Session-based tenant context

		// Cookie validation middleware
		app.UseCookieValidation();

		app.UseAuthentication();
		app.UseAuthorization();

		// Migration gate: holds requests while a blocking migration is active
		app.UseMiddleware<MigrationGateMiddleware>();

		// Routing for Controller, API
		app.MapControllers();

		app.MapControllerRoute(
			name: "api",
			pattern: "/api",
			defaults: null,
			constraints: null,
			dataTokens: null);

		app.MapRazorPages();

		app.UseAntiforgery();

		app.MapRazorComponents<valdetor.Studio.Website.Components.App>()
			// The three parts build into one library assembly, which may be added only once
			.AddAdditionalAssemblies(new[] { typeof(ValdetorLayout).Assembly, typeof(MddLayout).Assembly, typeof(BpmnStudioResources).Assembly }.Distinct().ToArray())
			.AddInteractiveServerRenderMode();

		// Health check endpoints for Kubernetes readiness and liveness probes
		app.MapHealthChecks("/health");

		// Map additional identity endpoints for login/logout when using per-tenant authentication
		if (CyraNexStaticInfo.AuthenticationMethod == AuthenticationType.PerTenantAuthentication)
		{
			app.MapAdditionalIdentityEndpoints();
		}
		else if (CyraNexStaticInfo.AuthenticationMethod == AuthenticationType.Desktop)
		{
			ConfigurationStartupHelper.MapDesktopLogin(app);
		}
		// ==============================
		// API ENDPOINTS CONFIGURATION
		// ==============================

		// Configure API middleware pipeline
		ConfigureApi(app);

		StartupHelpers.CleanTempDirectory();

		LoadCyraNexTypesForAssemblyLocator();

		ConfigurationStartupHelper.CreateServerStartedFile();

		// Start the web server
		app.Run();

		/// ==================
		/// When Server Terminates
		/// ==================

	} catch (Exception ex) {
		Log.Fatal(ex, "Host terminated unexpectedly");
		ConfigurationStartupHelper.ServeStaticErrorPage(args);
	} finally {
		Log.CloseAndFlush();
	}

	}

	static void UpgradeDatabase(string scriptDir)
	{
		var database = new ValdetorDatabase();

		var progress = new Progress<string>(Log.Information);

		Log.Information($"Configure: Upgrade Database");

		var upgradeHelper = new DatabaseUpgradeHelper(scriptDir, database.GetConnectionString());
		var version = SqlServerScriptHelper.GetVersion(database.GetConnectionString());
		Log.Information($"Current database version: {version}");
		CyraNexStaticInfo.DatabaseVersion = version.GetValueOrDefault();
		Log.Information($"UpgradeDatabase: RunSchemaQueries");
		upgradeHelper.RunSchemaQueries(progress);
		Log.Information($"UpgradeDatabase: RunDataQueries");
		upgradeHelper.RunDataQueries(progress);
	}

	static void CleanupDatabase()
	{
		var database = new ValdetorDatabase();
		database.CleanupScrtipts.RunNamedScript("RemoveDanglingDashboardPanels");
		database.CleanupScrtipts.RunNamedScript("DeleteOldBlocksNoLongerSupported");
		database.CleanupScrtipts.RunNamedScript("DeleteBlocksWithoutParent");
	}

	static void ConfigureApi(WebApplication app)
		{
			// Middleware to mark /api requests that don't reach an API controller as not found
			app.Use(async (context, next) =>
			{
				try
				{
					var endpoint = context.GetEndpoint();
					var url = context.Request.Path;

					if (url.Value?.StartsWith("/api") == true && endpoint is not null &&
						!endpoint.Metadata.Any(e => e is Microsoft.AspNetCore.Mvc.ApiControllerAttribute))
					{
						context.Response.StatusCode = 404;
					}
				}
				catch (Exception ex)
				{
					Serilog.Log.Error(ex, "Error parsing API endpoint in startup");
				}

				await next(context);
			});

			// Middleware to log API calls to the action log
			app.Use(async (context, next) =>
			{
				Microsoft.AspNetCore.Http.Endpoint? endpoint = null;
				try
				{
					endpoint = context.GetEndpoint();
					var url = context.Request.Path;

					if (url.Value?.StartsWith("/api") == true && endpoint is not null)
					{
						// Only log calls that reach an API controller
						if (endpoint.Metadata.Any(e => e is Microsoft.AspNetCore.Mvc.ApiControllerAttribute))
						{
							var actionLog = context.RequestServices.GetService<ActionLogScopedService>();
							actionLog?.LogSimpleAction("Navigation", $"API call to '{url.Value}'", "Web API");
						}
					}
				}
				catch (Exception ex)
				{
					Serilog.Log.Error(ex, "Error parsing API endpoint in startup");
				}

				await next();
			});
		}

	static void LoadCyraNexTypesForAssemblyLocator()
		{
			/// adding a line here will force the typed that are indirectly referenced in these assemblies to be loaded so that the output of AssemblySource.Instance.GetBlockTypesWithDescendants()
			var calculatorSingleValue = new DashboardPanelSingleValue();
			var calculateBlock = new CalculatorBlock();
			var filterBlock = new FilterBlock();
			var calculatorAttribute = new CalculatorAttributeMax();
			var filterVariant = new FilterTopVariants();
		}

	/// <summary>
	/// Initialize the execution queue for notebook processing
	/// </summary>
	static void InitializeExecutionQueue()
	{
		// Initialize ExecutionQueue with back-off pattern and fallback
		try
		{
			// Read thread count from configuration or use calculated default
			var instanceCount = 1;
			var configuredThreads = ValdetorSecrets.Instance.GetSecretValue("ExecutionQueueThreads");

			if (!string.IsNullOrWhiteSpace(configuredThreads) &&
				int.TryParse(configuredThreads, out var parsedThreads))
			{
				instanceCount = Math.Max(1, parsedThreads);
				Log.Information($"Using configured ExecutionQueue threads: {instanceCount}");
			}
			else
			{
				// Calculate based on available resources
				var processorCount = Environment.ProcessorCount;
				if (processorCount >= 2)
				{
					instanceCount = Math.Max(1, Math.Min(processorCount / 2, 4)); // 1-4 instances based on cores
					Log.Information($"Using calculated ExecutionQueue threads: {instanceCount} (ProcessorCount: {processorCount})");
				}
			}

			ExecutionQueue.Instance.StartExecution(instanceCount);
			ExecutionQueue.Instance.NotebookExecuteCompleted += Instance_NotebookExecuteCompleted;
			Log.Information($"Configure: Initialized Execution Queue with {instanceCount} thread(s)");
		}
		catch (Exception ex)
		{
			// Back-off pattern: try to recover with fallback configuration
			Log.Error(ex, "Failed to initialize ExecutionQueue - falling back to single-threaded mode");

			try
			{
				// Fallback to single-threaded mode as safe default
				ExecutionQueue.Instance.StartExecution(1);
				ExecutionQueue.Instance.NotebookExecuteCompleted += Instance_NotebookExecuteCompleted;
				Log.Warning("Configure: Initialized Execution Queue in fallback single-threaded mode");
			}
			catch (Exception fallbackEx)
			{
				Log.Fatal(fallbackEx, "Critical: Failed to initialize ExecutionQueue even in single-threaded mode");
				throw; // Re-throw if even fallback fails
			}
		}

		// Initialize ValdetorCache
		try
		{
			ValdetorCache.InitializeCache();
			Log.Information("Configure: Initialized Cache");
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Failed to initialize ValdetorCache");
			throw; // Cache is critical, re-throw
		}

		// Fire-and-forget: Clean up orphaned notebook execution cache records (runs in background, non-blocking)
		// Runs in background to avoid blocking server startup with database queries.
		Task.Run(async () =>
		{
			try
			{
				var databaseService = new ValdetorDatabase();
				var cleanedUpCount = await databaseService.NotebookExecutions.CleanupOrphanedExecutionsAsync();

				if (cleanedUpCount > 0)
				{
					Log.Warning($"Startup cleanup: removed {cleanedUpCount} orphaned notebook execution cache records");
				}
				else
				{
					Log.Information("Startup cleanup: no orphaned notebook execution cache records found");
				}
			}
			catch (Exception ex)
			{
				// Log but don't fail startup - this is a non-critical housekeeping operation
				Log.Error(ex, "Non-critical: Failed to clean up orphaned notebook execution cache records");
			}
		});

	}

	/// <summary>
	/// Static notebook execution completion handler
	/// </summary>
	static void Instance_NotebookExecuteCompleted(ValdetorNotebook executedNotebook, long durationMs)
	{
		try
		{
			var db = new ValdetorDatabase();

			if (executedNotebook != null)
			{
				// Record the execution time for this notebook
				UpdateCopilotNotebookRuns(executedNotebook, durationMs, db);

				// Generate and cache base knowledge for this notebook execution (fire-and-forget)
				// This pre-computes the JSON representation for fast assistant context retrieval
				_ = Task.Run(async () =>
				{
					try
					{
						var baseKnowledge = executedNotebook.GenerateBaseKnowledge();
						var baseKnowledgeJson = baseKnowledge.ToJson();

						await db.NotebookExecutions.UpsertAsync(
							executedNotebook.NotebookId,
							baseKnowledgeJson,
							DateTime.UtcNow,
							durationMs,
							baseKnowledge.CharCount,
							baseKnowledge.SectionCount,
							(int)baseKnowledge.EstimatedTokens);

						Log.Information("Cached base knowledge for notebook {NotebookId}: {SectionCount} sections, {CharCount} chars, {EstimatedTokens} tokens, {Duration}ms",
							executedNotebook.NotebookId,
							baseKnowledge.SectionCount,
							baseKnowledge.CharCount,
							(int)baseKnowledge.EstimatedTokens,
							durationMs);
					}
					catch (Exception ex)
					{
						Log.Error(ex, "Failed to cache base knowledge for notebook {NotebookId}", executedNotebook.NotebookId);
					}
				});
			}
		}
		catch (System.InvalidOperationException ex) when (ex.Message.Contains("Collection was modified"))
		{
			Log.Warning(ex, "Collection modification detected during notebook execution completion - this is typically harmless and will be retried");
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error in notebook execution completion handler for notebook: {NotebookId}", executedNotebook?.NotebookId);
		}
	}

	/// <summary>
	/// Records the execution time of a completed notebook.
	/// </summary>
	static bool UpdateCopilotNotebookRuns(ValdetorNotebook executedNotebook, long durationMs, ValdetorDatabase db)
	{
		db.Notebooks.AddExecutionTime(executedNotebook.NotebookId, durationMs);
		return true;

	}

	public static void ConfigureWebServices(IServiceCollection services, ConfigurationManager configuration)
	{
		// Configure SignalR for large messages
		services.AddSignalR(e => {
			e.MaximumReceiveMessageSize = 2147483647; //2GB - Allow browser to send 1GB files as Base64 (33% expansion)
		});
		Log.Information("Configure: SignalR");

		// Each Blazor circuit gets its own session, handed to it by the circuit handler
		services.AddScoped<ServerSession>();
		services.AddScoped<Microsoft.AspNetCore.Components.Server.Circuits.CircuitHandler, ValdetorCircuitHandler>();

		services.AddScoped<ActionDomainService>();
		Log.Information("Configure: ActionDomainService");

		// The action editor's step and trigger views, over every mapper list registered
		services.AddSingleton<valdetor.ActionViews.Steps.IValdetorActionStepViewMapperList, valdetor.ActionViews.Steps.ValdetorActionStepViewMapperList>();
		services.AddSingleton<valdetor.ActionViews.Triggers.IValdetorActionTriggerViewMapperList, valdetor.ActionViews.Triggers.ValdetorActionTriggerViewMapperList>();
		services.AddSingleton<valdetor.ActionViews.Steps.ValdetorActionStepViewFactory>();
		services.AddSingleton<valdetor.ActionViews.Triggers.ValdetorActionTriggerViewFactory>();

		// Register Optimus DatasourceService
		services.AddScoped<IDatasourceService, DatasourceService>();

		// API Parity Services
		services.AddScoped<ProjectService>();
		services.AddScoped<NotebookService>();
		services.AddScoped<TenantService>();
		services.AddScoped<UserService>();
		services.AddScoped<DesktopUserService>();
		services.AddScoped<InvestigationService>();
		services.AddScoped<DatasetUploadService>();
		// The upload folder the vault names (Desktop: FileUpload:UploadedFileDumpDir under the common application data)
		var uploadedFileDumpDir = configuration["FileUpload:UploadedFileDumpDir"];
		if (!string.IsNullOrEmpty(uploadedFileDumpDir))
		{
			DatasetUploadService.Initialize(uploadedFileDumpDir);
		}
		// SubProcessDetection Services
		services.AddScoped<EngineDiagnosticsClient>();
		services.AddScoped<IDatasetParquetPathResolver, DatasetParquetPathResolver>();
		services.AddScoped<IHealthCheckService, HealthCheckService>();
		services.AddScoped<ICopilotModelService, CopilotModelService>();
		services.AddScoped<ICopilotServiceFactory, CopilotServiceFactory>();
		services.AddScoped<IBpmnGenerationService, BpmnGenerationService>();
		Log.Information("Configure: Copilot Services (ICopilotModelService, ICopilotServiceFactory, IBpmnGenerationService)");

		// Process Mining Kernel Builder - Layer orchestration
		services.AddScoped<IProcessMiningKernelBuilder, ProcessMiningKernelBuilder>();
		Log.Information("Configure: Process Mining Kernel Builder (IProcessMiningKernelBuilder)");

		// Settings, Template, Enrichment, Dashboard, Block Services
		services.AddScoped<SettingsService>();
		services.AddScoped<TemplateService>();
		services.AddScoped<EnrichmentService>();
		services.AddScoped<DashboardService>();
		services.AddScoped<ReportPackageService>();
		services.AddScoped<BlockReorderService>();
		services.AddScoped<BlockService>();
		services.AddScoped<EnrichmentBlockService>();

		// Enrichment Model and Operator Services
		services.AddScoped<EnrichmentModelService>();
		services.AddScoped<EnrichmentOperatorService>();

		// The notebook's block views (filters, calculators, dataset operators, alerts, miscellaneous), which the
		// block API, the schema service and the render pages look operators up in
		services.AddSingleton<valdetor.BlockViews.IValdetorViewMapperList, valdetor.FilterViews.ValdetorViewMapperList>();
		services.AddSingleton<valdetor.BlockViews.IValdetorViewMapperList, valdetor.CalculatorViews.ValdetorViewMapperList>();
		services.AddSingleton<valdetor.BlockViews.IValdetorViewMapperList, valdetor.DatasetOperatorViews.ValdetorViewMapperList>();
		services.AddSingleton<valdetor.BlockViews.IValdetorViewMapperList, valdetor.AlertViews.ValdetorViewMapperList>();
		services.AddSingleton<valdetor.BlockViews.IValdetorViewMapperList, valdetor.MiscellaneousViews.ValdetorViewMapperList>();
		services.AddSingleton<valdetor.BlockViews.ValdetorViewFactory>();
		// The enrichment page's copy and paste of blocks and notebooks (the shared copy settings caches)
		services.AddSingleton<valdetor.Studio.Shared.Services.Copy.EnrichmentBlockCopyCache>();
		services.AddSingleton<valdetor.Studio.Shared.Services.Copy.EnrichmentNotebookCopyCache>();
		services.AddSingleton<valdetor.Shared.Services.BlockCopyService>();

		// Operator Schema Service
		services.AddScoped<valdetor.Studio.Shared.Services.OperatorSchemaService>();

		// Search Service
		services.AddScoped<valdetor.Studio.Website.Services.SearchService>();

		Log.Information("Configure: API Parity Services (Settings, Template, Enrichment, Dashboard, Block, Search)");

		// AI Project Services (CSV Analysis, Column Selection, Project Metadata)
		services.AddScoped<CsvAnalysisService>();
		services.AddScoped<LlmColumnSelectionService>();
		services.AddScoped<ColumnSelectionService>();
		services.AddScoped<ProjectMetadataGeneratorService>();
		services.AddScoped<AIProjectCreationService>();
		Log.Information("Configure: AI Project Services (CsvAnalysis, ColumnSelection, ProjectMetadata, AIProjectCreation)");

		// AI Investigation Services
		// The container host implementation is selected by appsettings:
		//   AiInvestigation:HostMode = "local" → LocalDockerHost
		//   AiInvestigation:HostMode = "http"  → HttpOrchestratorHost
		// Default when unset: "http".
		services.AddHttpClient();
		services.AddScoped<AiInvestigationRepository>();
		services.AddScoped<AiInvestigationInputRepository>();
		services.AddScoped<AiReportRepository>();
		var hostMode = configuration["AiInvestigation:HostMode"] ?? "http";
		if (string.Equals(hostMode, "local", StringComparison.OrdinalIgnoreCase))
		{
			services.AddScoped<IAiInvestigationContainerHost, LocalDockerHost>();
			Log.Information("Configure: AI Investigation container host = LocalDockerHost");
		}
		else
		{
			services.AddScoped<IAiInvestigationContainerHost, HttpOrchestratorHost>();
			Log.Information("Configure: AI Investigation container host = HttpOrchestratorHost");
		}
		services.AddScoped<AgentApiClient>();
		services.AddScoped<DatasetCsvLoader>();
		services.AddScoped<SandboxUploader>();
		services.AddScoped<IAiInvestigationService, AiInvestigationService>();
		Log.Information("Configure: AI Investigation Service (Phases 1-7 wired)");

		// Auto-Configuration Services
		services.AddAutoConfigServices();
		Log.Information("Configure: Auto-Configuration Services (Orchestrator, LLM services, Step implementations)");

		// Preview Services - Mock data for preview without calculation
		services.AddScoped<MockDataProvider>();
		Log.Information("Configure: Preview Services (MockDataProvider)");
	}

	#region Desktop Database Initialization

	/// <summary>
	/// Initializes SQLite database and secrets for desktop mode if needed.
	/// Uses a location under the common application data folder.
	/// </summary>
	static void InitializeSqliteDatabaseIfNeeded(string vaultName)
	{
		try
		{
			// Load vault settings to get SQLite connection
			var vaultSettings = VaultSettingsHelper.LoadSettings(vaultName);

			// Database path under common application data
			var userDbPath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				@"valdetor\galviZa\valdetor.db");

			string sqliteConnectionString;

			if (vaultSettings?.SqliteConnectionString != null)
			{
				// Use existing connection string from vault settings
				sqliteConnectionString = vaultSettings.SqliteConnectionString;

				// Ensure DatabaseProvider is set in vault settings for desktop mode
				if (vaultSettings.DatabaseProvider == null)
				{
					vaultSettings.DatabaseProvider = "Sqlite";
					VaultSettingsHelper.Save(vaultSettings, vaultName);
					Log.Information("Updated vault settings with DatabaseProvider=Sqlite");
				}
			}
			else
			{
				// Create default SQLite connection string
				var builder = new SqliteConnectionStringBuilder
				{
					DataSource = userDbPath,
					Mode = SqliteOpenMode.ReadWriteCreate,
					Cache = SqliteCacheMode.Shared // Shared cache
				};
				sqliteConnectionString = builder.ConnectionString;

				// Save to vault settings with DatabaseProvider
				vaultSettings ??= new VaultSettingsData();
				vaultSettings.SqliteConnectionString = sqliteConnectionString;
				vaultSettings.DatabaseProvider = "Sqlite";
				VaultSettingsHelper.Save(vaultSettings, vaultName);
				Log.Information("Created vault settings with SQLite connection");
			}

			// Check if database needs initialization
			if (!SqliteDatabaseNeedsCreation(sqliteConnectionString))
			{
				Log.Information("SQLite database already exists and has tables");

				// Apply any pending migrations
				var scriptsDir = FindScriptsDirectory();
				if (scriptsDir != null)
				{
					var migrationsDir = Path.Combine(scriptsDir, "Migrations");
					ApplySqliteMigrations(sqliteConnectionString, migrationsDir);
				}

				// Re-run seed data on every startup to ensure defaults exist
				Log.Information("Verifying Desktop seed data...");
				SqliteDatabaseSeeder.SeedData(sqliteConnectionString);
				Log.Information("Desktop seed data verified");

				// Verify secrets exist
				UpdateSqliteSecrets(sqliteConnectionString);
				Log.Information("Desktop secrets verified");
			}
			else
			{
				Log.Information("SQLite database needs initialization - creating schema and data...");

				// Ensure directory exists for the database
				var dbDir = Path.GetDirectoryName(userDbPath);
				if (dbDir != null && !Directory.Exists(dbDir))
				{
					Directory.CreateDirectory(dbDir);
					Log.Information($"Created directory: {dbDir}");
				}

				// Find and execute schema file
				var schemaDir = FindScriptsDirectory();
				if (schemaDir == null)
				{
					Log.Error("Could not find Scripts directory for SQLite initialization");
					return;
				}

				var schemaFile = Path.Combine(schemaDir, "valdetor_sqlite_init.sql");
				if (!File.Exists(schemaFile))
				{
					Log.Error($"SQLite schema file not found: {schemaFile}");
					return;
				}

				CreateSqliteDatabase(sqliteConnectionString, schemaFile);
				Log.Information("SQLite database created successfully");

				// Update secrets after database creation
				UpdateSqliteSecrets(sqliteConnectionString);
				Log.Information("SQLite secrets initialized");
			}

			// Enable WAL mode to prevent database locked errors during concurrent execution
			// - Reads don't block writes, writes don't block reads
			EnableSqliteWalMode(sqliteConnectionString);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Failed to initialize SQLite database");
		}
	}

	/// <summary>
	/// Switches the SQLite database to write-ahead logging.
	/// </summary>
	static void EnableSqliteWalMode(string connectionString)
	{
		using var connection = new SqliteConnection(connectionString);
		connection.Open();

		using var command = connection.CreateCommand();
		command.CommandText = "PRAGMA journal_mode=WAL;";
		var journalMode = command.ExecuteScalar()?.ToString();
		Log.Information("SQLite journal mode set to: {JournalMode}", journalMode);
	}

	/// <summary>
	/// Checks if the SQLite database needs to be created.
	/// </summary>
	static bool SqliteDatabaseNeedsCreation(string connectionString)
	{
		try
		{
			var builder = new SqliteConnectionStringBuilder(connectionString);
			var dbPath = builder.DataSource;

			// If file doesn't exist or is empty, it needs creation
			if (!File.Exists(dbPath))
			{
				return true;
			}

			var fileInfo = new FileInfo(dbPath);
			if (fileInfo.Length == 0)
			{
				return true;
			}

			// Check if tbl_secret_vault exists (our marker table)
			using var connection = new SqliteConnection(connectionString);
			connection.Open();

			using var command = connection.CreateCommand();
			command.CommandText = "SELECT 1 FROM sqlite_master WHERE type='table' AND name='tbl_secret_vault'";
			var result = command.ExecuteScalar();

			return result == null;
		}
		catch
		{
			return true;
		}
	}

	/// <summary>
	/// Finds the Scripts directory containing SQLite schema files.
	/// Only looks for Schema.SQLite directory.
	/// </summary>
	static string? FindScriptsDirectory()
	{
		// Check for Schema.SQLite directory
		var schemaDirPath = Path.Combine(AppContext.BaseDirectory, "Schema.SQLite");
		// Verify it has the schema file
		var testFile = Path.Combine(schemaDirPath, "valdetor_sqlite_init.sql");
		if (File.Exists(testFile))
		{
			var scriptsDir = Path.Combine(AppContext.BaseDirectory, "Schema.SQLite");
			Log.Information($"Found Schema.SQLite directory: {scriptsDir}");
			return scriptsDir;
		}
		else
		{
			Log.Error($"Schema.SQLite not found at: {testFile}");
			return null;
		}
	}

	/// <summary>
	/// Creates the SQLite database and executes the schema file.
	/// </summary>
	static void CreateSqliteDatabase(string connectionString, string schemaPath)
	{
		// First, create base schema
		using (var connection = new SqliteConnection(connectionString))
		{
			connection.Open();

			// Enable foreign keys
			using (var pragmaCmd = connection.CreateCommand())
			{
				pragmaCmd.CommandText = "PRAGMA foreign_keys = ON";
				pragmaCmd.ExecuteNonQuery();
			}

			// Execute base schema
			ExecuteSqlFile(connection, schemaPath);
			Log.Information("Schema created successfully");

			// Close connection before seeding (seeding opens its own connection)
			connection.Close();

			// Insert initial data
			SqliteDatabaseSeeder.SeedData(connectionString);
			Log.Information("Initial data inserted successfully");

			// Apply migrations
			var scriptsDir = Path.GetDirectoryName(schemaPath);
			if (scriptsDir != null)
			{
				var migrationsDir = Path.Combine(scriptsDir, "Migrations");
				ApplySqliteMigrations(connectionString, migrationsDir);
			}
		}
	}

	/// <summary>
	/// Executes a SQL file against an SQLite connection.
	/// Handles multi-statement files.
	/// </summary>
	static void ExecuteSqlFile(SqliteConnection connection, string filePath)
	{
		var sql = File.ReadAllText(filePath);

		// Parse SQL statements respecting quotes and comments
		var statements = ParseSqlStatements(sql);

		foreach (var statement in statements)
		{
			if (string.IsNullOrWhiteSpace(statement)) continue;

			try
			{
				using var command = connection.CreateCommand();
				command.CommandText = statement;
				command.ExecuteNonQuery();
			}
			catch (SqliteException ex) when (ex.SqliteErrorCode == 1 && ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase) && statement.Contains("ADD COLUMN", StringComparison.OrdinalIgnoreCase))
			{
				// SQLite ALTER TABLE ADD COLUMN throws SQLITE_ERROR (1) for duplicates
				// This is expected when migrations re-add columns that already exist
				Log.Warning($"Column already exists, skipping: {statement.Substring(0, Math.Min(100, statement.Length))}");
			}
			catch (SqliteException ex)
			{
				Log.Error(ex, $"Error executing SQL: {statement.Substring(0, Math.Min(100, statement.Length))}...");
				throw;
			}
		}
	}

	/// <summary>
	/// Parses SQL content into statements, handling quotes and comments.
	/// Split on semicolons while respecting quotes and comments.
	/// </summary>
	static List<string> ParseSqlStatements(string sql)
	{
		var statements = new List<string>();
		var currentStatement = new System.Text.StringBuilder();
		bool inQuote = false;
		char quoteChar = '\0';
		bool inLineComment = false;

		for (int i = 0; i < sql.Length; i++)
		{
			char c = sql[i];

			if (inLineComment)
			{
				currentStatement.Append(c);
				if (c == '\n') inLineComment = false;
				continue;
			}

			if (!inQuote && c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
			{
				inLineComment = true;
				currentStatement.Append(c);
				continue;
			}

			if (c == '\'' || c == '"')
			{
				if (i == 0 || sql[i - 1] != '\\')
				{
					if (!inQuote)
					{
						inQuote = true;
						quoteChar = c;
					}
					else if (c == quoteChar)
					{
						inQuote = false;
					}
				}
			}

			if (c == ';' && !inQuote)
			{
				var statement = currentStatement.ToString().Trim();
				if (!string.IsNullOrWhiteSpace(statement))
				{
					statements.Add(statement);
				}
				currentStatement.Clear();
			}
			else
			{
				currentStatement.Append(c);
			}
		}

		var finalStatement = currentStatement.ToString().Trim();
		if (!string.IsNullOrWhiteSpace(finalStatement))
		{
			statements.Add(finalStatement);
		}

		return statements;
	}

	/// <summary>
	/// Applies SQLite migration scripts from the Migrations directory.
	/// Migrations are named: valdetor_sqlite_XXX.sql where XXX is the version number.
	/// Only migrations with version > current schema version are applied.
	/// </summary>
	static void ApplySqliteMigrations(string connectionString, string migrationsDirectory)
	{
		if (!Directory.Exists(migrationsDirectory))
		{
			Log.Debug($"Migrations directory not found: {migrationsDirectory}");
			return;
		}

		// Get current SQLite schema version from the tbl_version table
		int currentDbVersion = 0; // Default when tbl_version is empty
		using (var versionConnection = new SqliteConnection(connectionString))
		{
			versionConnection.Open();
			using var versionCommand = versionConnection.CreateCommand();
			versionCommand.CommandText = "SELECT MAX(version) FROM tbl_version";
			var versionResult = versionCommand.ExecuteScalar();
			if (versionResult != null && versionResult != DBNull.Value)
			{
				currentDbVersion = Convert.ToInt32(versionResult);
			}
		}
		Log.Information($"Current SQLite schema version: {currentDbVersion}");

		// Find all migration files and filter by version
		// File naming: valdetor_sqlite_XXX.sql where XXX is the version number (e.g., 306, 311)
		var migrationFiles = new List<(int version, string path)>();

		foreach (var migrationPath in Directory.GetFiles(migrationsDirectory, "valdetor_sqlite_*.sql"))
		{
			var fileName = Path.GetFileNameWithoutExtension(migrationPath);
			// Extract version from filename: valdetor_sqlite_306 -> 306
			var versionStr = fileName.Replace("valdetor_sqlite_", "");
			if (int.TryParse(versionStr, out var version))
			{
				// File number is the version directly - no offset
				if (version > currentDbVersion)
				{
					migrationFiles.Add((version, migrationPath));
				}
			}
		}

		if (migrationFiles.Count == 0)
		{
			Log.Information("No pending SQLite migrations");
			return;
		}

		// Sort by version number
		migrationFiles.Sort((a, b) => a.version.CompareTo(b.version));

		// Apply each migration
		using var connection = new SqliteConnection(connectionString);
		connection.Open();

		// Enable foreign keys
		using (var pragmaCmd = connection.CreateCommand())
		{
			pragmaCmd.CommandText = "PRAGMA foreign_keys = ON";
			pragmaCmd.ExecuteNonQuery();
		}

		foreach (var (version, migrationPath) in migrationFiles)
		{
			try
			{
				Log.Information($"Applying SQLite migration: {Path.GetFileName(migrationPath)} (version {version})");
				ExecuteSqlFile(connection, migrationPath);
				Log.Information($"Successfully applied migration to version {version}");
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Failed to apply migration {Path.GetFileName(migrationPath)}");
				throw;
			}
		}

		Log.Information($"Applied {migrationFiles.Count} SQLite migration(s)");
	}

	/// <summary>
	/// Updates secret_vault with SQLite-appropriate values.
	/// </summary>
	static void UpdateSqliteSecrets(string connectionString)
	{
		var secretsHelper = new SqliteSecretsHelper(connectionString);
		secretsHelper.LoadAll();

		// Always update critical values (these may have changed)
		secretsHelper.AddOrUpdateRawSecret("AmCharts:LicenseKey", "<AMCHARTS_LICENSE_KEY>");

		// Add storage locations if missing
		secretsHelper.AddSecretIfNotExists("StorageLocationType", "FileStorage");

		// Use storage and temp directories under common application data for desktop mode
		var userStorageDir = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			@"valdetor\galviZa\storage");
		secretsHelper.AddSecretIfNotExists("LocalStorageDirectory", userStorageDir);

		var userTempDir = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			@"valdetor\galviZa\temp\");

		// Update FileUpload temp directory
		secretsHelper.AddOrUpdateSecret("FileUpload:UploadedFileDumpDir", userTempDir);

		// Add authentication method for desktop
		secretsHelper.AddOrUpdateSecret("AuthenticationMethod", "Desktop");

		// Add product name
		secretsHelper.AddOrUpdateSecret("ProductName", "galviZa");

		// Add SQLite as database provider for desktop mode
		// This overrides any SqlServer setting that may have been migrated
		secretsHelper.AddOrUpdateSecret("DatabaseProvider", "Sqlite");

		Log.Information($"Secrets configured: {secretsHelper.SecretList.Count} entries");
	}

	#endregion
}
}
