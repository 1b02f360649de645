/*
 * Trains a model that predicts whether and when a target activity occurs in a dataset's event log,
 * and runs it as an action step. Execute checks the execution parameters and settings, reads the
 * dataset record, and loads its event log through the tenant. It then passes the options to
 * ActivityPredictionTrainer and saves the returned package bytes to tenant storage under the
 * action and execution IDs. Last, it can email the chosen users. Failures come back as errors on
 * the step result rather than as thrown exceptions. LoadSettings and SaveSettings round-trip the
 * same eight settings as JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Email;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Enrichment.AutoML;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using Newtonsoft.Json;
using Serilog;

namespace valdetor.Studio.ActionSteps
{
    /// <summary>
    /// Action step to train multi-output activity prediction models.
    /// Predicts both IF (classification) and WHEN (regression) a target activity will occur.
    /// Saves the trained package to tenant storage.
    /// </summary>
    public class ActionStepActivityPrediction : ActionStepBase
    {
        /// <summary>
        /// The dataset ID to train on
        /// </summary>
        public Guid DatasetId { get; set; }

        /// <summary>
        /// The target activity to predict
        /// </summary>
        public string TargetActivity { get; set; } = string.Empty;

        /// <summary>
        /// Configuration preset: Default or Extensive
        /// </summary>
        public string ConfigPreset { get; set; } = "Default";

        /// <summary>
        /// Enable FastForest algorithm (overrides preset)
        /// </summary>
        public bool? EnableFastForest { get; set; }

        /// <summary>
        /// Enable LightGbm algorithm (overrides preset)
        /// </summary>
        public bool? EnableLightGbm { get; set; }

        /// <summary>
        /// Enable FastTree algorithm (overrides preset)
        /// </summary>
        public bool? EnableFastTree { get; set; }

        /// <summary>
        /// Enable Linear SDCA algorithm (overrides preset)
        /// </summary>
        public bool? EnableLinear { get; set; }

        /// <summary>
        /// List of user IDs to notify when training completes (empty = no notification)
        /// </summary>
        public List<Guid>? NotifyUserIds { get; set; }

        /// <summary>
        /// Executes the activity prediction training action step.
        /// </summary>
        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
        {
            // Every early exit below returns this same result through AddError, so the caller
            // always gets a result object, never a null.
            var stepResult = new ActionStepExecuteResult(this);
            // The stopwatch is stopped right after Train returns, so the "Completed in" figure
            // covers parsing, loading and training but not the upload or the email.
            var overallStopwatch = Stopwatch.StartNew();

            // Exceptions from parsing, the database, loading, training or storage all land in the
            // catch below and become a "Fatal error" result instead of propagating.
            try
            {
                // Parse execution parameters
                if (string.IsNullOrWhiteSpace(parameterJson))
                {
                    return stepResult.AddError("parameterJson is required");
                }

                // The parameters use System.Text.Json, whose default property matching is
                // case-sensitive, while the step settings use Newtonsoft. Malformed JSON throws
                // here and is reported through the outer catch.
                var executionParameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);

                // The null-conditional covers both a literal "null" payload, which deserializes to
                // null, and a payload with no connection string.
                if (executionParameters?.DbConnectionString == null)
                {
                    return stepResult.AddError("DbConnectionString is required in ExecutionParameters");
                }

                if (executionParameters.TenantInfo == null)
                {
                    return stepResult.AddError("TenantInfo is required in ExecutionParameters");
                }

                // DatasetId comes from the step settings, so Guid.Empty means LoadSettings
                // supplied none.
                if (DatasetId == Guid.Empty)
                {
                    return stepResult.AddError("DatasetId is required");
                }

                if (string.IsNullOrWhiteSpace(TargetActivity))
                {
                    return stepResult.AddError("TargetActivity is required");
                }

                var database = new ValdetorDatabase(executionParameters.DbConnectionString);

                // Get dataset metadata
                var dataset = database.Datasets.Get(DatasetId);
                if (dataset == null)
                {
                    return stepResult.AddError($"Dataset not found: {DatasetId}");
                }

                Log.Information("[ActivityPrediction] Starting training for dataset " + dataset.DatasetName + ", target: " + TargetActivity);

                // Load event log
                var superLog = await LoadEventLogAsync(database, dataset, executionParameters.TenantInfo.Name);

                // A missing tenant does not reach this check, because LoadEventLogAsync throws and
                // the outer catch reports it. Null here means the dataset reader itself returned
                // no log.
                if (superLog == null)
                {
                    return stepResult.AddError($"Could not load event log for dataset: {DatasetId}");
                }

                // Build training options
                var options = new ActivityPredictionOptions
                {
                    TargetActivity = TargetActivity,
                    ConfigPreset = ConfigPreset,
                    EnableFastForest = this.EnableFastForest,
                    EnableLightGbm = this.EnableLightGbm,
                    EnableFastTree = this.EnableFastTree,
                    EnableLinear = this.EnableLinear,
                    DatasetName = dataset.DatasetName,
                    DatasetId = DatasetId,
                    ActionId = valdetorActionData.ActionId,
                    ExecutionId = valdetorActionData.ExecutionId
                };

                // Train using shared trainer service with logging callback
                var trainer = new ActivityPredictionTrainer(
                    superLog,
                    options,
                    msg =>
                    {
                        // Blank trainer messages are dropped so the debug log holds only
                        // meaningful lines.
                        if (!string.IsNullOrWhiteSpace(msg))
                        {
                            Log.Debug("[ActivityPrediction] " + msg);
                        }
                    },
                    (current, total) =>
                    {
                        // Throttles progress logging to every fifth configuration plus the final
                        // one. For example, with total 12 it logs at 5, 10 and 12.
                        if (current % 5 == 0 || current == total)
                        {
                            Log.Information($"[ActivityPrediction] Progress: {current}/{total} configurations");
                        }
                    });

                // Train is called synchronously, so the whole training run occupies this thread
                // before the method continues.
                var result = trainer.Train();

                overallStopwatch.Stop();

                // Append any notes from the trainer
                stepResult.Notes = result.Notes;

                // Save package if training succeeded
                if (result.Success)
                {
                    // Save to ExecutionPackages location
                    String packageFilePath = $"ExecutionPackages\\Actions\\{valdetorActionData.ActionId}\\Executions\\{valdetorActionData.ExecutionId}.zip";

                    var storage = ValdetorStorageHelper.GetTenantStorage();
                    // The file name is the execution ID inside a folder for the action ID, so each
                    // execution writes its own package under the tenant's storage.
                    storage.SaveBytes(executionParameters.TenantInfo.Name, packageFilePath, result.PackageBytes);

                    // Integer division truncates the size. For example, 1,500 bytes reports as 1
                    // KB, and anything under 1,024 bytes reports as 0 KB.
                    Log.Information($"[ActivityPrediction] Uploaded package ({result.PackageBytes.Length / 1024:N0} KB) to: {packageFilePath}");

                    // The line is appended after the trainer's notes. If those notes were null,
                    // string concatenation treats them as empty.
                    stepResult.Notes += $"\nPackage uploaded: {result.PackageBytes.Length / 1024:N0} KB\n";

                    // Parse summary for email
                    ActivityPredictionSummary? summary = null;
                    // A missing or unparsable summary leaves it null, and the email then shows
                    // "N/A" for every metric instead of failing the step.
                    if (!string.IsNullOrEmpty(result.SummaryJson))
                    {
                        try
                        {
                            summary = JsonConvert.DeserializeObject<ActivityPredictionSummary>(result.SummaryJson);
                        }
                        catch { }
                    }

                    // The email is awaited before the completion log. Any email error is caught
                    // inside, so it never turns a successful training into a failed step.
                    await SendCompletionEmailAsync(database, executionParameters, dataset.DatasetName, summary);
                }
                else
                {
                    // The trainer's notes were already copied onto the result, so the failure
                    // result still carries them alongside the error message.
                    return stepResult.AddError($"Training failed: {result.ErrorMessage}");
                }

                Log.Information($"[ActivityPrediction] Completed in {overallStopwatch.Elapsed.TotalMinutes:F1} minutes");
            }
            catch (Exception exception)
            {
                Log.Error(exception, "[ActivityPrediction] Fatal error during training");
                // Only the exception message reaches the step result. The full exception with
                // stack trace goes to the log above.
                return stepResult.AddError($"Fatal error: {exception.Message}");
            }

            // Reached only on the success path, because every failure branch returns earlier.
            return stepResult;
        }

        /// <summary>
        /// Loads the event log for the given dataset.
        /// </summary>
        private async Task<SuperLog?> LoadEventLogAsync(ValdetorDatabase database, TblDataset dataset, string tenantName)
        {
            var tenant = database.Tenants.GetTenantByName(tenantName);
            if (tenant == null)
            {
                // Throwing here, rather than returning null, makes the caller report "Fatal error:
                // Tenant not found…" instead of the generic "Could not load event log" message.
                throw new Exception($"Tenant not found: {tenantName}");
            }
            return await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
        }

        /// <summary>
        /// Sends an email notification to configured users when training completes.
        /// </summary>
        private async Task SendCompletionEmailAsync(
            ValdetorDatabase database,
            ExecutionParameters executionParameters,
            string? datasetName,
            ActivityPredictionSummary? summary)
        {
            // The whole body is guarded so that lookup, configuration or sending problems only
            // produce a warning.
            try
            {
                // Check if any users are configured for notification
                if (NotifyUserIds == null || NotifyUserIds.Count == 0)
                {
                    Log.Debug("[ActivityPrediction] No users configured for email notification");
                    // A null or empty recipient list means notifications were not requested, which
                    // is why this logs at debug rather than warning level.
                    return;
                }

                // TenantInfo was already checked in Execute, so the null-conditional here only
                // guards direct calls.
                if (await ValdetorEmailHelper.IsEmailServiceDisabled(executionParameters.TenantInfo?.Id))
                {
                    Log.Warning("[ActivityPrediction] Email service is disabled for tenant");
                    return;
                }

                // Gather email addresses from user IDs
                var emailAddresses = new List<string>();
                // Each ID costs one user lookup. Unknown users and users without an email value
                // are skipped silently, and duplicate IDs add the same address twice.
                foreach (var userId in NotifyUserIds)
                {
                    var user = database.Users.GetUserById(userId);
                    if (user != null && user.Emails != null && !string.IsNullOrWhiteSpace(user.Emails))
                    {
                        // The Emails value is added exactly as stored, without being split or
                        // trimmed.
                        emailAddresses.Add(user.Emails);
                    }
                }

                // Recipients were configured but none resolved to an address, so this logs a
                // warning rather than a debug message.
                if (emailAddresses.Count == 0)
                {
                    Log.Warning("[ActivityPrediction] No valid email addresses found for notification");
                    return;
                }

                // Build email subject and body
                var subject = $"Activity Prediction Complete: {TargetActivity}";
                var body = BuildCompletionEmailBody(datasetName, summary);

                // A structured Serilog template, so the recipient count is logged as a property
                // and not only as text.
                Log.Information("[ActivityPrediction] Sending completion email to {RecipientCount} recipients", emailAddresses.Count);

                var emailResult = await ValdetorEmailHelper.SendEmail(
                    subject,
                    body,
                    emailAddresses,
                    null,
                    executionParameters.TenantInfo?.Id,
                    EmailType.General);

                // A send that reports failure is logged but, like a thrown exception, does not
                // affect the step result.
                if (emailResult.Success)
                {
                    Log.Information("[ActivityPrediction] Completion email sent successfully");
                }
                else
                {
                    Log.Warning("[ActivityPrediction] Failed to send completion email: {Error}", emailResult.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Don't fail the action if email fails
                Log.Warning(ex, "[ActivityPrediction] Failed to send completion email");
            }
        }

        /// <summary>
        /// Builds the HTML email body with training results summary.
        /// </summary>
        private string BuildCompletionEmailBody(string? datasetName, ActivityPredictionSummary? summary)
        {
            // The classification ratios are scaled to percentages with one decimal. For example,
            // 0.8734 becomes "87.3%". Formatting follows the current culture.
            var classificationAccuracyPct = summary != null ? $"{summary.ClassificationAccuracy * 100:F1}%" : "N/A";
            var classificationF1Pct = summary != null ? $"{summary.ClassificationF1 * 100:F1}%" : "N/A";
            // R-squared stays a plain ratio with two decimals rather than a percentage. For
            // example, 0.6512 becomes "0.65".
            var regressionR2 = summary != null ? $"{summary.RegressionRSquared:F2}" : "N/A";
            // Missing text fields fall back to "N/A", whether the whole summary is null or only
            // that field is.
            var bestAlgorithm = summary?.BestAlgorithm ?? "N/A";
            var reliabilityLevel = summary?.ReliabilityLevel ?? "N/A";

            // In this verbatim interpolated string, CSS braces are doubled so they are not read as
            // holes, and attribute quotes are doubled to escape them.
            return $@"
<!DOCTYPE html>
<html>
<head>
    <style>
        body {{ font-family: Arial, sans-serif; line-height: 1.6; color: #333; }}
        .container {{ max-width: 600px; margin: 0 auto; padding: 20px; }}
        h2 {{ color: #2563eb; }}
        h3 {{ color: #374151; margin-top: 24px; }}
        .metric {{ margin: 8px 0; }}
        .metric-label {{ font-weight: bold; color: #6b7280; }}
        .metric-value {{ color: #111827; }}
        .footer {{ margin-top: 32px; font-size: 12px; color: #9ca3af; }}
    </style>
</head>
<body>
    <div class=""container"">
        <h2>Activity Prediction Training Complete</h2>

        <p><span class=""metric-label"">Target Activity:</span> <span class=""metric-value"">{TargetActivity}</span></p>
        <p><span class=""metric-label"">Dataset:</span> <span class=""metric-value"">{datasetName}</span></p>

        <h3>Classification Results (Will it happen?)</h3>
        <div class=""metric""><span class=""metric-label"">Accuracy:</span> <span class=""metric-value"">{classificationAccuracyPct}</span></div>
        <div class=""metric""><span class=""metric-label"">F1 Score:</span> <span class=""metric-value"">{classificationF1Pct}</span></div>

        <h3>Regression Results (When will it happen?)</h3>
        <div class=""metric""><span class=""metric-label"">R-Squared:</span> <span class=""metric-value"">{regressionR2}</span></div>

        <h3>Model Information</h3>
        <div class=""metric""><span class=""metric-label"">Best Algorithm:</span> <span class=""metric-value"">{bestAlgorithm}</span></div>
        <div class=""metric""><span class=""metric-label"">Reliability Level:</span> <span class=""metric-value"">{reliabilityLevel}</span></div>

        <p style=""margin-top: 24px;"">View the full results in cyraNex.</p>

        <div class=""footer"">
            This is an automated notification from valdetor Activity Prediction.
        </div>
    </div>
</body>
</html>";
        }

        /// <summary>
        /// Gets the type of this action step.
        /// </summary>
        public override Type GetActionStepType()
        {
            return typeof(ActionStepActivityPrediction);
        }

        /// <summary>
        /// Gets the name of this action step type.
        /// </summary>
        public override string GetActionStepTypeName()
        {
            return "ActionStepActivityPrediction";
        }

        /// <summary>
        /// Loads the action step settings from JSON and populates properties.
        /// </summary>
        public override void LoadSettings(string jsonText)
        {
            // Newtonsoft builds a fresh instance, so keys absent from the JSON take that
            // instance's defaults (empty target, "Default" preset, nulls). Copying them over
            // resets those properties instead of keeping the current values.
            var settings = JsonConvert.DeserializeObject<ActionStepActivityPrediction>(jsonText);

            // A JSON text of "null" yields null, and in that case every property keeps its current
            // value.
            if (settings != null)
            {
                DatasetId = settings.DatasetId;
                TargetActivity = settings.TargetActivity;
                ConfigPreset = settings.ConfigPreset;
                EnableFastForest = settings.EnableFastForest;
                EnableLightGbm = settings.EnableLightGbm;
                EnableFastTree = settings.EnableFastTree;
                EnableLinear = settings.EnableLinear;
                NotifyUserIds = settings.NotifyUserIds;
            }
        }

        /// <summary>
        /// Serializes the current action step settings to JSON.
        /// </summary>
        public override string SaveSettings()
        {
            // The anonymous object uses the same property names as the class, so LoadSettings can
            // read the saved text back into an ActionStepActivityPrediction.
            var settings = new
            {
                DatasetId,
                TargetActivity,
                ConfigPreset,
                EnableFastForest,
                EnableLightGbm,
                EnableFastTree,
                EnableLinear,
                NotifyUserIds
            };
            return JsonConvert.SerializeObject(settings);
        }
    }
}
