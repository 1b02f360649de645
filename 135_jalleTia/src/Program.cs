/*
 * Runs one dataset pipeline as a console job and then ends the process. Main reads settings, loads
 * the vault secrets and sets up the shared database, then MainAsync picks the pipeline: either the
 * single Guid given on the command line or the first new item in the pipeline queue. Each pipeline
 * run gets an optional LLM service and a callback that re-runs the alarm notebooks of the target
 * dataset and syncs their case-stage results into alarm records. After a successful queue run, the
 * base knowledge notebooks of the dataset are invalidated and executed again. Action-log events
 * raised anywhere in the process are written to the database through a static handler that reads
 * the current tenant and connection string kept in static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;
using valdetor.Engine.DatasetOperators.Standards;
using valdetor.Engine.Enrichment;
using valdetor.Execution;
using valdetor.SolutionIO;
using valdetor.SolutionIO.Helpers;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.DatasetPipelines;
using valdetor.Studio.Helpers;
using valdetor.Studio.TenantCache;
using valdetor.SuperLogging;
using Microsoft.Extensions.Configuration;
using valdetor.SecretsVault;

namespace jalleTia
{
   public class Program
    {
      /// <summary>
      /// Tenant of the queue item being processed; set in the queue path and read by
      /// ActionLog_ActionLogEvent to stamp action-log rows with tenant id and name. Stays null when
      /// no queue item is processed.
      /// </summary>
      public static TblTenant TblCurrentTeant { get; set; }
        /// <summary>
        /// Shared database instance created in Main and used by MainAsync and
        /// ExecuteBaseKnowledgeForDataset; MainAsync throws if it is null.
        /// </summary>
        public static ValdetorDatabase Database { get; set; }
        static async Task Main(string[] args)
        {
         Console.WriteLine();
         Console.WriteLine("--- jalleTia ----------------------------------------------------------");
         Console.WriteLine();

         // Logging is set up before the try block so that every later failure, including missing
         // configuration, can be written by Log.Error in the catch.
         ValdetorLogHelper.InitializeStandardLogging("jalleTia");
            try
            {
               // Environment variables are added after the JSON file, so a variable with the same
               // key overrides the value from appsettings.json.
               IConfiguration config = new ConfigurationBuilder()
                 .AddJsonFile("appsettings.json")
                 .AddEnvironmentVariables()
                 .Build();
               string vaultname = config["ValdetorVaultName"];
               if (string.IsNullOrWhiteSpace(vaultname))
               {
                  // The exception is caught by the catch at the end of Main and only logged, so
                  // the process ends without running any pipeline.
                  throw new ArgumentNullException($"Unable to load vault name {vaultname}. Ensure an appsettings.json file is configured.");
               }
               Log.Information($"ValdetorVaultName: {vaultname}");
               // Load secrets into static ValdetorSecrets
               Log.Information($".Instance.Initialize: {vaultname}");
               // The order matters: the vault must be initialized with its name before LoadAll,
               // and LoadAll must run before SqlConnectionString is read below.
               ValdetorSecrets.Instance.Initialize(vaultname);
               Log.Information("Load All Secrets");
               ValdetorSecrets.Instance.LoadAll();
               // Get connection string from ValdetorSecrets static access
               var connectionString = ValdetorSecrets.Instance.SqlConnectionString;
               // Initialize database access
               ValdetorDatabase.StaticConnectionString = connectionString;
               Program.Database = new ValdetorDatabase(connectionString);
               Log.Information($"Initializing Storage");
               VaultHelper.InitializeStorageFromVault();
               // Force the enrichment and dataset operator assemblies to load
               new OperatorRenameAtribute();
               new DatasetOperatorNotebookGeneratorOrderToCash();
               // The comparison ignores case, so "true" or "TRUE" enable it; an unset variable
               // compares unequal and gives false.
               bool allowNullPipelineQueue = string.Compare(System.Environment.GetEnvironmentVariable("valdetorAllowNullPipelineQueue"), "true", true) == 0;

            Log.Information($"jalleTia ({DatasetPipelineQueueRepository.PipelineMachineName}), allowNull = {allowNullPipelineQueue}");

            // Subscribed before any pipeline work, so action-log events raised during the run
            // reach the handler below.
            ActionLog.ActionLogEvent += ActionLog_ActionLogEvent;

            await MainAsync(args, allowNullPipelineQueue);
                
            }
            catch (Exception error)
            {
                // Catches failures from configuration, vault and database setup; MainAsync handles
                // its own errors, so those do not reach here.
                Log.Error(error.ToString());
            }
        }

        /// <summary>
        /// Chooses between a direct run and a queue run, then logs the total run time and exits the
        /// process with code 0. In the queue path one item at most is processed per call.
        /// </summary>
        static async Task MainAsync(string[] args, bool allowNull)
        {
            try
            {
            Log.Information("Checking for new items");

                // The stopwatch starts before the queue is read, so the seconds stored with the
                // queue result include fetching and claiming the item as well as the pipeline run.
                var totalTime = new Stopwatch();
                totalTime.Start();

                // A null database raises an exception that the outer catch logs; the timing log
                // and Environment.Exit are then skipped.
                ArgumentNullException.ThrowIfNull(Database, "Database");

                // Guid argument like ddfb22de-1bf6-484e-9f7f-62225df82e55
                if (args != null && args.Length == 1)
                {
                // With exactly one argument that is not a Guid, neither branch runs a pipeline and
                // the method goes straight to the timing log and exit.
                if (Guid.TryParse(args[0], out Guid targetId))
                {
                        // Direct mode runs the pipeline without touching the queue, so no run
                        // result is stored and TblCurrentTeant is not set.
                        var pipeline = Database.DatasetPipelines.GetPipeline(targetId);
                        if (pipeline == null)
                        {
                            Log.Information($"Couldn't find dataset pipline: {targetId}");
                            // Returning here skips both the run-time log and Environment.Exit.
                            return;
                        }

                        // Get tenant for LLM service
                        var tenant = Database.Tenants.GetTenantById(pipeline.TenantId);
                        // Throws when the pipeline refers to a tenant that cannot be found; the
                        // exception is logged by the outer catch.
                        ArgumentNullException.ThrowIfNull(tenant, "tblTenant");

                        // Create LLM service for AI enrichments (e.g., AI Description Generator)
                        var llmService = CreateLlmService(Database, tenant.TenantId);

                        // Now run the pipeline
                        var executionId = Guid.NewGuid();
                        // A fresh execution id is made because there is no queue item to supply
                        // one. The callback receives a SuperLog and passes it to ExtractAlarms
                        // together with the target dataset and tenant name.
                        await DatasetPipelineHelper.RunPipeLine(Database, targetId, executionId, llmService, async (log) =>
                          {
                              await ExtractAlarms(Database, log, pipeline.TargetDatasetId, tenant.Name);
                              return;
                          },
                          OnBlocksLoaded,
                          OnBlockProgress);
                      }
                }
                else
                {
                // Get new items from queue
                try
                {
                        // Several items may be returned, but only the first one is taken further
                        // in this run.
                        var items = Database.DatasetPipelineQueue.GetNewItems();
                        // The null-conditional count logs an empty value when GetNewItems returns
                        // null.
                        Log.Information($"jalleTia ({DatasetPipelineQueueRepository.PipelineMachineName}) - got item from queue. Count: {items?.Length}, allowNull = {allowNull}");

                        // Check if there are any items in the queue
                        if (items != null && items.Length > 0)
                        {
                            int queueId = items[0].DatasetPipelineQueueId;
                            // The item is claimed by id; a null result means it cannot be
                            // processed, and nothing is run or recorded for it.
                            var pipelineQueueItem = Database.DatasetPipelineQueue.GrabQueueItem(queueId);
                            // Check if the item is valid
                            if (pipelineQueueItem != null)
                            {
                                // From this point on, any exception is caught below and written to
                                // the queue as an Error result for this queue id.
                                var datasetPipelineId = pipelineQueueItem.DatasetPipelineId;
                                try
                                {
                                    // Get pipeline from database

                                    var pipeline = Database.DatasetPipelines.GetPipeline(datasetPipelineId);
                                    if (pipeline == null)
                                    {
                                        // A missing pipeline is only logged; no run result is
                                        // written for the queue item in this case.
                                        Log.Information($"Couldn't find dataset pipline: {datasetPipelineId}");
                                    }
                                    else
                                    {
                                        // Get tenant for LLM service
                                        var tenant = Database.Tenants.GetTenantById(pipeline.TenantId);
                                        // Set before the null check so that action-log events
                                        // raised during the run carry this tenant's id and name.
                                        Program.TblCurrentTeant = tenant;
                                        ArgumentNullException.ThrowIfNull(tenant, "tblTenant");

                                        // Get dataset info for logging
                                        var sourceDataset = Database.Datasets.Get(pipeline.TargetDatasetId);
                                        // The null-conditional keeps the log line working when the
                                        // target dataset record is not found.
                                        Log.Information($"Processing pipeline: {datasetPipelineId}, Tenant: {tenant.Name}, Dataset: {sourceDataset?.DatasetName}");

                                        // Create LLM service for AI enrichments (e.g., AI Description Generator)
                                        var llmService = CreateLlmService(Database, tenant.TenantId);

                                        // Now run the pipeline from the queue
                                        var pipelineResult = await DatasetPipelineHelper.RunPipeLine(Database, datasetPipelineId, pipelineQueueItem.ExecutionId, llmService, async (log) =>
                                        {
                                            await ExtractAlarms(Database, log, pipeline.TargetDatasetId, tenant.Name);
                                            return;
                                        },
                                          OnBlocksLoaded,
                                          OnBlockProgress);

                                        Log.Information($"DatasetPipelineHelper.RunPipeLine - Done");

                                        // Combine timing and output texts for queue storage
                                        var combinedOutput = new StringBuilder();
                                        if (pipelineResult.EnrichmentTimingText != null)
                                            combinedOutput.AppendLine(pipelineResult.EnrichmentTimingText);
                                        if (pipelineResult.EnrichmentOutputText != null)
                                            combinedOutput.AppendLine(pipelineResult.EnrichmentOutputText);
                                        // Null when both texts are null; for example, timing text
                                        // "T" with no output text gives "T" followed by a line
                                        // break.
                                        var outputText = combinedOutput.Length > 0 ? combinedOutput.ToString() : null;

                                        // Update queue based on result
                                        if (pipelineResult.Success)
                                        {
                                            Log.Information($"Database.DatasetPipelineQueue.SetRunResult - Success");
                                            // The cast truncates, so 12.9 seconds is stored as 12.
                                            // The error message from the result is stored even on
                                            // success.
                                            Database.DatasetPipelineQueue.SetRunResult(queueId, "Success", (int)totalTime.Elapsed.TotalSeconds, pipelineResult.ErrorMessage, outputText);

                                            // Execute base knowledge notebooks after successful enrichment
                                            // This ensures background notebooks are pre-computed and cached
                                            // so reports using them open instantly without re-execution
                                            try
                                            {
                                                Log.Information($"Executing base knowledge for dataset {pipeline.TargetDatasetId}");
                                                // Runs only after the Success result has been
                                                // written, so a failure here is logged and does not
                                                // change the stored queue status.
                                                await ExecuteBaseKnowledgeForDataset(pipeline.TargetDatasetId, tenant, pipeline);
                                            }
                                            catch (Exception baseKnowledgeError)
                                            {
                                                Log.Error(baseKnowledgeError, "Error executing base knowledge after enrichment - copilot will execute on-demand");
                                            }
                                        }
                                        else
                                        {
                                            // A failed result is stored with its error message and
                                            // no base knowledge step follows.
                                            Database.DatasetPipelineQueue.SetRunResult(queueId, "Error", (int)totalTime.Elapsed.TotalSeconds, pipelineResult.ErrorMessage, outputText);
                                        }
                                    }


                                }
                                catch (Exception error)
                                {
                                    // Covers exceptions from loading the pipeline, a missing
                                    // tenant, the pipeline run or the success-path queue update;
                                    // the full exception text is stored as the message with no
                                    // output text.
                                    Database.DatasetPipelineQueue.SetRunResult(queueId, "Error", (int)totalTime.Elapsed.TotalSeconds, error.ToString(), null);
                                    Log.Error(error, error.Message);
                                }
                            }
                        }

                    }
                    catch (Exception error2)
                {
                    // Failures while reading or claiming queue items are only logged; no queue
                    // result is written because no item was claimed.
                    Log.Error(error2, error2.Message);
                }
            }

            // Calculate the pipeline run time and show the time in log
            var time = $"Run time: {totalTime.ElapsedMilliseconds} ms";
                Log.Information(time);

                // Ends the process with exit code 0 whether or not the run succeeded, so the
                // outcome is only visible in the log and the queue status.
                System.Environment.Exit(0);
            } catch (Exception e)
            {
                // Reached when Database is null or something outside the inner handlers throws;
                // the exit call is skipped in that case.
                Log.Error(e, "jalleTia MainAsync error");
            }
        }

        /// <summary>
        /// Finds every notebook that generates alarms for the target dataset, executes it and syncs
        /// the alarms of each case-stage calculator block it contains. Investigations are executed
        /// once each and reused for later notebooks of the same investigation; an investigation
        /// that reports an error throws, which stops the remaining notebooks.
        /// </summary>
        public static async Task ExtractAlarms(ValdetorDatabase database, SuperLog eventLog, Guid targetDatasetId, string tenantName)
        {
            Log.Information($"ExtractAlarms - Target DatasetId {targetDatasetId}, Tenant: {tenantName}");

            ArgumentNullException.ThrowIfNull(database, nameof(database));

            // Cache of executed investigations keyed by investigation id, so two notebooks in one
            // investigation trigger a single ExecuteInvestigationOnly call.
            var investigationList = new Dictionary<Guid, ExecuteResultInvestigation>();

            var executeHelper = new ValdetorExecutionHelper(database.GetConnectionString());

            //notebooks containing alarms for the dataset
            var notebooks = database.Alarms.GetNotebooksThatGenerateAlarms(targetDatasetId);

            foreach (var dbNotebook in notebooks)
            {
                // Built for each notebook and only used when the investigation is not yet in the
                // cache.
                var tenant = new ExecuteResultTenant() { TenantName = tenantName };

                // The project is looked up from the investigation id because Investigations.Find
                // needs both ids.
                var tblProject = database.Projects.FindByInvestigation(dbNotebook.InvestigationId);
                ArgumentNullException.ThrowIfNull(tblProject, "tblProject");

                var tblInvestigation = database.Investigations.Find(tblProject.ProjectId, dbNotebook.InvestigationId);
                ArgumentNullException.ThrowIfNull(tblInvestigation, "tblInvestigation");

                var investigationResult = investigationList.GetValueOrDefault(dbNotebook.InvestigationId);
                if (investigationResult == null)
                {
                    Log.Information("Executing investigation: " + tblInvestigation.InvestigationName);
                    investigationResult = executeHelper.ExecuteInvestigationOnly(eventLog, tenant, tblProject, tblInvestigation, database.GetConnectionString());
                    ArgumentNullException.ThrowIfNull(investigationResult, "investigationResult");

                    if (investigationResult.HasError)
                    {
                        // The failed investigation is not cached; the exception leaves this method
                        // and reaches whoever invoked the pipeline callback.
                        throw new Exception("Error executing investigation: " + investigationResult.ErrorMessage);
                    }
                    investigationList.Add(dbNotebook.InvestigationId, investigationResult);
                }

                ArgumentNullException.ThrowIfNull(investigationResult.Investigation, "investigationResult.Investigation");
                Log.Information("Executing notebook: " + dbNotebook.Name);

                // The notebook runs against the cached investigation result, so its blocks read
                // the data that investigation produced.
                var notebookResult = executeHelper.ExecuteNotebook(investigationResult, investigationResult.Investigation, dbNotebook);
                var notebook = notebookResult.Notebook;

                ArgumentNullException.ThrowIfNull(notebook, "notebook");

                // Only blocks that are CalculatorBlock with a CalculatorCaseStage calculator and
                // CalculatorCaseStageOutput output are synced; every other block is skipped.
                foreach (var block in notebook.Blocks)
                {
                    var calculatorBlock = block as CalculatorBlock;
                    if (calculatorBlock != null)
                    {
                        var stageCalculator = calculatorBlock.Calculator as CalculatorCaseStage;
                        if (stageCalculator != null)
                        {
                            var outData = calculatorBlock.OutputData as CalculatorCaseStageOutput;
                            if (outData != null)
                            {
                                // The block title becomes the stage name, which is the alarm name
                                // stored for every case of this block.
                                ArgumentNullException.ThrowIfNull(calculatorBlock.Title, "calculatorBlock.Title");
                                await SyncCalculatorAlarms(database, eventLog, targetDatasetId, calculatorBlock.Title, stageCalculator, outData);
                            }
                        }
                    }
                }

                await Task.CompletedTask;
            }
        }

        /// <summary>
        /// Makes the stored alarms of one stage match the current High, Medium and Normal case
        /// views for a dataset. With no stored alarms it bulk creates one active alarm per row;
        /// otherwise it clears, reactivates, creates and re-levels alarms by comparing case ids.
        /// </summary>
        private static async Task SyncCalculatorAlarms(ValdetorDatabase database, SuperLog eventLog, Guid targetDatasetId, string stageName, CalculatorCaseStage stageCalculator, CalculatorCaseStageOutput outData)
        {
            var userDisplayName = "System";
            var id = targetDatasetId;
            // Limit on the total row count across the three views.
            int maximumAlarmCount = 1000;

            // For example 600 high, 300 medium and 150 normal rows give 1050, which is above 1000,
            // so nothing is created, cleared or changed for this stage.
            if (outData.HighCaseView.Rows.Count + outData.MediumCaseView.Rows.Count + outData.NormalCaseView.Rows.Count > maximumAlarmCount)
            {
                Log.Warning("Too many alarms");
                return;
            }

            var databaseAlarms = database.Alarms.LoadUniqueNameAlarms(id, stageName, true);
            // No stored alarms for this stage means every current row is new, so all of them are
            // created as Active without any comparison.
            if (databaseAlarms.Length == 0)
            {
                var alarmsToCreate = new List<(Guid DatasetId, string CaseId, string AlarmName, AlarmLevelEnum AlertLevel, AlarmStatusEnum Status)>();

                // Collect all alarms to create
                foreach (var item in outData.HighCaseView.Rows)
                {
                    // High rows map to High, medium rows to Warning and normal rows to Normal; the
                    // same mapping is used in the comparison branch below.
                    alarmsToCreate.Add((id, item.CaseIdString, stageName, AlarmLevelEnum.High, AlarmStatusEnum.Active));
                }

                foreach (var item in outData.MediumCaseView.Rows)
                {
                    alarmsToCreate.Add((id, item.CaseIdString, stageName, AlarmLevelEnum.Warning, AlarmStatusEnum.Active));
                }

                foreach (var item in outData.NormalCaseView.Rows)
                {
                    alarmsToCreate.Add((id, item.CaseIdString, stageName, AlarmLevelEnum.Normal, AlarmStatusEnum.Active));
                }

                // Create all alarms in a single transaction
                if (alarmsToCreate.Any())
                {
                    var createdCount = await database.Alarms.BulkCreateAlarmsAsync(alarmsToCreate, userDisplayName);
                    Log.Information($"Bulk created {createdCount} alarms for stage: {stageName}");
                }
            }
            else
            {
                // These projections are lazy; the Count calls and each query below enumerate the
                // rows again.
                var actualHighData = outData.HighCaseView.Rows.Select(rows =>
                {
                    return new { CaseId = rows.CaseIdString, AlertLevel = AlarmLevelEnum.High };
                });
                var actualMediumData = outData.MediumCaseView.Rows.Select(rows =>
                {
                    return new { CaseId = rows.CaseIdString, AlertLevel = AlarmLevelEnum.Warning };
                });
                var actualNormalData = outData.NormalCaseView.Rows.Select(rows =>
                {
                    return new { CaseId = rows.CaseIdString, AlertLevel = AlarmLevelEnum.Normal };
                });

                Log.Information($"Stage: {stageName}, High Alarms: {actualHighData.Count()}, Medium Alarms: {actualMediumData.Count()}, Normal Alarms: {actualNormalData.Count()}");

                // The current alarms in one sequence, matched against stored alarms by case id
                // only.
                var allAlarms = actualHighData.Concat(actualMediumData).Concat(actualNormalData);

                // Left join that keeps stored alarms whose case id no longer appears in any view.
                // Stored alarms that are already cleared are included as well when their case is
                // absent.
                var alarmsToClear = databaseAlarms
                       .GroupJoin(allAlarms, dbAlarm => dbAlarm.CaseId, alarm => alarm.CaseId, (dbAlarm, alarmGroup) => new { dbAlarm, alarmGroup })
                       .SelectMany(x => x.alarmGroup.DefaultIfEmpty(), (x, groupedAlarm) => new { x.dbAlarm, groupedAlarm })
                       .Where(x => x.groupedAlarm == null)
                       .Select(x => x.dbAlarm).ToArray();

                if (alarmsToClear.Any())
                {
                    var alarmIdsToClear = alarmsToClear.Select(r => r.AlarmId);
                    var clearedCount = await database.Alarms.BulkClearAlarmsAsync(alarmIdsToClear, userDisplayName);
                    Log.Information($"Bulk cleared {clearedCount} alarms for stage: {stageName}");
                }

                // Stored alarms whose case id appears again in the current views and whose status
                // is Cleared are set back to Active.
                var alarmsToUnClear = databaseAlarms
                       .GroupJoin(allAlarms, dbAlarm => dbAlarm.CaseId, alarm => alarm.CaseId, (dbAlarm, alarmGroup) => new { dbAlarm, alarmGroup })
                       .SelectMany(x => x.alarmGroup.DefaultIfEmpty(), (x, groupedAlarm) => new { x.dbAlarm, groupedAlarm })
                       .Where(x => x.groupedAlarm != null && x.dbAlarm.Status == (int)AlarmStatusEnum.Cleared)
                       .Select(x => x.dbAlarm).ToArray();

                if (alarmsToUnClear.Any())
                {
                    var alarmIdsToUnClear = alarmsToUnClear.Select(r => r.AlarmId);
                    var unclearedCount = await database.Alarms.BulkUnClearAlarmsAsync(alarmIdsToUnClear, AlarmStatusEnum.Active, userDisplayName);
                    Log.Information($"Bulk uncleared {unclearedCount} alarms for stage: {stageName}");
                }

                // bulk create alarms that do not exist yet
                var notExisting = allAlarms
                       .GroupJoin(databaseAlarms, alarm => alarm.CaseId, dbAlarm => dbAlarm.CaseId, (alarm, dbAlarmsGroup) => new { alarm, dbAlarmsGroup })
                       .SelectMany(x => x.dbAlarmsGroup.DefaultIfEmpty(), (x, groupedDbAlarm) => new { x.alarm, groupedDbAlarm })
                       .Where(x => x.groupedDbAlarm == null)
                       .Select(x => x.alarm).ToArray();

                if (notExisting.Any())
                {
                    // The tuple order matches the one used for the first bulk create: dataset id,
                    // case id, stage name, level, status.
                    var alarmsToCreateNew = notExisting.Select(row => (id, row.CaseId, stageName, row.AlertLevel, AlarmStatusEnum.Active));
                    var createdNewCount = await database.Alarms.BulkCreateAlarmsAsync(alarmsToCreateNew, userDisplayName);
                    Log.Information($"Bulk created {createdNewCount} new alarms for stage: {stageName}");
                }

                // Inner join on case id that finds alarms whose level differs; for example a
                // stored Warning alarm whose case is now in the High view is moved to High. It
                // compares against the alarms loaded at the start, not against rows changed by the
                // calls above.
                var alarmsWithLevelChange = allAlarms
                    .Join(databaseAlarms, alarm => alarm.CaseId, dbAlarm => dbAlarm.CaseId, (alarm, dbAlarm) => new { alarm, dbAlarm })
                    .Where(x => (int)x.alarm.AlertLevel != x.dbAlarm.AlarmLevel)
                    .Select(x => new { x.alarm, x.dbAlarm }).ToArray();

                if (alarmsWithLevelChange.Any())
                {
                    var alarmIdsToChangeLevel = alarmsWithLevelChange.Select(row => (AlarmId: row.dbAlarm.AlarmId, NewLevel: row.alarm.AlertLevel));
                    var levelChangedCount = await database.Alarms.BulkChangeLevelsAsync(alarmIdsToChangeLevel, userDisplayName);
                    Log.Information($"Bulk updated {levelChangedCount} alarm levels for stage: {stageName}");
                }
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Execute base knowledge notebooks for a dataset to pre-compute and cache results.
        /// Called after enrichment completes to ensure background notebooks are ready.
        /// </summary>
        /// <param name="datasetId">The dataset that was just enriched</param>
        /// <param name="tblTenant">The tenant that owns the dataset</param>
        /// <param name="tblDatasetPipeline">The dataset pipeline</param>
        private static async Task ExecuteBaseKnowledgeForDataset(Guid datasetId, TblTenant tblTenant, TblDatasetPipeline tblDatasetPipeline)
        {
            // Throws when the shared database was never set; the caller in MainAsync catches this
            // and logs it.
            ArgumentNullException.ThrowIfNull(Database, nameof(Database));

            // Find the base knowledge investigation for this dataset
            var investigation = Database.Investigations.GetBaseKnowledgeInvestigation(datasetId);
            if (investigation == null)
            {
                Log.Information($"No base knowledge investigation found for dataset {datasetId}");
                return;
            }

            // Find all notebooks in this investigation (excluding main notebook)
            var baseKnowledgeNotebooks = Database.Notebooks.GetAll(investigation.InvestigationId)
                .Where(n => n.Name != "~~MAIN~~")
                .ToList();

            // The count covers every notebook of the investigation except the main one.
            Log.Information($"Invalidating execution cache for {baseKnowledgeNotebooks.Count} base knowledge notebooks");

            // Invalidate all base knowledge notebook caches after enrichment updates the data
            foreach (var notebook in baseKnowledgeNotebooks)
            {
                // Cached executions are deleted before any later lookup, so they are already gone
                // when a missing project, dataset, log or investigation makes the method return
                // early.
                await Database.NotebookExecutions.DeleteExecutionAsync(notebook.NotebookId);
            }

            // Get the project that contains the investigation
            var project = Database.Projects.GetById(investigation.ProjectId);
            if (project == null)
            {
                Log.Error($"Project not found for investigation {investigation.InvestigationId}");
                return;
            }

            // Get the dataset
            var dataset = Database.Datasets.Get(datasetId);
            if (dataset == null)
            {
                Log.Error($"Dataset not found: {datasetId}");
                return;
            }

            // Load the log using cached loader with project link
            Log.Information($"Loading event log for dataset {dataset.DatasetName}");
            // The cached loader needs dataset, tenant and project; a null log stops the method
            // before any notebook runs.
            var log = await ValdetorCache.GetOrLoadLogAsync(dataset, tblTenant, project);
            if (log == null)
            {
                Log.Error($"Could not load log for dataset {dataset.DatasetName}");
                return;
            }

            // Load the investigation with the log open
            Log.Information($"Loading investigation {investigation.InvestigationName}");
            // The investigation is loaded with the event log already open so its notebooks can
            // execute against that data.
            var investigationIO = new InvestigationIO(investigation.ProjectId, Database);
            var valdetorInvestigation = investigationIO.LoadInvestigation(investigation.ProjectId, investigation, log);
            if (valdetorInvestigation == null)
            {
                Log.Error($"Could not load investigation {investigation.InvestigationId}");
                return;
            }

            // Execute main notebook first
            if (valdetorInvestigation.MainNotebook != null)
            {
                Log.Information($"Executing main notebook: {valdetorInvestigation.MainNotebook.Name}");
                // The main notebook is executed before the others; each ExecuteAll call runs
                // synchronously within this async method.
                valdetorInvestigation.MainNotebook.ExecuteAll();
            }

            // Execute all notebooks
            foreach (var notebook in valdetorInvestigation.NotebookList)
            {
                Log.Information($"Executing base knowledge notebook: {notebook.Name} ({notebook.NotebookId})");
                notebook.ExecuteAll();
            }

            Log.Information($"Base knowledge execution completed for dataset {datasetId}");
        }

        /// <summary>
        /// Creates an ILLMService for a tenant using CopilotServiceFactory.
        /// This service is required for AI-dependent enrichments like "AI Description Generator".
        /// </summary>
        private static ILLMService CreateLlmService(ValdetorDatabase database, Guid tenantId)
        {
            // Returns null instead of throwing, so a tenant without a working LLM setup still has
            // its pipeline run, with null passed on as the service.
            try
            {
                var serviceFactory = CopilotServiceFactory.CreateForConsoleApp(database);
                // The async factory call is waited on synchronously here because this method
                // itself is not async.
                var serviceResult = serviceFactory.CreateServiceAsync(tenantId).GetAwaiter().GetResult();

                if (serviceResult.Success)
                {
                    Log.Information($"LLM service created successfully for tenant {tenantId}");
                    return serviceResult.Service;
                }
                else
                {
                    Log.Warning($"LLM service not available for tenant {tenantId}: {serviceResult.ErrorMessage}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to create LLM service for tenant {tenantId} - AI enrichments will use fallback: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Turns each action-log event into a TblActionlog row and stores it through a new
        /// ValdetorDatabase built from the static connection string. Any failure is logged here and
        /// not rethrown, so a logging error does not break the code that raised the event.
        /// </summary>
        private static void ActionLog_ActionLogEvent(ActionLogItems actionLogItems)
        {
            try
            {
                // The start time is split into separate date and time-of-day fields; the memory
                // field is filled from Environment.WorkingSet and the version can be null when the
                // assembly has none.
                TblActionlog actionlog = new TblActionlog()
                {
                    ActivityName = actionLogItems.ActivityName ?? "UnknownAction",
                    ActivityDetails = actionLogItems.ActivityDetails,
                    ApplicationLayer = actionLogItems.ApplicationLayer,
                    CustomValues = actionLogItems.CustomValues,
                    DurationMilliseconds = actionLogItems.DurationMilliseconds,
                    EntityId = actionLogItems.EntityId,
                    EntityName = actionLogItems.EntityName,
                    EntityType = actionLogItems.EntityType,
                    MachineName = System.Environment.MachineName,
                    ParentEntityId = actionLogItems.ParentEntityId,
                    ParentEntityName = actionLogItems.ParentEntityName,
                    ErrorMessage = actionLogItems.ErrorMessage,
                    Outcome = actionLogItems.Outcome,
                    IsHighResolution = actionLogItems.IsHighResolution,
                    Source = "jalleTia",
                    StartDate = DateOnly.FromDateTime(actionLogItems.StartTime),
                    StartTime = TimeOnly.FromTimeSpan(actionLogItems.StartTime.TimeOfDay),
                    InstanceId = actionLogItems.InstanceId,
                    ExecutionId = actionLogItems.ExecutionId,
                    CaseCount = actionLogItems.CaseCount,
                    EventCount = actionLogItems.EventCount,
                    PrivateMemorySize64 = Environment.WorkingSet,
                    ProcessName = Process.GetCurrentProcess().ProcessName,

                    EngineVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName()?.Version?.ToString()
                };
                // The tenant fields are filled only when the queue path has already set the
                // current tenant.
                if (Program.TblCurrentTeant != null)
                {
                    actionlog.TenantId = Program.TblCurrentTeant.TenantId;
                    actionlog.TenantName = Program.TblCurrentTeant.Name;
                }
                var database = new ValdetorDatabase(ValdetorDatabase.StaticConnectionString);
                database.ActionLogs.Add(actionlog);
            }
            catch (Exception internalError)
            {
                Log.Error(internalError, "jalleTia::ActionLog_ActionLogEvent");
            }
        }

        /// <summary>
        /// Called when enrichment blocks are loaded for a pipeline.
        /// Displays the planned execution order for console output.
        /// </summary>
        private static void OnBlocksLoaded(List<EnrichmentBlockProgress> blocks)
        {
            // Prints the planned blocks with one-based numbers; block index 0 of 12 appears as "[
            // 1/12]" because the number is padded to width 2.
            Console.WriteLine();
            Console.WriteLine($"Enrichment blocks to execute: {blocks.Count}");
            Console.WriteLine(new string('-', 60));
            foreach (var block in blocks)
            {
                Console.WriteLine($"  [{(block.BlockIndex + 1),2}/{block.TotalBlocks}] {block.BlockName}");
            }
            Console.WriteLine(new string('-', 60));
            Console.WriteLine();
        }

        /// <summary>
        /// Called when progress is reported on enrichment block execution.
        /// Displays real-time progress for console output.
        /// </summary>
        private static void OnBlockProgress(EnrichmentBlockProgress progress)
        {
            // Status values other than Started, Completed or Failed are shown with a blank marker.
            var statusIcon = progress.Status switch
            {
                EnrichmentBlockProgressStatus.Started => "[...]",
                EnrichmentBlockProgressStatus.Completed => "[OK] ",
                EnrichmentBlockProgressStatus.Failed => "[ERR]",
                _ => "[   ]"
            };
            // The elapsed time is omitted when it is zero or negative, which keeps Started lines
            // without a duration.
            var elapsed = progress.ElapsedMilliseconds > 0 ? $" ({progress.ElapsedMilliseconds}ms)" : "";
            Console.WriteLine($"  {statusIcon} [{(progress.BlockIndex + 1),2}/{progress.TotalBlocks}] {progress.BlockName}{elapsed}");
            // The error message gets its own line only for failed blocks that carry one.
            if (progress.Status == EnrichmentBlockProgressStatus.Failed && !string.IsNullOrEmpty(progress.ErrorMessage))
            {
                Console.WriteLine($"         Error: {progress.ErrorMessage}");
            }
        }
    }
}
