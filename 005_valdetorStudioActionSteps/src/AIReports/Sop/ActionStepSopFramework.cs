/*
 * Generates a DOCX Standard Operating Procedure for one process from a dataset's event log, saves
 * it to tenant storage and can email it. Execute runs the steps in order: check parameters, look
 * up the action's project, load the event log, create an LLM service, generate the document, save
 * it, then send the optional email. Any failure before the email returns the step result with an
 * error, and progress is added to Notes as it goes. LoadSettings and SaveSettings carry the seven
 * parameter properties as Newtonsoft JSON, while the run-time parameterJson is read with
 * System.Text.Json.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;
using valdetor.Email;
using valdetor.Email.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.ActionSteps.AIReports.Sop
{
    /// <summary>
    /// Action step that generates a complete SOP (Standard Operating Procedure) framework document.
    /// </summary>
    public class ActionStepSopFramework : ActionStepBase
    {
        #region Parameters

        /// <summary>
        /// Must not be Guid.Empty; Execute rejects an empty ID before it opens the database.
        /// </summary>
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Required and non-blank; used in logs, in the generator call, in the stored and attached
        /// file names, and in the email subject and body.
        /// </summary>
        public string ProcessName { get; set; } = string.Empty;

        /// <summary>
        /// Passed to the generator unchanged; Execute does no check on the value.
        /// </summary>
        public string Language { get; set; } = "en";

        /// <summary>
        /// Only has an effect when the dataset has a ResourceColumnName; otherwise Execute turns it
        /// off and adds a note.
        /// </summary>
        public bool IncludeResourceSection { get; set; } = true;

        /// <summary>
        /// Passed straight through to the generator.
        /// </summary>
        public bool IncludeBpmnDiagram { get; set; } = true;

        /// <summary>
        /// A null or empty list skips the email step; the IDs are matched against
        /// valdetorActionData.UserList to find addresses.
        /// </summary>
        public List<Guid> EmailUserIds { get; set; }

        /// <summary>
        /// Used as the email subject only when not blank; otherwise a subject is built from the
        /// process name.
        /// </summary>
        public string EmailSubject { get; set; }

        #endregion

        #region Execution

        /// <summary>
        /// Each stage can return early through stepResult.AddError, and the outer catch turns any
        /// exception into a "Fatal error" result, so callers always get a result object back. The
        /// stopwatch covers the whole run but is only stopped and reported on the success path.
        /// </summary>
        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);
            var overallStopwatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                #region Validate Parameters

                if (string.IsNullOrWhiteSpace(parameterJson))
                {
                    return stepResult.AddError("parameterJson is required");
                }

                // Invalid JSON throws here and ends up in the outer catch; a literal "null" gives
                // a null object, which the ?. check below reports as a missing connection string.
                var executionParameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);
                if (executionParameters?.DbConnectionString == null)
                {
                    return stepResult.AddError("DbConnectionString is required in ExecutionParameters");
                }

                if (executionParameters.TenantInfo == null)
                {
                    return stepResult.AddError("TenantInfo is required in ExecutionParameters");
                }

                if (DatasetId == Guid.Empty)
                {
                    return stepResult.AddError("DatasetId is required");
                }

                if (string.IsNullOrWhiteSpace(ProcessName))
                {
                    return stepResult.AddError("ProcessName is required");
                }

                #endregion

                #region Get Action Context

                // A new database wrapper is built from the connection string on every run.
                var database = new ValdetorDatabase(executionParameters.DbConnectionString);
                var currentAction = database.Actions.Find(valdetorActionData.ActionId, true);
                if (currentAction == null)
                {
                    return stepResult.AddError($"Could not find action with ID {valdetorActionData.ActionId}");
                }

                // The action's project decides the storage folder and the project name given to
                // the generator.
                var projectId = currentAction.ProjectId;

                #endregion

                #region Load Dataset and Event Log

                var dataset = database.Datasets.Get(DatasetId);
                if (dataset == null)
                {
                    return stepResult.AddError($"Dataset not found: {DatasetId}");
                }

                // A dataset without a name still proceeds under a placeholder name.
                var datasetName = dataset.DatasetName ?? "Unknown Dataset";
                valdetor.SuperLogging.Log.Information($"[SopFramework] Starting SOP generation for process: {ProcessName}, dataset: {datasetName}");

                // Get project name
                var project = database.Projects.GetById(projectId);
                // A missing project does not fail the step; the placeholder name is used instead.
                var projectName = project?.Name ?? "Unknown Project";

                // Load event log
                var eventLog = await LoadEventLogAsync(database, dataset, executionParameters.TenantInfo.Name);
                // LoadEventLogAsync throws rather than returning null when the tenant is missing,
                // so that case shows up as a fatal error and not as this message.
                if (eventLog == null)
                {
                    return stepResult.AddError($"Could not load event log for dataset: {DatasetId}");
                }

                stepResult.Notes += $"Loaded event log: {eventLog.CaseTable.RowCount} cases, {eventLog.EventTable.RowCount} events\n";

                // Check if resource column is configured
                var hasResourceColumn = !string.IsNullOrWhiteSpace(dataset.ResourceColumnName);
                // For example, IncludeResourceSection true with a blank ResourceColumnName gives
                // includeResources false and a note, so the generator leaves out roles.
                var includeResources = IncludeResourceSection && hasResourceColumn;

                if (IncludeResourceSection && !hasResourceColumn)
                {
                    stepResult.Notes += "Resource column not configured - skipping Roles & Responsibilities section\n";
                }

                // Initialize LLM service
                var llmResult = await valdetor.Studio.CoPilot.Services.LlmServiceHelper.CreateServiceAsync(
                    executionParameters.DbConnectionString,
                    executionParameters.TenantInfo.Id);

                // ErrorMessage may be null, so a fixed message stands in for it.
                if (!llmResult.Success)
                {
                    return stepResult.AddError(llmResult.ErrorMessage ?? "Failed to initialize LLM service.");
                }

                // One service instance is handed to the generator for all of its LLM calls.
                ILLMService sharedLlmService = llmResult.Service;
                valdetor.SuperLogging.Log.Information($"[SopFramework] Using LLM model: {llmResult.ModelDisplayName} ({llmResult.Mode})");
                stepResult.Notes += $"Using LLM: {llmResult.ModelDisplayName} ({llmResult.Mode})\n";

                #endregion

                #region Generate Document

                var generator = new SopDocxGenerator();
                // CancellationToken.None means this generation cannot be cancelled from here.
                var result = await generator.GenerateDocumentAsync(
                    eventLog,
                    ProcessName,
                    datasetName,
                    projectName,
                    Language,
                    includeResources,
                    IncludeBpmnDiagram,
                    sharedLlmService,
                    System.Threading.CancellationToken.None);

                // An empty byte array counts as a failure just like a null result.
                if (result == null || result.DocumentBytes == null || result.DocumentBytes.Length == 0)
                {
                    return stepResult.AddError("Failed to generate SOP document");
                }

                stepResult.Notes += $"Generated DOCX document ({result.DocumentBytes.Length} bytes)\n";
                stepResult.Notes += $"Sections: {result.SectionCount}\n";
                stepResult.Notes += $"Activities documented: {result.ActivityCount}\n";

                #endregion

                #region Save Document

                // The name has the form SOP_<safe name>_<UTC date as yyyy-MM-dd>.docx; files are
                // grouped in one folder per project ID under the tenant's storage.
                var documentFileName = GetDocumentFileName(ProcessName);
                var documentPath = $@"Reports\SOP\{projectId}\{documentFileName}";

                var tenantStorage = valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
                // The tenant name picks the storage area, and the saved path is reported in Notes.
                tenantStorage.SaveBytes(executionParameters.TenantInfo.Name, documentPath, result.DocumentBytes);

                stepResult.Notes += $"Saved document to: {documentPath}\n";

                #endregion

                #region Send Email (Optional)

                // Email errors are caught here, so the step still succeeds with the saved
                // document, and the failure is only logged and noted.
                if (EmailUserIds != null && EmailUserIds.Count > 0)
                {
                    try
                    {
                        await SendDocumentEmailAsync(database, ProcessName, result, valdetorActionData, executionParameters);
                        stepResult.Notes += $"Email sent to {EmailUserIds.Count} recipient(s).\n";
                    }
                    catch (Exception emailEx)
                    {
                        valdetor.SuperLogging.Log.Error(emailEx, "[SopFramework] Failed to send email");
                        stepResult.Notes += $"Failed to send email: {emailEx.Message}\n";
                    }
                }

                #endregion

                overallStopwatch.Stop();
                stepResult.Notes += $"\nTotal time: {overallStopwatch.Elapsed.TotalSeconds:F1}s\n";

                valdetor.SuperLogging.Log.Information($"[SopFramework] Completed in {overallStopwatch.ElapsedMilliseconds}ms");
            }
            catch (Exception ex)
            {
                // Logs the full exception; only its message goes into the step result.
                valdetor.SuperLogging.Log.Error(ex, "[SopFramework] Fatal error during document generation");
                return stepResult.AddError($"Fatal error: {ex.Message}");
            }

            return stepResult;
        }

        private const string DocumentPrefix = "SOP";

        /// <summary>
        /// Splits on the platform's invalid file-name characters and joins with underscores, so
        /// each invalid character becomes one underscore; for example "a//b" gives "a__b".
        /// </summary>
        private static string GetDocumentFileName(string processName)
        {
            var safeName = string.Join("_", processName.Split(System.IO.Path.GetInvalidFileNameChars()));
            return $"{DocumentPrefix}_{safeName}_{DateTime.UtcNow:yyyy-MM-dd}.docx";
        }

        private async Task<SuperLog> LoadEventLogAsync(
            ValdetorDatabase database,
            valdetor.DatabaseRepository.Models.TblDataset dataset,
            string tenantName)
        {
            // Looks up the tenant by name; a missing tenant throws instead of returning null.
            var tenant = database.Tenants.GetTenantByName(tenantName);
            if (tenant == null)
            {
                throw new Exception($"Tenant not found: {tenantName}");
            }

            // Loads the dataset's log for the tenant, calls TopUpActivityInfoList on it, then
            // fills its VariantInfoList from the database for this dataset ID.
            var superLog = await valdetor.DatabaseRepository.DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
            superLog.TopUpActivityInfoList();

            var variantInfoIO = new valdetor.SolutionIO.DatasetVariantInfoIO(database);
            variantInfoIO.FillVariantInfoList(superLog.VariantInfoList, dataset.DatasetId);

            return superLog;
        }

        private async Task SendDocumentEmailAsync(
            ValdetorDatabase database,
            string processName,
            SopDocumentOutput documentOutput,
            ValdetorActionData valdetorActionData,
            ExecutionParameters executionParameters)
        {
            // Checks the list again so that the method also returns quietly when called with no
            // IDs.
            if (EmailUserIds == null || EmailUserIds.Count == 0)
            {
                return;
            }

            // A disabled email service ends the method without an exception, so Execute does not
            // treat it as an error.
            if (await valdetor.Email.ValdetorEmailHelper.IsEmailServiceDisabled(executionParameters.TenantInfo.Id))
            {
                valdetor.SuperLogging.Log.Warning("[SopFramework] Email service is disabled for tenant");
                return;
            }

            // Recipients are users in UserList whose UserId is in EmailUserIds and whose email is
            // not blank. For example, three IDs of which two match users with emails give two
            // recipients; IDs with no matching user are dropped, and a user listed twice is added
            // twice.
            var recipients = new List<string>();
            if (valdetorActionData.UserList != null && EmailUserIds != null)
            {
                foreach (var user in valdetorActionData.UserList)
                {
                    if (!string.IsNullOrWhiteSpace(user.Email) && EmailUserIds.Contains(user.UserId))
                    {
                        recipients.Add(user.Email);
                    }
                }
            }

            if (recipients.Count == 0)
            {
                valdetor.SuperLogging.Log.Warning("[SopFramework] No valid email recipients found");
                return;
            }

            var subject = !string.IsNullOrWhiteSpace(EmailSubject)
                ? EmailSubject
                : $"SOP Framework Document - {processName}";

            var attachments = new List<EmailAttachment>();
            // The attachment uses the same naming pattern as the stored file, with the UTC date
            // read again here.
            var safeName = string.Join("_", processName.Split(System.IO.Path.GetInvalidFileNameChars()));
            var fileName = $"SOP_{safeName}_{DateTime.UtcNow:yyyy-MM-dd}.docx";

            attachments.Add(new EmailAttachment
            {
                Filename = fileName,
                Data = documentOutput.DocumentBytes
            });

            // Braces are doubled because this is an interpolated verbatim string, and the process
            // name is HTML-encoded. The list of sections is fixed text; it is not built from
            // documentOutput.Sections.
            var body = $@"<!DOCTYPE html>
<html>
<head>
    <meta charset=""UTF-8"">
    <style>
        body {{ font-family: Arial, sans-serif; line-height: 1.6; color: #333; }}
        .container {{ max-width: 600px; margin: 0 auto; padding: 20px; }}
        h1 {{ color: #2c3e50; font-size: 24px; }}
        p {{ margin: 10px 0; }}
        .highlight {{ background-color: #f8f9fa; padding: 15px; border-radius: 8px; margin: 15px 0; }}
        .footer {{ margin-top: 30px; padding-top: 20px; border-top: 1px solid #eee; font-size: 12px; color: #666; }}
    </style>
</head>
<body>
    <div class=""container"">
        <h1>SOP Framework Document</h1>
        <p>Your Standard Operating Procedure (SOP) framework document for <strong>{System.Web.HttpUtility.HtmlEncode(processName)}</strong> has been generated and is attached to this email.</p>

        <div class=""highlight"">
            <p><strong>Document includes:</strong></p>
            <ul>
                <li>Document Control section</li>
                <li>Purpose and Scope</li>
                <li>Step-by-step Procedure ({documentOutput.ActivityCount} activities)</li>
                <li>Roles and Responsibilities</li>
                <li>KPIs and Metrics</li>
                <li>Risk and Controls</li>
            </ul>
        </div>

        <p>This document is editable - customize it to match your organization's specific requirements.</p>

        <div class=""footer"">
            <p>Generated by valdetor Process Analytics</p>
            <p>Document Date: {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p>
        </div>
    </div>
</body>
</html>";

            valdetor.SuperLogging.Log.Information($"[SopFramework] Sending email to {recipients.Count} recipients: {string.Join(", ", recipients)}");

            var emailResponse = await valdetor.Email.ValdetorEmailHelper.SendEmail(
                subject,
                body,
                recipients,
                attachments,
                executionParameters.TenantInfo.Id,
                valdetor.Email.EmailType.General);

            // A failed send becomes an exception, which Execute's email try block turns into a
            // note.
            if (!emailResponse.Success)
            {
                throw new Exception(emailResponse.ErrorMessage ?? "Email sending failed");
            }

            valdetor.SuperLogging.Log.Information("[SopFramework] Email sent successfully");
        }

        #endregion

        #region ActionStepBase Implementation

        public override Type GetActionStepType()
        {
            return typeof(ActionStepSopFramework);
        }

        public override string GetActionStepTypeName()
        {
            // Returns a fixed string that matches the class name.
            return "ActionStepSopFramework";
        }

        public override void LoadSettings(string jsonText)
        {
            // Reads the JSON into a new instance and copies each parameter across. A missing JSON
            // property keeps the new instance's default, such as Language "en", and a null result
            // leaves the current values unchanged.
            var settings = JsonConvert.DeserializeObject<ActionStepSopFramework>(jsonText);
            if (settings != null)
            {
                DatasetId = settings.DatasetId;
                ProcessName = settings.ProcessName;
                Language = settings.Language;
                IncludeResourceSection = settings.IncludeResourceSection;
                IncludeBpmnDiagram = settings.IncludeBpmnDiagram;
                EmailUserIds = settings.EmailUserIds;
                EmailSubject = settings.EmailSubject;
            }
        }

        public override string SaveSettings()
        {
            // The anonymous object uses the same property names that LoadSettings reads back.
            var settings = new
            {
                DatasetId,
                ProcessName,
                Language,
                IncludeResourceSection,
                IncludeBpmnDiagram,
                EmailUserIds,
                EmailSubject
            };
            return JsonConvert.SerializeObject(settings);
        }

        #endregion
    }

    /// <summary>
    /// Output from SOP Framework generation
    /// </summary>
    public class SopDocumentOutput
    {
        /// <summary>
        /// Execute treats null or empty bytes as a failed generation.
        /// </summary>
        public byte[] DocumentBytes { get; set; }
        /// <summary>
        /// Not read by Execute or by the email code.
        /// </summary>
        public List<string> Sections { get; set; } = new List<string>();
        public int SectionCount { get; set; }
        /// <summary>
        /// Reported in Notes and shown in the email body as the number of procedure activities.
        /// </summary>
        public int ActivityCount { get; set; }
    }
}
