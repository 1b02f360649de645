/*
 * Schedules training runs for activity prediction models, reads their results back from stored
 * execution packages, and deploys the trained models into an enrichment notebook. ScheduleTraining
 * finds or creates one action per project and target activity name, writes its step settings as
 * JSON and queues a manual execution, returning the action and execution ids. Those two ids,
 * together with the tenant name, locate the package zip at
 * ExecutionPackages\Actions\{actionId}\Executions\{executionId}.zip in tenant storage.
 * GetTrainingResultsAsync reads Summary.json from that zip and GetHtmlReportAsync reads
 * Report.html. DeployModelAsync reads the model entries from the same zip, writes them as model
 * files, registers them with the database and adds or replaces an enrichment block, reporting
 * through ActivityPredictionDeploymentResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Outcome of DeployModelAsync, built only through Ok or Fail. Ok sets Success and every id and
    /// attribute name. Fail sets only the message and leaves every other member null.
    /// </summary>
    public class ActivityPredictionDeploymentResult
    {
        public bool Success
        {
            get;
            init;
        }
        public string ErrorMessage
        {
            get;
            init;
        }
        /// <summary>
        /// Null on failure. On success it holds the new id under which the classifier file and
        /// database row were saved.
        /// </summary>
        public System.Nullable<System.Guid> ClassifierModelId
        {
            get;
            init;
        }
        /// <summary>
        /// Null on failure and also on success when the package held no regressor entry or an empty
        /// one.
        /// </summary>
        public System.Nullable<System.Guid> RegressorModelId
        {
            get;
            init;
        }
        /// <summary>
        /// Output attribute name of the form P_{sanitized activity}_Likelihood.
        /// </summary>
        public string LikelihoodAttributeName
        {
            get;
            init;
        }
        /// <summary>
        /// Output attribute name of the form P_{sanitized activity}_Time.
        /// </summary>
        public string TimeAttributeName
        {
            get;
            init;
        }
        /// <summary>
        /// The same id is passed to AddNewModel for both model rows and set on the notebook block,
        /// which links the block to its models.
        /// </summary>
        public System.Nullable<System.Guid> EnrichmentBlockId
        {
            get;
            init;
        }
        /// <summary>
        /// Success result. The classifier and block ids are required, while the regressor id may be
        /// null.
        /// </summary>
        public static ActivityPredictionDeploymentResult Ok(System.Guid classifierModelId, System.Nullable<System.Guid> regressorModelId, string likelihoodAttributeName, string timeAttributeName, System.Guid enrichmentBlockId)
        {
            return new ActivityPredictionDeploymentResult() { Success = true, ClassifierModelId = classifierModelId, RegressorModelId = regressorModelId, LikelihoodAttributeName = likelihoodAttributeName, TimeAttributeName = timeAttributeName, EnrichmentBlockId = enrichmentBlockId };
        }
        /// <summary>
        /// Failure result. It carries a message only.
        /// </summary>
        public static ActivityPredictionDeploymentResult Fail(string errorMessage)
        {
            return new ActivityPredictionDeploymentResult() { Success = false, ErrorMessage = errorMessage };
        }
    }
}
namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Turns a finished training package into deployed model files, database model rows and a
    /// notebook block that uses them.
    /// </summary>
    public class ActivityPredictionDeploymentService
    {
        private readonly valdetor.DatabaseRepository.ValdetorDbService _dbService;
        /// <summary>
        /// Type code matching the literal 2 that DeployModelAsync passes to AddNewModel for the
        /// classifier row.
        /// </summary>
        private const int MlTypeActivityPredictionClassifier = 2;
        /// <summary>
        /// Type code matching the literal 3 that DeployModelAsync passes to AddNewModel for the
        /// regressor row.
        /// </summary>
        private const int MlTypeActivityPredictionRegressor = 3;
        /// <summary>
        /// Throws at construction time, so a missing database service fails early rather than
        /// during a deployment.
        /// </summary>
        public ActivityPredictionDeploymentService(valdetor.DatabaseRepository.ValdetorDbService dbService)
        {
            this._dbService = dbService ?? throw new System.ArgumentNullException(nameof (dbService));
        }
        /// <summary>
        /// Argument checks run outside the try block, so empty ids or names and a null enrichment
        /// throw to the caller. Every later failure, from storage reads to file writes, is caught
        /// and returned as Fail with the exception message. A passed trainingInfo takes precedence
        /// over the TrainingInfo.json entry in the package. The enrichment object is changed in
        /// memory, and its notebook and block are updated, but it is not saved here.
        /// </summary>
        public async System.Threading.Tasks.Task<ActivityPredictionDeploymentResult> DeployModelAsync(System.Guid actionId, System.Guid executionId, string tenantName, string projectDir, valdetor.Engine.EnrichmentAPI.ValdetorEnrichment enrichment, string targetActivity, valdetor.Engine.Enrichment.AutoML.ActivityPredictionTrainingInfo? trainingInfo = null)
        {
            if (actionId == System.Guid.Empty)
                throw new System.ArgumentException("Action ID cannot be empty", nameof (actionId));
            if (executionId == System.Guid.Empty)
                throw new System.ArgumentException("Execution ID cannot be empty", nameof (executionId));
            System.ArgumentException.ThrowIfNullOrEmpty(tenantName, nameof (tenantName));
            System.ArgumentException.ThrowIfNullOrEmpty(projectDir, nameof (projectDir));
            System.ArgumentException.ThrowIfNullOrEmpty(targetActivity, nameof (targetActivity));
            System.ArgumentNullException.ThrowIfNull((object)enrichment, nameof (enrichment));
            try
            {
                Serilog.Log.Information("ActivityPredictionDeploymentService: Deploying model for '{Activity}' from execution {ExecutionId}", (object)targetActivity, (object)executionId);
                // Same path layout as the schedule service's readers, so the package written for
                // an execution can be found again from its two ids.
                string zipPath = $"ExecutionPackages\\Actions\\{actionId}\\Executions\\{executionId}.zip";
                byte[] zipBytes = await valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage().ReadAllBytesAsync(tenantName, zipPath);
                // A missing or empty package is reported as a failure result rather than thrown.
                if (zipBytes == null || zipBytes.Length == 0)
                    return ActivityPredictionDeploymentResult.Fail("Execution package not found in storage.");
                // The byte arrays and training info are declared before the archive is opened, so
                // their contents outlive its disposal.
                byte[] regressorBytes = (byte[])null;
                valdetor.Engine.Enrichment.AutoML.ActivityPredictionTrainingInfo? extractedTrainingInfo = (valdetor.Engine.Enrichment.AutoML.ActivityPredictionTrainingInfo)null;
                System.IO.MemoryStream zipStream = new System.IO.MemoryStream(zipBytes);
                byte[] classifierBytes;
                string modelDir;
                string relativePath;
                string likelihoodAttr;
                string timeAttr;
                valdetor.Engine.EnrichmentAPI.ValdetorEnrichmentNotebook? notebook;
                string trainingMetricsJson;
                valdetor.Engine.Enrichment.OperatorPredictedRemainingTimeML mlOperator;
                valdetor.Engine.EnrichmentAPI.EnrichmentBlock? block;
                try
                {
                    System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive((System.IO.Stream)zipStream, System.IO.Compression.ZipArchiveMode.Read);
                    try
                    {
                        // The classifier entry is required, and deployment stops with Fail if it
                        // is absent.
                        System.IO.Compression.ZipArchiveEntry classifierEntry = archive.GetEntry("Models/classifier.bin");
                        if (classifierEntry == null)
                            return ActivityPredictionDeploymentResult.Fail("Classifier model not found in package.");
                        System.IO.Stream entryStream1 = classifierEntry.Open();
                        try
                        {
                            System.IO.MemoryStream ms = new System.IO.MemoryStream();
                            try
                            {
                                // The entry is copied into memory because the entry stream is only
                                // usable while the archive is open, and the archive is disposed
                                // before any file is written.
                                await entryStream1.CopyToAsync((System.IO.Stream)ms);
                                classifierBytes = ms.ToArray();
                            }
                            finally
                            {
                                if (ms != null)
                                    ((System.IDisposable)ms).Dispose();
                            }
                        }
                        finally
                        {
                            if (entryStream1 != null)
                                ((System.IDisposable)entryStream1).Dispose();
                        }
                        // The regressor entry is optional. When it is absent, regressorBytes stays
                        // null and no regressor is saved or registered.
                        System.IO.Compression.ZipArchiveEntry regressorEntry = archive.GetEntry("Models/regressor.bin");
                        if (regressorEntry != null)
                        {
                            System.IO.Stream entryStream2 = regressorEntry.Open();
                            try
                            {
                                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                                try
                                {
                                    await entryStream2.CopyToAsync((System.IO.Stream)ms);
                                    regressorBytes = ms.ToArray();
                                }
                                finally
                                {
                                    if (ms != null)
                                        ((System.IDisposable)ms).Dispose();
                                }
                            }
                            finally
                            {
                                if (entryStream2 != null)
                                    ((System.IDisposable)entryStream2).Dispose();
                            }
                        }
                        // The package metadata is read only when the caller supplied no training
                        // info. If the entry is also absent, extractedTrainingInfo stays null and
                        // the operator later gets empty feature lists and no metrics.
                        if (trainingInfo == null)
                        {
                            System.IO.Compression.ZipArchiveEntry metaEntry = archive.GetEntry("Metadata/TrainingInfo.json");
                            if (metaEntry != null)
                            {
                                System.IO.Stream entryStream3 = metaEntry.Open();
                                try
                                {
                                    System.IO.StreamReader reader = new System.IO.StreamReader(entryStream3, System.Text.Encoding.UTF8);
                                    try
                                    {
                                        extractedTrainingInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<valdetor.Engine.Enrichment.AutoML.ActivityPredictionTrainingInfo>(await reader.ReadToEndAsync());
                                    }
                                    finally
                                    {
                                        if (reader != null)
                                            ((System.IDisposable)reader).Dispose();
                                    }
                                }
                                finally
                                {
                                    if (entryStream3 != null)
                                        ((System.IDisposable)entryStream3).Dispose();
                                }
                            }
                        }
                        else
                            extractedTrainingInfo = trainingInfo;
                    }
                    finally
                    {
                        if (archive != null)
                            ((System.IDisposable)archive).Dispose();
                    }
                }
                finally
                {
                    if (zipStream != null)
                        ((System.IDisposable)zipStream).Dispose();
                }
                // Fresh ids are generated on every call, so redeploying writes new model files
                // beside any earlier ones instead of overwriting them.
                System.Guid classifierModelId = System.Guid.NewGuid();
                modelDir = valdetor.Engine.EnrichmentAPI.EnrichmentExecutionSettings.GetEnrichmentModelDirectory(projectDir, classifierModelId);
                string modelPath = valdetor.Engine.EnrichmentAPI.EnrichmentExecutionSettings.GetEnrichmentModelFile(projectDir, classifierModelId);
                System.Guid enrichmentBlockId = System.Guid.NewGuid();
                System.Nullable<System.Guid> regressorModelId = new System.Nullable<System.Guid>();
                // Records each file written so far, so that a failure part way through can delete
                // them.
                System.Collections.Generic.List<string> savedFiles = new System.Collections.Generic.List<string>();
                try
                {
                    // Creates the per-model directory, which may not exist yet, before the file is
                    // written.
                    System.IO.Directory.CreateDirectory(modelDir);
                    await System.IO.File.WriteAllBytesAsync(modelPath, classifierBytes);
                    savedFiles.Add(modelPath);
                    Serilog.Log.Information("ActivityPredictionDeploymentService: Saved classifier model to {Path} ({Size} bytes)", (object)modelPath, (object)classifierBytes.Length);
                    // Registers the classifier row with type code 2 under the shared block id. The
                    // name follows the pattern ActivityPrediction-{activity}-Classifier.
                    await this._dbService.Database.EnrichmentModels.AddNewModel(enrichmentBlockId, classifierModelId, 2, "ActivityPrediction-" + targetActivity + "-Classifier", null);
                    // A regressor is deployed only if its entry had content, so a zero-length
                    // entry is treated the same as a missing one.
                    if (regressorBytes != null && regressorBytes.Length != 0)
                    {
                        regressorModelId = new System.Nullable<System.Guid>(System.Guid.NewGuid());
                        string regressorDir = valdetor.Engine.EnrichmentAPI.EnrichmentExecutionSettings.GetEnrichmentModelDirectory(projectDir, regressorModelId.Value);
                        string regressorModelPath = valdetor.Engine.EnrichmentAPI.EnrichmentExecutionSettings.GetEnrichmentModelFile(projectDir, regressorModelId.Value);
                        System.IO.Directory.CreateDirectory(regressorDir);
                        await System.IO.File.WriteAllBytesAsync(regressorModelPath, regressorBytes);
                        savedFiles.Add(regressorModelPath);
                        Serilog.Log.Information("ActivityPredictionDeploymentService: Saved regressor model to {Path} ({Size} bytes)", (object)regressorModelPath, (object)regressorBytes.Length);
                        // Registers the regressor row with type code 3 under the same block id as
                        // the classifier.
                        await this._dbService.Database.EnrichmentModels.AddNewModel(enrichmentBlockId, regressorModelId.Value, 3, "ActivityPrediction-" + targetActivity + "-Regressor", null);
                    }
                }
                catch (System.Exception ex)
                {
                    // Deletes the files written before the failure. Any error during deletion is
                    // ignored so that the original exception is the one rethrown.
                    Serilog.Log.Warning(ex, "ActivityPredictionDeploymentService: Model persistence failed, cleaning up {FileCount} saved files", (object)savedFiles.Count);
                    foreach (string file in savedFiles)
                    {
                        try
                        {
                            if (System.IO.File.Exists(file))
                            {
                                System.IO.File.Delete(file);
                                Serilog.Log.Debug("ActivityPredictionDeploymentService: Cleaned up orphaned model file {Path}", (object)file);
                            }
                        }
                        catch
                        {
                        }
                    }
                    // The rethrow reaches the outer catch, which logs it and turns it into a Fail
                    // result.
                    throw;
                }
                // Example: target activity "Send Invoice / EU" sanitizes to "SendInvoiceEU", which
                // gives P_SendInvoiceEU_Likelihood and P_SendInvoiceEU_Time.
                relativePath = SanitizeAttributeName(targetActivity);
                likelihoodAttr = $"P_{relativePath}_Likelihood";
                timeAttr = $"P_{relativePath}_Time";
                // A notebook is matched by its exact name, so repeated deployments for one
                // activity share a single notebook.
                notebook = enrichment.FindNotebook("Activity Prediction - " + targetActivity);
                // Whether the notebook is new is captured before the variable is reassigned,
                // because only a newly built notebook must be added to the enrichment.
                bool isNewNotebook = notebook == null;
                if (notebook == null)
                    notebook = new valdetor.Engine.EnrichmentAPI.ValdetorEnrichmentNotebook()
                    {
                        EnrichmentNotebookId = System.Guid.NewGuid(),
                        Name = "Activity Prediction - " + targetActivity,
                        Enrichment = enrichment,
                        EngineGenerated = false,
                        DateCreated = System.DateTime.UtcNow
                    };
                trainingMetricsJson = (string)null;
                // Only a subset of the training info is stored as metrics JSON. It stays null when
                // there is no training info.
                if (extractedTrainingInfo != null)
                    trainingMetricsJson = Newtonsoft.Json.JsonConvert.SerializeObject((object)new
                    {
                        TotalCases = extractedTrainingInfo.TotalCases,
                        PositiveCases = extractedTrainingInfo.PositiveCases,
                        NegativeCases = extractedTrainingInfo.NegativeCases,
                        BestConfiguration = extractedTrainingInfo.BestConfiguration,
                        TrainingTimestamp = extractedTrainingInfo.TrainingTimestamp
                    });
                // The operator is set to use the pre-trained models by id. When no training info
                // exists, each feature and activity list falls back to an empty list rather than
                // null.
                mlOperator = new valdetor.Engine.Enrichment.OperatorPredictedRemainingTimeML()
                {
                    TargetActivityName = targetActivity,
                    OutputLikelihoodAttributeName = likelihoodAttr,
                    OutputTimeAttributeName = timeAttr,
                    ClassifierModelId = new System.Nullable<System.Guid>(classifierModelId),
                    RegressorModelId = regressorModelId,
                    SavedActivityList = extractedTrainingInfo?.ActivityList ?? new System.Collections.Generic.List<string>(),
                    NumericCaseAttributes = extractedTrainingInfo?.NumericFeatures ?? new System.Collections.Generic.List<string>(),
                    CategoricalCaseAttributes = extractedTrainingInfo?.CategoricalFeatures ?? new System.Collections.Generic.List<string>(),
                    TrainingMetricsJson = trainingMetricsJson,
                    UsePreTrainedModel = true,
                    IncludeTimeSinceFirstOccurrence = true,
                    IncludeBigrams = false
                };
                block = (valdetor.Engine.EnrichmentAPI.EnrichmentBlock)null;
                // Looks for an existing block whose operator targets the same activity, so a
                // redeploy replaces the operator in place instead of adding a second block. A
                // notebook with null Blocks is treated as having no match.
                if (notebook.Blocks != null)
                    block = ((System.Collections.Generic.IEnumerable<valdetor.Engine.EnrichmentAPI.EnrichmentBlock>)notebook.Blocks).FirstOrDefault<valdetor.Engine.EnrichmentAPI.EnrichmentBlock>((System.Func<valdetor.Engine.EnrichmentAPI.EnrichmentBlock, bool>)(b =>
                    {
                        valdetor.Engine.Enrichment.OperatorPredictedRemainingTimeML operatorPredictedRemainingTimeMl = b.Operator as valdetor.Engine.Enrichment.OperatorPredictedRemainingTimeML;
                        return operatorPredictedRemainingTimeMl != null && operatorPredictedRemainingTimeMl.TargetActivityName == targetActivity;
                    }));
                if (block != null)
                {
                    block.Operator = (valdetor.Engine.EnrichmentAPI.IEnrichmentOperator)mlOperator;
                    block.Title = "Activity Prediction: " + targetActivity;
                    // The block id is moved to the new id so it matches the model rows that were
                    // just registered.
                    block.EnrichmentBlockId = new System.Nullable<System.Guid>(enrichmentBlockId);
                }
                else
                {
                    valdetor.Engine.EnrichmentAPI.EnrichmentBlock enrichmentBlock = new valdetor.Engine.EnrichmentAPI.EnrichmentBlock((valdetor.Engine.EnrichmentAPI.IEnrichmentOperator)mlOperator)
                    {
                        Title = "Activity Prediction: " + targetActivity,
                        EnrichmentBlockId = new System.Nullable<System.Guid>(enrichmentBlockId),
                        DateCreated = System.DateTime.UtcNow
                    };
                    // A new block is appended after the notebook's existing blocks.
                    notebook.AddLast(enrichmentBlock);
                }
                // An existing notebook is already part of the enrichment, so only a newly built
                // one is added.
                if (isNewNotebook)
                    enrichment.AddNotebook(notebook);
                Serilog.Log.Information("ActivityPredictionDeploymentService: Created enrichment block for '{Activity}'. ClassifierModelId={ClassifierModelId}, RegressorModelId={RegressorModelId}, Attributes: {LikelihoodAttr}, {TimeAttr}", (object)targetActivity, (object)classifierModelId, (object)regressorModelId, (object)likelihoodAttr, (object)timeAttr);
                return ActivityPredictionDeploymentResult.Ok(classifierModelId, regressorModelId, likelihoodAttr, timeAttr, enrichmentBlockId);
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Error(ex, "ActivityPredictionDeploymentService: Error deploying model for '{Activity}'", (object)targetActivity);
                return ActivityPredictionDeploymentResult.Fail("Deployment failed: " + ex.Message);
            }
        }
        /// <summary>
        /// Keeps only characters for which char.IsLetterOrDigit is true, including non-ASCII
        /// letters, and drops spaces and punctuation. Example: "A-B 2" becomes "AB2". Names that
        /// differ only in such characters, like "A B" and "AB", give the same attribute names. A
        /// name made only of symbols gives an empty string, which yields P__Likelihood.
        /// </summary>
        private static string SanitizeAttributeName(string name)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in name)
            {
                if (char.IsLetterOrDigit(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// User options for a training run. CreateStepSettings copies them unchanged into the action
    /// step's JSON settings.
    /// </summary>
    public class ActivityPredictionScheduleConfig
    {
        /// <summary>
        /// Preset name. MapSearchIntensityToPreset produces the values Quick, Default and Thorough.
        /// </summary>
        public string ConfigPreset
        {
            get;
            set;
        } = "Default";
        /// <summary>
        /// A null value is serialized as null, which is distinct from an explicit false.
        /// </summary>
        public System.Nullable<bool> EnableFastForest
        {
            get;
            set;
        }
        public System.Nullable<bool> EnableLightGbm
        {
            get;
            set;
        }
        public System.Nullable<bool> EnableFastTree
        {
            get;
            set;
        }
        public System.Nullable<bool> EnableLinear
        {
            get;
            set;
        }
        /// <summary>
        /// May be null, and is then serialized as null.
        /// </summary>
        public System.Collections.Generic.List<System.Guid>? NotifyUserIds
        {
            get;
            set;
        }
    }
}
namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Status fields for an execution as separate flags and text. Dates stay null until they are
    /// set.
    /// </summary>
    public class ActivityPredictionExecutionStatus
    {
        public bool IsPending
        {
            get;
            set;
        }
        public bool IsRunning
        {
            get;
            set;
        }
        public bool IsCompleted
        {
            get;
            set;
        }
        public bool HasError
        {
            get;
            set;
        }
        public string? Status
        {
            get;
            set;
        }
        public string? Notes
        {
            get;
            set;
        }
        public System.Nullable<System.DateTime> DateStarted
        {
            get;
            set;
        }
        public System.Nullable<System.DateTime> DateEnded
        {
            get;
            set;
        }
    }
}
namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Creates or reuses the training action for an activity, queues executions, and reads a
    /// finished run's summary and report from its package.
    /// </summary>
    public class ActivityPredictionScheduleService
    {
        private readonly valdetor.DatabaseRepository.ValdetorDbService _dbService;
        private readonly valdetor.AutomatedActions.ActionDomainService _actionService;
        public ActivityPredictionScheduleService(valdetor.DatabaseRepository.ValdetorDbService dbService, valdetor.AutomatedActions.ActionDomainService actionService)
        {
            this._dbService = dbService;
            this._actionService = actionService;
        }
        /// <summary>
        /// Maps Low to Quick, Medium to Default and High to Thorough. Any other value falls back to
        /// Default.
        /// </summary>
        public static string MapSearchIntensityToPreset(valdetor.Engine.Enrichment.AutoML.Algorithms.SearchIntensity intensity)
        {
            switch (intensity)
            {
                case valdetor.Engine.Enrichment.AutoML.Algorithms.SearchIntensity.Low:
                    return "Quick";
                case valdetor.Engine.Enrichment.AutoML.Algorithms.SearchIntensity.Medium:
                    return "Default";
                case valdetor.Engine.Enrichment.AutoML.Algorithms.SearchIntensity.High:
                    return "Thorough";
                default:
                    return "Default";
            }
        }
        /// <summary>
        /// One action exists per project and name "Activity Prediction - {activity}". An existing
        /// action is reused with refreshed step settings, otherwise a new one is created. Every
        /// call queues a new manual execution, even when the action existed. The returned pair
        /// identifies the package later read by GetTrainingResultsAsync, GetHtmlReportAsync and
        /// DeployModelAsync.
        /// </summary>
        public (System.Guid actionId, System.Guid executionId) ScheduleTraining(System.Guid projectId, System.Guid datasetId, string targetActivity, ActivityPredictionScheduleConfig config)
        {
            System.ArgumentException.ThrowIfNullOrEmpty(targetActivity, nameof(targetActivity));
            string actionName = "Activity Prediction - " + targetActivity;
            // The lookup is scoped to the project, so the same activity name in another project
            // creates a separate action.
            valdetor.DatabaseRepository.Models.TblAction existingAction = this._dbService.Database.Actions.FindByName(actionName, projectId);
            System.Guid actionId;
            if (existingAction != null)
            {
                actionId = existingAction.ActionId;
                // If the existing action has no step of the activity prediction type, no settings
                // change. The execution is still queued with the old settings.
                this.UpdateActionStepSettings(existingAction, datasetId, targetActivity, config);
            }
            else
                actionId = this.CreateAction(projectId, datasetId, targetActivity, actionName, config);
            // The record's execution id is the one used to build the package path for this run.
            valdetor.AutomatedActions.Models.ActionExecutionQueueDto executionRecord = this._actionService.AddToExecutionQueueOnly(actionId, valdetor.AutomatedActions.Models.ActionTriggerByType.Manual);
            return (actionId, executionRecord.ActionExecutionId);
        }
        /// <summary>
        /// Returns null when the package is missing or empty, when Summary.json is absent, or when
        /// any read or parse error occurs. Callers therefore cannot tell those cases apart.
        /// </summary>
        public async System.Threading.Tasks.Task<valdetor.Engine.Enrichment.AutoML.ActivityPredictionSummary?> GetTrainingResultsAsync(System.Guid actionId, System.Guid executionId, string tenantName)
        {
            try
            {
                // Must match the path DeployModelAsync builds from the same two ids.
                string zipPath = $"ExecutionPackages\\Actions\\{actionId}\\Executions\\{executionId}.zip";
                byte[] zipBytes = await valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage().ReadAllBytesAsync(tenantName, zipPath);
                if (zipBytes == null || zipBytes.Length == 0)
                    return (valdetor.Engine.Enrichment.AutoML.ActivityPredictionSummary)null;
                valdetor.Engine.Enrichment.AutoML.ActivityPredictionSummary result;
                using (System.IO.MemoryStream zipStream = new System.IO.MemoryStream(zipBytes))
                {
                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive((System.IO.Stream)zipStream, System.IO.Compression.ZipArchiveMode.Read))
                    {
                        // The summary entry is expected at the root of the zip, not in a folder.
                        System.IO.Compression.ZipArchiveEntry summaryEntry = archive.GetEntry("Summary.json");
                        if (summaryEntry == null)
                            return (valdetor.Engine.Enrichment.AutoML.ActivityPredictionSummary)null;
                        using (System.IO.Stream entryStream = summaryEntry.Open())
                        {
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(entryStream, System.Text.Encoding.UTF8))
                                result = Newtonsoft.Json.JsonConvert.DeserializeObject<valdetor.Engine.Enrichment.AutoML.ActivityPredictionSummary>(await reader.ReadToEndAsync());
                        }
                    }
                }
                return result;
            }
            catch (System.Exception)
            {
                return (valdetor.Engine.Enrichment.AutoML.ActivityPredictionSummary)null;
            }
        }
        /// <summary>
        /// Same lookup and null-on-any-failure behaviour as GetTrainingResultsAsync, but it returns
        /// the raw text of Report.html from the zip root.
        /// </summary>
        public async System.Threading.Tasks.Task<string?> GetHtmlReportAsync(System.Guid actionId, System.Guid executionId, string tenantName)
        {
            try
            {
                string zipPath = $"ExecutionPackages\\Actions\\{actionId}\\Executions\\{executionId}.zip";
                byte[] zipBytes = await valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage().ReadAllBytesAsync(tenantName, zipPath);
                if (zipBytes == null || zipBytes.Length == 0)
                    return (string)null;
                string result;
                using (System.IO.MemoryStream zipStream = new System.IO.MemoryStream(zipBytes))
                {
                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive((System.IO.Stream)zipStream, System.IO.Compression.ZipArchiveMode.Read))
                    {
                        System.IO.Compression.ZipArchiveEntry reportEntry = archive.GetEntry("Report.html");
                        if (reportEntry == null)
                            return (string)null;
                        using (System.IO.Stream entryStream = reportEntry.Open())
                        {
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(entryStream, System.Text.Encoding.UTF8))
                                result = await reader.ReadToEndAsync();
                        }
                    }
                }
                return result;
            }
            catch (System.Exception)
            {
                return (string)null;
            }
        }
        /// <summary>
        /// Builds a new action with a single step, number 1, of type ActionStepActivityPrediction
        /// carrying the JSON settings, with MaxRunTime 3600.
        /// </summary>
        private System.Guid CreateAction(System.Guid projectId, System.Guid datasetId, string targetActivity, string actionName, ActivityPredictionScheduleConfig config)
        {
            string stepSettings = ActivityPredictionScheduleService.CreateStepSettings(datasetId, targetActivity, config);
            valdetor.AutomatedActions.Models.AddActionDto addDto = new valdetor.AutomatedActions.Models.AddActionDto()
            {
                ProjectId = projectId,
                ActionName = actionName,
                Description = "Train activity prediction model for '" + targetActivity + "'",
                Disabled = false,
                MaxRunTime = 3600,
                ActionSteps = new valdetor.AutomatedActions.Models.ActionStepDto[1]
                {
                    new valdetor.AutomatedActions.Models.ActionStepDto()
                    {
                        ActionStepId = System.Guid.NewGuid(),
                        ActionStepNumber = 1,
                        Description = "Train activity prediction model",
                        ActionStepType = "ActionStepActivityPrediction",
                        ActionStepSettings = stepSettings
                    }
                }
            };
            // Add returns the new action's id, which ScheduleTraining then uses to queue the
            // execution.
            return this._actionService.Add(addDto);
        }
        /// <summary>
        /// Rewrites the settings of the first activity prediction step and saves the whole action.
        /// If no such step exists, nothing is saved.
        /// </summary>
        private void UpdateActionStepSettings(valdetor.DatabaseRepository.Models.TblAction existingAction, System.Guid datasetId, string targetActivity, ActivityPredictionScheduleConfig config)
        {
            string stepSettings = ActivityPredictionScheduleService.CreateStepSettings(datasetId, targetActivity, config);
            valdetor.DatabaseRepository.Models.TblActionStep actionStep = ((System.Collections.Generic.IEnumerable<valdetor.DatabaseRepository.Models.TblActionStep>)existingAction.TblActionSteps).FirstOrDefault<valdetor.DatabaseRepository.Models.TblActionStep>((System.Func<valdetor.DatabaseRepository.Models.TblActionStep, bool>)(s => s.ActionStepType == "ActionStepActivityPrediction"));
            if (actionStep != null)
            {
                actionStep.ActionStepSettings = stepSettings;
                this._dbService.Database.Actions.Update(existingAction);
            }
        }
        /// <summary>
        /// The anonymous object's property names become the JSON keys. Create and update both call
        /// this method, so their settings share one shape.
        /// </summary>
        private static string CreateStepSettings(System.Guid datasetId, string targetActivity, ActivityPredictionScheduleConfig config)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject((object)new
            {
                DataSetId = datasetId,
                TargetActivity = targetActivity,
                ConfigPreset = config.ConfigPreset,
                EnableFastForest = config.EnableFastForest,
                EnableLightGbm = config.EnableLightGbm,
                EnableFastTree = config.EnableFastTree,
                EnableLinear = config.EnableLinear,
                NotifyUserIds = config.NotifyUserIds
            });
        }
    }
}
