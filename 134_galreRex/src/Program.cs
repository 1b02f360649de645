/*
 * Runs one automated action per process start and records its outcome in the action execution
 * queue. Run does setup in a fixed order: configuration, vault, SaaS flag, storage, license
 * credentials, database, domain service, stale-item cleanup and action runner. Then it runs either
 * the action whose GUID is the single command-line argument, or one item popped from the queue.
 * ExecuteActionQueueItem passes the static Username and Password filled by InitializeLicense to
 * the runner, and writes an "Error" or "Success" status with a message back through
 * UpdateExecutionQueueResult. Exceptions that escape Run are logged by Main and not rethrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Runner;
using valdetor.Authorization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Package;
using valdetor.Engine.Licensing;
using valdetor.Helpers;
using valdetor.SecretsVault;
using valdetor.Studio.Dashboard.Panels.Calculator;
using valdetor.SuperLogging;
using valdetor.Studio.ActionSteps;
using valdetor.AMCharts.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.Types;

namespace galreRex
{
    public class Program
    {
        /// <summary>
        /// Null until InitializeLicense sets it from the license auth info; ExecuteActionQueueItem
        /// passes it to every ActionRunner.Execute call.
        /// </summary>
        public static string Username;

        /// <summary>
        /// Set alongside Username in InitializeLicense and used the same way for each execution.
        /// </summary>
        public static string Password;

        private static async Task Main(string[] args)
        {
            // Logging is set up first so that every later step, including a failing Run, can write
            // to the log.
            ValdetorLogHelper.InitializeStandardLogging("galreRex");
            CyraNexStaticInfo.IsDesktop = false;
            LicenseHelper.InitializeStudioEnterprise( false );
            Log.Information( $"LicenseHelper.IsLicenseValid: {LicenseHelper.IsLicenseValid()}" );
            // MainModule can be null, so the null-conditional chain may leave the logged path
            // empty instead of throwing.
            var processPath = Process.GetCurrentProcess()?.MainModule?.FileName;
            Log.Information( $"--- galreRex - {processPath} - {ProductVersionHelper.GetVersion()}---" );
            try
            {
                await Run(args);
            }
            catch(Exception e)
            {
                Log.Error(e, "galreRex error");
            }
        }

        private static async Task Run(string[] args)
        {
            // Measures the whole run for the final log line; if any step throws, that line is not
            // reached and Main logs the error instead.
            Stopwatch watch = Stopwatch.StartNew();
            // Later sources override earlier keys: environment variables win over
            // appsettings.Development.json, which wins over appsettings.json. appsettings.json is
            // not optional, so Build throws when it is missing.
            var configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json")
                .AddJsonFile("appsettings.Development.json", optional: true)
                .AddEnvironmentVariables()
                .Build();
            // Must run before SetMindizeSass, VaultHelper and InitializeDatabase, which all read
            // from ValdetorSecrets.Instance.
            ConfigureVault(configuration);

            SetMindizeSass();

            // These locals are only logged; nothing else in Run uses them.
            Type packageActionType = typeof(ActionStepSavePackage); // Referenced to ensure a reference for linked files
            Log.Information($"Loaded assembly: {packageActionType.Assembly}");
            Type dataDesignerRunnerType = typeof(valdetor.Studio.ActionSteps.ActionStepRunDataDesigner);
            Log.Information($"Loaded assembly: {dataDesignerRunnerType.Assembly}");
            Type panelCalculatorRunnerType = typeof(valdetor.Studio.Dashboard.Panels.Calculator.DashboardPanelCalculator);
            Log.Information($"Loaded assembly: {panelCalculatorRunnerType.Assembly}");
            Type amChartExportServiceRunnerType = typeof(valdetor.AMCharts.Services.AmChartExportService);
            Log.Information($"Loaded assembly: {amChartExportServiceRunnerType.Assembly}");
            Type insightsReportRunnerType = typeof(valdetor.Studio.ActionSteps.ActionStepInsightsReport);
            Log.Information($"Loaded Insights Report type: {insightsReportRunnerType.FullName}");

            VaultHelper.InitializeStorageFromVault();
            InitializeLicense();

            var dbService = InitializeDatabase();

            // The domain service wraps the same dbService that the runner and the cleanup use.
            var actionDomainService = new ActionDomainService(dbService);
            Log.Information("ActionDomainService initialized");

            // Clean up any orphaned Processing items before starting
            CleanupOrphanedProcessingItems(dbService, TimeSpan.FromHours(1));

            // Throws when the CyraNexBaseUrl secret is blank. By that point the stale-item cleanup
            // has already run.
            var actionRunner = InitializeActionRunner(actionDomainService, dbService);

            // Exactly one argument selects direct execution. For example, "galreRex <guid>" runs
            // that action, while no arguments or two or more arguments fall through to queue mode.
            if (args != null && args.Length == 1)
            {
                await RunActionById(args[0], dbService, actionDomainService, actionRunner);
            }
            else
            {
            Log.Information("PopExecutionQueueItem - Start");
            // At most one queue item is handled per process run; null means nothing is waiting,
            // and the program just logs completion.
            var executionQueueItem = actionDomainService.PopExecutionQueueItem();
            if (executionQueueItem == null)
            {
                Log.Information("executionQueueItem == null");
            }

            if (executionQueueItem != null)
            {
                Log.Information($"PopExecutionQueueItem - {executionQueueItem.ActionId}, {executionQueueItem.Status}");
                await ExecuteActionQueueItem(executionQueueItem, actionDomainService, actionRunner);
            }

            }

            Log.Information($"galreRex completed in: {watch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Loads CyraNexStaticInfo.IsValdetorSass from the vault.
        /// Defaults to false (non-SaaS) when the secret is absent or malformed.
        /// </summary>
        private static void SetMindizeSass()
        {
            try
            {
                // Reset before the read so that a throw from GetSecretValue, a blank value or an
                // unparsable value all leave the flag false. For example, "True" parses to true
                // and "yes" fails TryParse and stays false.
                CyraNexStaticInfo.IsValdetorSass = false;
                var isValdetorSassString = ValdetorSecrets.Instance.GetSecretValue( "valdetorSAAS" );

                if ( !string.IsNullOrWhiteSpace( isValdetorSassString ) &&
                    bool.TryParse( isValdetorSassString, out var isValdetorSass ) )
                {
                    CyraNexStaticInfo.IsValdetorSass = isValdetorSass;
                }
            }
            catch ( Exception e )
            {
                Log.Error( e, "Error loading CyraNexStaticInfo.IsValdetorSass from cysato." );
            }
        }

        /// <summary>
        /// Executes an action directly by ID without requiring a queue item
        /// </summary>
        private static async Task RunActionById(
            string actionIdString,
            ValdetorDbService dbService,
            ActionDomainService actionDomainService,
            ActionRunner actionRunner )
        {
            // A non-GUID argument throws FormatException here, before any queue item is created;
            // Main logs it.
            var actionId = System.Guid.Parse( actionIdString );

            // Create a temporary execution queue item for tracking
            var tempQueueItem = new TblActionExecutionQueue
            {
                ActionExecutionId = System.Guid.NewGuid(),
                ActionId = actionId,
                DateStarted = DateTime.UtcNow,
                Status = "Processing"
            };

            // The item is added to the queue set and then goes through the same
            // ExecuteActionQueueItem path as a popped item, so its result is recorded by its new
            // ActionExecutionId.
            dbService.Database.ActionExecutionQueues.Add( tempQueueItem );
            await ExecuteActionQueueItem( tempQueueItem, actionDomainService, actionRunner );
        }

        private static async Task ExecuteActionQueueItem(
            TblActionExecutionQueue? executionQueueItem,
            ActionDomainService actionDomainService,
            ActionRunner actionRunner )
        {
            // Captured outside the try so that the catch block can record the same start time.
            var startTime = DateTime.UtcNow;

            try
            {
                // A null item throws here and is caught below. The catch then only logs, because
                // there is no execution id to update.
                ArgumentNullException.ThrowIfNull( executionQueueItem, nameof( executionQueueItem ) );

                Log.Information( $"ExecuteActionQueueItem - Execution started '{executionQueueItem.ActionExecutionId}'" );
                var actionExecuteResult = await actionRunner.Execute(
                    executionQueueItem.ActionId, Username, Password, executionQueueItem.ActionExecutionId );
                Log.Information( $"ExecuteActionQueueItem - Execution completed for execution id '{executionQueueItem.ActionExecutionId}'" );

                var status = actionExecuteResult.HasError ? "Error" : "Success";

                // On error the combined error message is stored and the method returns before the
                // notes are collected.
                if ( actionExecuteResult.HasError )
                {
                    var errorMessage = actionExecuteResult.GetCombinedErrorMessage();
                    actionDomainService.UpdateExecutionQueueResult(
                        executionQueueItem.ActionExecutionId, status, startTime, DateTime.UtcNow, errorMessage );
                    Log.Error( errorMessage );
                    return;
                }

                // Joins the Notes of steps without errors, one per line, and skips null notes. For
                // example, notes "A", null and "B" give "A\nB\n"; with no notes the stored message
                // is empty.
                var resultMessage = new StringBuilder();
                foreach ( var executeResult in actionExecuteResult.StepResultList )
                {
                    if ( !executeResult.HasError && executeResult.Notes != null )
                    {
                        resultMessage.AppendLine( executeResult.Notes );
                    }
                }

                actionDomainService.UpdateExecutionQueueResult(
                    executionQueueItem.ActionExecutionId, status, startTime, DateTime.UtcNow, resultMessage.ToString() );
                Log.Information( "actionRunner.Execute: SUCCESS" );
            }
            catch ( Exception e )
            {
                // Also catches failures from the UpdateExecutionQueueResult calls above. If the
                // update inside this catch throws, the exception reaches Main.
                Log.Error( e, $"An exception occurred while execution the action execution queue item with id '{executionQueueItem?.ActionExecutionId}'" );

                if ( executionQueueItem != null )
                {
                    var detailedMessage = GetFullExceptionMessage( e );
                    actionDomainService.UpdateExecutionQueueResult(
                        executionQueueItem.ActionExecutionId, "Error", startTime, DateTime.UtcNow,
                        "An unexpected server error occurred. " + detailedMessage );
                }
            }
        }

        /// <summary>
        /// Walks the InnerException chain and joins up to 10 messages with " --&gt; ". For example,
        /// outer "Timeout" with inner "Socket closed" gives "Timeout --&gt; Socket closed";
        /// anything deeper than ten levels is dropped.
        /// </summary>
        private static string GetFullExceptionMessage( Exception ex )
        {
            var messages = new StringBuilder();
            var current = ex;
            var depth = 0;

            while ( current != null && depth < 10 )
            {
                if ( depth > 0 )
                {
                    messages.Append( " --> " );
                }
                messages.Append( current.Message );
                current = current.InnerException;
                depth++;
            }

            return messages.ToString();
        }

        private static void ConfigureVault( IConfigurationRoot configuration )
        {
            // Read from the merged configuration, so an environment variable can supply or
            // override the vault name.
            var vaultName = configuration["ValdetorVaultName"];

            if ( string.IsNullOrWhiteSpace( vaultName ) )
            {
                // A missing, empty or whitespace name stops Run here, before any secret is read.
                throw new ArgumentNullException( $"Unable to load vault name {vaultName}. Ensure an appsettings.json file is configured." );
            }

            Log.Information( "ValdetorVaultName: " + vaultName );
            ValdetorSecrets.Instance.Initialize( vaultName );
            Log.Information( "ValdetorSecrets initialized" );
            // Taken from the vault as is, with no check for a missing value.
            CyraNexStaticInfo.LocalStorageDirectory = ValdetorSecrets.Instance.GetSecretValue( "LocalStorageDirectory" );
        }

        private static ValdetorDbService InitializeDatabase()
        {
            // The connection string is stored in the static
            // ValdetorDatabase.StaticConnectionString and is also passed to InitFullPermissions.
            var sqlConnectionString = ValdetorSecrets.Instance.SqlConnectionString;
            ValdetorDatabase.StaticConnectionString = sqlConnectionString;

            var dbService = new ValdetorDbService();
            dbService.InitFullPermissions(sqlConnectionString);

            // A service without a Database object throws, so callers can rely on
            // dbService.Database being non-null.
            if (dbService.Database == null)
            {
                throw new ArgumentNullException("Couldn't initialize Database");
            }

            Log.Information("ValdetorDatabase initialized");
            return dbService;
        }

        private static void InitializeLicense()
        {
            LicenseHelper.InitializeStudioEnterprise( false );
            Log.Information( $"LicenseHelper initialized. license location: '{LicenseHelper.LicenseLocation}'" );

            // Both username and password must be non-blank; otherwise the
            // UnauthorizedAccessException aborts Run before the database is initialized.
            var authInfo = AuthHelper.GetAuthInfo( null, null );
            if ( string.IsNullOrWhiteSpace( authInfo.Username ) || string.IsNullOrWhiteSpace( authInfo.Password ) )
            {
                throw new UnauthorizedAccessException( "Unable to authorize user please check the license." );
            }

            Username = authInfo.Username;
            Password = authInfo.Password;
        }

        private static ActionRunner InitializeActionRunner(
            ActionDomainService actionDomainService,
            ValdetorDbService dbService )
        {
            var baseUrl = ValdetorSecrets.Instance.GetSecretValue( "CyraNexBaseUrl" );
            if ( string.IsNullOrWhiteSpace( baseUrl ) )
            {
                throw new ArgumentNullException( "Unable to load secret name 'CyraNexBaseUrl'. This secret is automatically set by cyraNex on startup." );
            }

            // The refined URL goes into both static ActionRunner URLs before the runner is
            // constructed, so every ActionRunner shares them.
            baseUrl = UrlHelper.RefineUrl( baseUrl );
            ActionRunner.BaseApiUrl = baseUrl;
            ActionRunner.BaseUrl = baseUrl;

            var actionRunner = new ActionRunner( actionDomainService, dbService );
            Log.Information( $"ActionRunner initialized with BaseUrl: {baseUrl}" );
            return actionRunner;
        }

        private static void CleanupOrphanedProcessingItems(
            ValdetorDbService dbService,
            TimeSpan processingTimeout )
        {
            try
            {
                // Passes a fixed 30 minutes together with the caller's timeout (one hour from
                // Run). A count of zero logs nothing.
                var orphanedCount = dbService.Database.ActionExecutionQueues.CleanupStaleQueueItems(
                    TimeSpan.FromMinutes( 30 ),
                    processingTimeout );

                if ( orphanedCount > 0 )
                {
                    Log.Warning( $"Cleaned up {orphanedCount} orphaned queue item(s) that were stuck in Processing status" );
                }
            }
            catch ( Exception e )
            {
                // A cleanup failure is logged and swallowed, so startup continues to the runner
                // and the execution.
                Log.Error( e, "Failed to clean up orphaned processing items" );
            }
        }
    }
}
