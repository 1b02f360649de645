/*
 * Builds an insights report for one dataset. Execute checks its parameters, finds the enriched
 * dataset, deletes any earlier investigation with the same derived name, and creates a new
 * investigation with its main notebook. For each enabled section it creates notebooks from global
 * templates by name, runs them against the dataset's event log, and collects per-section results,
 * which it serializes onto the investigation. If at least one section succeeded, it can email a
 * report, generates HTML and PDF output, saves local run artifacts, and zips the executed
 * notebooks into a package uploaded to tenant storage. CreatedByUserId is state shared across
 * these steps: Execute may fill it in from the action before the notebook and dashboard helpers
 * read it.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Actions.Package;
using valdetor.Engine.Blocks;
using valdetor.Studio.ActionSteps.Insights;
using valdetor.SuperLogging;
using valdetor.Compress;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace valdetor.Studio.ActionSteps
{
    /// <summary>
    /// Generates a comprehensive AI Insights Report by creating multiple notebooks
    /// from global templates and compiling them into a cohesive report.
    ///
    /// This action step:
    /// 1. Takes a DatasetId as input
    /// 2. Creates an "AI Insights" investigation for the project
    /// 3. Iteratively creates notebooks from pre-configured global templates
    /// 4. Each notebook type contains specialized analysis (KPIs, Variants, etc.)
    /// 5. Saves the report outputs and notebook package, optionally emailing the report
    /// </summary>
    public class ActionStepInsightsReport : ActionStepBase
    {
        /// <summary>
        /// The suffix is appended in one place so that cleanup and creation compute the same
        /// investigation name. If they differed, FindByName in the cleanup step would never match
        /// the investigation that an earlier run created.
        /// </summary>
        private const string InsightsNameSuffix = " - AI Insights";

        /// <summary>
        /// Gets the standard name for the Insights investigation and notebook.
        /// </summary>
        private static string GetInsightsInvestigationName(string datasetName)
        {
            // Example: a dataset named "Sales" gives "Sales - AI Insights". A null datasetName
            // gives just the suffix with its leading space.
            return $"{datasetName}{InsightsNameSuffix}";
        }

        #region Action Parameters

        /// <summary>
        /// The ID of the dataset to generate insights for.
        /// Required - must not be empty.
        /// </summary>
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Whether to force regeneration of the insights report.
        /// Default is false.
        /// </summary>
        public bool ForceRegenerate { get; set; } = false;

        /// <summary>
        /// The user ID to create the notebooks as.
        /// If not specified, uses the action creator's ID.
        /// </summary>
        public Guid? CreatedByUserId { get; set; } = null;

        /// <summary>
        /// Users to notify by email when the report is complete.
        /// </summary>
        public List<Guid> EmailUserIds { get; set; }

        /// <summary>
        /// Custom email subject line. If not provided, a default subject will be used.
        /// </summary>
        public string EmailSubject { get; set; }

        #endregion

        /// <summary>
        /// Main execution method - generates the comprehensive insights report.
        /// </summary>
        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
        {
            // stepResult collects Notes from every stage of the run. Validation failures return
            // early through AddError. Later failures in sections, email or packaging are only
            // appended as notes, so the step can still finish without an error.
            var stepResult = new ActionStepExecuteResult(this);
            // The stopwatch covers setup and section processing. It is stopped before the summary,
            // so the reported total time excludes email sending, report generation and packaging.
            var overallStopwatch = System.Diagnostics.Stopwatch.StartNew();

            // Capture the run start time for the execution summary
            var runStartTime = DateTime.UtcNow;

            // Clean up old output directories from previous runs (runs in background, doesn't block)
            _ = Task.Run(() => InsightsReportOutputDirectory.CleanupOldDirectories());

            // The directory cleanup above is fire-and-forget, and nothing here observes its
            // exceptions. This outer try turns any exception that the inner handlers do not catch
            // into a single "Fatal error" result.
            try
            {
                // Parse execution parameters
                if (string.IsNullOrWhiteSpace(parameterJson))
                    return stepResult.AddError("parameterJson is required");

                // System.Text.Json is used here, while the settings use Newtonsoft. By default
                // System.Text.Json matches property names case-sensitively, so parameterJson must
                // use the exact ExecutionParameters property names. A literal "null" document
                // deserializes to null.
                var executionParameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);
                // The null-conditional check means that a null deserialization result also fails
                // with the connection-string message, rather than throwing.
                if (executionParameters?.DbConnectionString == null)
                    return stepResult.AddError("DbConnectionString is required in ExecutionParameters");
                // TenantInfo.Name and TenantInfo.Id are read later for every section and for the
                // email and the package, so TenantInfo is required up front.
                if (executionParameters.TenantInfo == null)
                    return stepResult.AddError("TenantInfo is required in ExecutionParameters");

                // Validate DatasetId is provided
                if (DatasetId == Guid.Empty)
                    return stepResult.AddError("DatasetId is required");

                // A single ValdetorDatabase instance is passed to every helper in this run, so all
                // reads and writes go through the same connection string.
                var database = new ValdetorDatabase(executionParameters.DbConnectionString);

                // Get action details
                var action = database.Actions.Find(valdetorActionData.ActionId, true);
                // A missing action stops the step, because projectId and the fallback creator both
                // come from it.
                if (action == null)
                    return stepResult.AddError($"Could not find action with ID {valdetorActionData.ActionId}");

                // projectId scopes the enriched-dataset lookup, the investigation name lookup, and
                // the project name used in the report and email.
                var projectId = action.ProjectId;

                // Determine CreatedByUserId - use action creator if not specified
                if (CreatedByUserId == null || CreatedByUserId == Guid.Empty)
                {
                    // This assigns the public property on this instance, so a later SaveSettings
                    // call serializes the resolved creator. The notebook helpers set CreatedBy
                    // from it, and they create dashboards only when the final value is non-empty.
                    CreatedByUserId = action.CreatedBy;
                    Log.Information($"[InsightsReport] Using action creator as CreatedByUserId: {CreatedByUserId}");
                }

                // Get the requested enriched dataset (actions run on enriched datasets); for an
                // original dataset, such as the upload of a new AI project, the one its pipeline builds
                var enrichedDataset = database.Datasets.GetAllEnrichedDatasetsForProject(projectId).FirstOrDefault(d => d.DatasetId == DatasetId)
                    ?? database.Datasets.GetEnrichedDatasets(DatasetId).Where(d => d.ProjectId == projectId).MaxBy(d => d.DateCreated);
                // The lookup has two steps. First, DatasetId is matched against the project's
                // enriched datasets. If that fails, it is treated as an original dataset, and the
                // newest enriched dataset derived from it in this project (largest DateCreated) is
                // chosen. Example: an original D with enriched children created on day 1 and day 3
                // resolves to the day-3 child. The step fails only when both lookups come up
                // empty.
                if (enrichedDataset == null)
                    return stepResult.AddError($"No enriched dataset found for dataset {DatasetId} in project {projectId}. Run enrichments first before generating insights report.");

                // Use the enriched dataset for all subsequent operations
                var datasetId = enrichedDataset.DatasetId;

                // From here on, datasetId is the enriched dataset's id. It can differ from the
                // DatasetId property, and it is what gets stored on the investigation and passed
                // to notebook execution.
                Log.Information($"[InsightsReport] Starting report generation for project {projectId}, enriched dataset {datasetId} ({enrichedDataset.DatasetName})");

                // Create the local output directory for run artifacts
                var outputDirectory = InsightsReportOutputDirectory.Create(valdetorActionData.ActionId, enrichedDataset.DatasetName);
                // The directory is keyed by action id and dataset name, and it is initialized
                // before any section work. It is written to only at the end, through
                // SaveAllOutputs, and only when a section succeeded.
                outputDirectory.Initialize();
                Log.Information($"[InsightsReport] Output directory: {outputDirectory.RootPath}");

                // Clean up any existing "AI Insights" investigation for this dataset
                var deletedInvestigations = CleanupExistingInsightsInvestigation(database, projectId, enrichedDataset.DatasetName);
                // CleanupExistingInsightsInvestigation returns only 0 or 1. It also returns 0 when
                // deletion failed, so no cleanup note is written in that case.
                if (deletedInvestigations > 0)
                {
                    var existingInvestigationName = GetInsightsInvestigationName(enrichedDataset.DatasetName);
                    Log.Information($"[InsightsReport] Cleaned up existing investigation: {existingInvestigationName}");
                    stepResult.Notes += $"Cleaned up existing '{existingInvestigationName}' investigation\n";
                }

                // Check if dataset has a Resource column - determines which sections apply
                var hasResource = !string.IsNullOrWhiteSpace(enrichedDataset.ResourceColumnName);
                // hasResource is passed to GetEnabledSections, which marks the sections that need
                // a Resource column as runtime-skipped when the dataset has none. The column name
                // is logged only when one exists.
                Log.Information($"[InsightsReport] Dataset has Resource column: {hasResource}" +
                    (hasResource ? $" (column: {enrichedDataset.ResourceColumnName})" : ""));

                // Get the configured sections and process each one
                var sections = InsightsSectionDefinition.GetEnabledSections(hasResource);

                // Track sections skipped due to missing Resource column
                var skippedDueToNoResource = sections.Where(s => s.RuntimeSkipped).ToArray();

                // Filter to only sections that should be processed (not runtime-skipped)
                var sectionsToProcess = sections.Where(s => s.ShouldProcess).ToArray();

                // Log skipped sections
                if (skippedDueToNoResource.Length > 0)
                {
                    // This notes block is written only when sections were skipped, with one
                    // indented line per skipped section's display name.
                    stepResult.Notes += $"\nResource column not configured - skipping {skippedDueToNoResource.Length} section(s):\n";
                    foreach (var section in skippedDueToNoResource)
                    {
                        stepResult.Notes += $"  - {section.DisplayName}\n";
                        Log.Information($"[InsightsReport] Skipping section (no Resource column): {section.DisplayName}");
                    }
                    stepResult.Notes += "\n";
                }

                // One builder is shared across all sections, and AddSectionNotebook uses it to
                // build each section result. ExecuteNotebook creates its own builder to extract
                // block results.
                var reportBuilder = new InsightsReportBuilder();

                // The counters feed both the notes summary and the manifest. Partial counts as
                // success. skippedCount starts at the number of runtime-skipped sections and does
                // not change after that.
                int successCount = 0;
                int missingTemplateCount = 0;
                int errorCount = 0;
                int skippedCount = skippedDueToNoResource.Length;

                // Validate templates for sections that will be processed
                var templateValidationResults = ValidateTemplates(database, sectionsToProcess);
                // Validation only advises. Invalid or missing templates add warnings to the log
                // and notes, but processing continues. AddSectionNotebook looks each template up
                // again and does not check its category.
                foreach (var invalidTemplate in templateValidationResults.Where(v => !v.IsValid))
                {
                    Log.Warning($"[InsightsReport] Template validation issue: {invalidTemplate.SectionType} - {invalidTemplate.ErrorMessage}");
                    stepResult.Notes += $"[WARN] {invalidTemplate.ErrorMessage}\n";
                }

                // Create the Insights investigation
                var investigation = CreateInsightsInvestigation(database, projectId, datasetId, enrichedDataset.DatasetName);
                // The investigation is created only after the cleanup above, so FindByName during
                // cleanup cannot match the new investigation. investigationName is recomputed with
                // the same helper that the creation used.
                var investigationName = GetInsightsInvestigationName(enrichedDataset.DatasetName);
                stepResult.Notes += $"Created investigation: {investigationName} ({investigation.InvestigationId})\n";

                // Track section results for JSON serialization
                var allSectionResults = new List<InsightsSectionResult>();

                // Track executed notebooks for package creation
                var allExecutedNotebooks = new List<ValdetorNotebook>();

                // Add skipped sections to results (for completeness)
                foreach (var section in skippedDueToNoResource)
                {
                    // Skipped sections get a result entry so that the stored section JSON covers
                    // every enabled section. When the section gives no RuntimeSkipReason, a
                    // default reason text is used.
                    var skippedResult = InsightsSectionResult.CreateSkipped(
                        section,
                        investigation.InvestigationId,
                        investigation.InvestigationName,
                        section.RuntimeSkipReason ?? "Resource column not configured");
                    allSectionResults.Add(skippedResult);
                }

                // Process each section that should be included
                foreach (var section in sectionsToProcess)
                {
                    try
                    {
                        // Sections run one after another, each awaited before the next. Executed
                        // notebooks are collected even when their section ends in Error or Partial
                        // status, so the package can include them.
                        var (sectionResult, executedNotebooks) = await AddSectionNotebook(database, projectId, investigation, datasetId, section,
                            reportBuilder, executionParameters.TenantInfo.Name, executionParameters.DbConnectionString);
                        allSectionResults.Add(sectionResult);
                        allExecutedNotebooks.AddRange(executedNotebooks);

                        // Each status updates one counter and adds one tagged line to the notes. A
                        // status not listed here changes no counter and adds no note.
                        switch (sectionResult.Status)
                        {
                            case InsightsSectionStatus.Complete:
                                successCount++;
                                stepResult.Notes += $"[OK] {section.DisplayName}\n";
                                break;
                            case InsightsSectionStatus.MissingTemplate:
                                missingTemplateCount++;
                                var templateNames = string.Join(", ", section.TemplateNames);
                                stepResult.Notes += $"[MISSING] {section.DisplayName} - Templates: {templateNames}\n";
                                break;
                            case InsightsSectionStatus.Partial:
                                successCount++; // Count partial as success since we have some content
                                stepResult.Notes += $"[PARTIAL] {section.DisplayName}\n";
                                break;
                            case InsightsSectionStatus.Error:
                                errorCount++;
                                stepResult.Notes += $"[ERROR] {section.DisplayName}: {sectionResult.ErrorMessage}\n";
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // When an exception escapes AddSectionNotebook, no section result is
                        // added. That section is then absent from the stored JSON and from the
                        // generated report.
                        errorCount++;
                        Log.Error(ex, $"[InsightsReport] Error processing section {section.Name}");
                        stepResult.Notes += $"[ERROR] {section.DisplayName}: {ex.Message}\n";
                    }
                }

                // Store the section results JSON on the investigation
                investigation.InsightsSectionJson = JsonConvert.SerializeObject(allSectionResults);
                // The results are saved even when every section failed or was missing. Both dates
                // use UTC.
                investigation.InsightsGeneratedDate = DateTime.UtcNow;
                investigation.DateModified = DateTime.UtcNow;
                // Update writes the section JSON and the timestamps onto the row that
                // CreateInsightsInvestigation inserted earlier.
                database.Investigations.Update(investigation);

                // Once stopped, Elapsed and ElapsedMilliseconds stay fixed. The summary line and
                // the manifest's TotalDurationMs therefore report the same duration.
                overallStopwatch.Stop();

                // Add summary
                stepResult.Notes += "\n--- Summary ---\n";
                // The total includes runtime-skipped sections. Example: 8 processed and 2 skipped
                // reads "Total sections: 10", while the counts below cover the processed ones plus
                // the skipped 2.
                stepResult.Notes += $"Total sections: {sections.Length}\n";
                stepResult.Notes += $"Successful: {successCount}\n";
                stepResult.Notes += $"Missing templates: {missingTemplateCount}\n";
                stepResult.Notes += $"Skipped (no Resource): {skippedCount}\n";
                stepResult.Notes += $"Errors: {errorCount}\n";
                stepResult.Notes += $"Total time: {overallStopwatch.Elapsed.TotalSeconds:F1}s\n";

                // For each section that ended as MissingTemplate, the template names from its
                // definition are listed, so an administrator knows which global templates to
                // create.
                if (missingTemplateCount > 0)
                {
                    stepResult.Notes += "\nTo complete the report, create global templates with these names:\n";
                    foreach (var sectionResult in allSectionResults.Where(r => r.Status == InsightsSectionStatus.MissingTemplate))
                    {
                        // Definitions are matched by SectionType, and the first match wins. A
                        // definition with no template names adds nothing to the list.
                        var section = sections.FirstOrDefault(s => s.SectionType == sectionResult.SectionType);
                        if (section != null && section.TemplateNames.Count > 0)
                        {
                            foreach (var templateName in section.TemplateNames)
                            {
                                stepResult.Notes += $"  - {templateName}\n";
                            }
                        }
                    }
                }

                // The log line omits the skipped count, which appears only in the notes and the
                // manifest.
                Log.Information($"[InsightsReport] Completed: {successCount} success, {missingTemplateCount} missing, {errorCount} errors");

                // Get project name for emails and package
                var project = database.Projects.GetById(projectId);
                // A missing project does not stop the run. A placeholder name is used in the
                // report options and the manifest.
                var projectName = project?.Name ?? "Unknown Project";

                // Send email if recipients are specified
                if (EmailUserIds != null && EmailUserIds.Count > 0 && successCount > 0)
                {
                    // Email is attempted only when recipients are configured and at least one
                    // section succeeded. The email path generates its own report, from Complete
                    // and Partial sections only, separately from the output generated below. A
                    // failure is logged and noted, and the run continues.
                    try
                    {
                        await SendInsightsReportEmailAsync(database, projectId, datasetId, investigation, allSectionResults, valdetorActionData, executionParameters);
                        // The count is the number of configured user ids, not the number of
                        // addresses actually resolved.
                        stepResult.Notes += $"\nEmail sent to {EmailUserIds.Count} recipient(s).\n";
                    }
                    catch (Exception ex)
                    {
                        // The exception message comes either from the email helper's error text,
                        // thrown in SendInsightsReportEmailAsync, or from report generation.
                        Log.Error(ex, "[InsightsReport] Failed to send email");
                        stepResult.Notes += $"\nFailed to send email: {ex.Message}\n";
                    }
                }

                // Save all outputs to the run directory with comprehensive manifest
                if (successCount > 0)
                {
                    // Outputs are saved only when at least one section succeeded. Any exception in
                    // this block is logged and noted without adding an error to the step.
                    try
                    {
                        // Generate the report output (HTML + PDF)
                        var reportService = new InsightsReportGenerationService();
                        // Charts and PDF generation are on, narratives and block images are off. A
                        // missing BaseUrl becomes an empty string, and a missing tenant falls back
                        // to Guid.Empty.
                        var reportOptions = new InsightsReportOptions
                        {
                            DatasetName = enrichedDataset.DatasetName,
                            ProjectName = projectName,
                            BaseUrl = executionParameters.BaseUrl ?? "",
                            GenerateCharts = true,
                            GenerateNarratives = false,
                            GenerateBlockImages = false,
                            GeneratePdf = true,
                            TenantId = executionParameters.TenantInfo?.Id ?? Guid.Empty,
                            ProjectId = projectId
                        };

                        // Unlike the email path, this receives every section result, including
                        // skipped, missing-template and error entries.
                        var reportOutput = await reportService.GenerateReportAsync(allSectionResults, reportOptions);

                        // Create the run manifest
                        var runEndTime = DateTime.UtcNow;
                        // PdfGenerated is true only for a non-empty byte array. EmailSent and
                        // EmailRecipientCount are computed from EmailUserIds alone, without regard
                        // to the outcome of the send above.
                        var manifest = new InsightsReportRunManifest
                        {
                            ActionId = valdetorActionData.ActionId,
                            DatasetId = datasetId,
                            TenantId = executionParameters.TenantInfo?.Id ?? Guid.Empty,
                            ProjectId = projectId,
                            DatasetName = enrichedDataset.DatasetName,
                            ProjectName = projectName,
                            RunStartedAt = runStartTime,
                            RunCompletedAt = runEndTime,
                            TotalDurationMs = overallStopwatch.ElapsedMilliseconds,
                            SectionCount = sections.Length,
                            SuccessfulSectionCount = successCount,
                            SkippedSectionCount = skippedCount,
                            MissingTemplateSectionCount = missingTemplateCount,
                            ErrorSectionCount = errorCount,
                            PdfGenerated = reportOutput.PdfBytes != null && reportOutput.PdfBytes.Length > 0,
                            PdfSizeBytes = reportOutput.PdfBytes?.Length ?? 0,
                            EmailSent = EmailUserIds != null && EmailUserIds.Count > 0,
                            EmailRecipientCount = EmailUserIds?.Count ?? 0,
                            InvestigationId = investigation.InvestigationId,
                            InvestigationName = investigation.InvestigationName ?? string.Empty
                        };

                        // Create the execution summary
                        var executionSummary = InsightsExecutionSummary.Create(
                            allSectionResults,
                            reportOutput,
                            runStartTime,
                            runEndTime);

                        // Save all outputs to the run directory
                        outputDirectory.SaveAllOutputs(reportOutput, allSectionResults, manifest, executionSummary);
                        // The local run directory is reported before packaging starts, so its path
                        // is noted even if packaging fails below.
                        stepResult.Notes += $"\nLocal run directory: {outputDirectory.RootPath}\n";

                        // Save executed notebooks to the packages directory for notebook viewing
                        if (allExecutedNotebooks.Count > 0 && executionParameters.TenantInfo != null)
                        {
                            // Packaging failures are caught here, so the local outputs already
                            // saved above stay in place and the notes record the package error.
                            try
                            {
                                // Set notebooks on actionData so SaveActionData creates proper package
                                valdetorActionData.NotebookList = allExecutedNotebooks;

                                // Create standard package with Dataset and ProcessNotebooks folders
                                var packageResult = NotebookPackageHelper.SaveActionData(valdetorActionData, executionParameters.TenantInfo);
                                // The NotebookList assignment above must come before
                                // SaveActionData, which builds the package from the action data. A
                                // null WorkingDir is treated as a failure, like Success being
                                // false.
                                if (packageResult.Success && packageResult.WorkingDir != null)
                                {
                                    // All files written below go into WorkingDir before it is
                                    // compressed. Anything written after compression would be left
                                    // out of the ZIP.
                                    Log.Information($"[InsightsReport] Notebook package created at: {packageResult.WorkingDir}");

                                    // Render process map images
                                    if (!string.IsNullOrEmpty(executionParameters.RenderApiKey))
                                    {
                                        // Rendering process map images is optional. It runs only
                                        // when a render key is present, and a missing BaseUrl
                                        // falls back to a fixed local address.
                                        try
                                        {
                                            var baseUrl = executionParameters.BaseUrl ?? "https://localhost:7330";
                                            // The renderer returns how many images it produced.
                                            // ActionExecutionInfo.json is rewritten from
                                            // packageResult.ActionExecutionInfo only when that
                                            // count is positive, overwriting the file in
                                            // WorkingDir.
                                            var renderedCount = await ProcessMapImageRenderer.RenderProcessMapsAsync(
                                                packageResult,
                                                executionParameters.TenantInfo.Id,
                                                projectId,
                                                executionParameters.RenderApiKey,
                                                baseUrl);

                                            // Update ActionExecutionInfo.json with image paths if any were rendered
                                            if (renderedCount > 0)
                                            {
                                                var actionInfoPath = System.IO.Path.Combine(packageResult.WorkingDir, "ActionExecutionInfo.json");
                                                // The file is serialized indented with
                                                // System.Text.Json, so it uses the .NET property
                                                // names as they are.
                                                var actionInfoJson = System.Text.Json.JsonSerializer.Serialize(packageResult.ActionExecutionInfo, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                                                System.IO.File.WriteAllText(actionInfoPath, actionInfoJson);
                                                Log.Information($"[InsightsReport] Rendered {renderedCount} process map images");
                                                stepResult.Notes += $"Process map images: {renderedCount}\n";
                                            }
                                        }
                                        catch (Exception renderEx)
                                        {
                                            // A rendering failure downgrades to a warning, so the
                                            // rest of the package is still built and uploaded.
                                            Log.Warning($"[InsightsReport] Failed to render process map images - continuing without them: {renderEx.Message}");
                                            // Continue - image rendering is optional enhancement
                                        }
                                    }
                                    else
                                    {
                                        Log.Warning("[InsightsReport] No RenderApiKey available, skipping process map image rendering");
                                    }

                                    // Save BasicEventLogInfo.json for the viewer
                                    try
                                    {
                                        // The event log is loaded again here, separately from the
                                        // loads made for each notebook in ExecuteNotebook. An
                                        // unknown tenant throws inside LoadEventLogAsync and is
                                        // caught below as a warning.
                                        var superLog = await LoadEventLogAsync(database, enrichedDataset, executionParameters.TenantInfo.Name);
                                        if (superLog != null)
                                        {
                                            // The basic event log information is written into
                                            // WorkingDir, so it ends up inside the ZIP created
                                            // below.
                                            await BasicEventLogInfoSaver.SaveBasicEventLogInformationAsync(
                                                packageResult.WorkingDir,
                                                superLog,
                                                stepResult);
                                        }
                                        else
                                        {
                                            Log.Warning("[InsightsReport] Could not load event log for BasicEventLogInfo");
                                        }
                                    }
                                    catch (Exception eventLogEx)
                                    {
                                        // A failure here only skips this file, and packaging
                                        // continues.
                                        Log.Warning($"[InsightsReport] Failed to save basic event log info - continuing without it: {eventLogEx.Message}");
                                        // Continue - event log info is optional enhancement for viewer
                                    }

                                    // Save HTML and PDF to the package's "report" subfolder
                                    var reportDir = System.IO.Path.Combine(packageResult.WorkingDir, "report");
                                    // CreateDirectory does nothing when the folder already exists,
                                    // so repeated writes into the same WorkingDir do not fail.
                                    System.IO.Directory.CreateDirectory(reportDir);

                                    // Save the HTML report
                                    if (!string.IsNullOrEmpty(reportOutput.UserHtml))
                                    {
                                        // The HTML is written only when it is non-empty, under a
                                        // fixed name inside the report folder.
                                        var htmlPath = System.IO.Path.Combine(reportDir, "insights_report.html");
                                        System.IO.File.WriteAllText(htmlPath, reportOutput.UserHtml);
                                        Log.Information($"[InsightsReport] Saved HTML to package: {htmlPath}");
                                    }

                                    // Save the PDF report
                                    if (reportOutput.PdfBytes != null && reportOutput.PdfBytes.Length > 0)
                                    {
                                        // The PDF is written only when there are bytes, under a
                                        // fixed name next to the HTML.
                                        var pdfPath = System.IO.Path.Combine(reportDir, "insights_report.pdf");
                                        System.IO.File.WriteAllBytes(pdfPath, reportOutput.PdfBytes);
                                        Log.Information($"[InsightsReport] Saved PDF to package: {pdfPath}");
                                    }

                                    // Save manifest.json locally
                                    var manifestPath = System.IO.Path.Combine(packageResult.WorkingDir, "manifest.json");
                                    // The manifest is written after the report files and before
                                    // compression, so the ZIP contains it.
                                    var manifestJson = System.Text.Json.JsonSerializer.Serialize(manifest, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                                    System.IO.File.WriteAllText(manifestPath, manifestJson);

                                    // Compress the working directory to executions folder
                                    var executionsDir = packageResult.ActionExecutionsDir;
                                    // The ZIP is named after the execution id and placed in the
                                    // package's executions directory, outside WorkingDir, so it is
                                    // not compressed into itself.
                                    var zipPath = System.IO.Path.Combine(executionsDir, $"{valdetorActionData.ExecutionId}.zip");

                                    // Create the ZIP package
                                    valdetor.Compress.CompressionHelper.CompressDirectoryToFile(packageResult.WorkingDir, zipPath);
                                    // The ZIP is read back whole into memory below, because
                                    // SaveBytes takes a byte array.
                                    Log.Information($"[InsightsReport] Created unified ZIP package: {zipPath}");

                                    // Read ZIP bytes
                                    var zipBytes = System.IO.File.ReadAllBytes(zipPath);

                                    // Upload to tenant storage (follows valdetor storage conventions)
                                    // Path format: ExecutionPackages/Actions/{actionId}/Executions/{executionId}.zip
                                    var tenantName = executionParameters.TenantInfo.Name;
                                    // The storage path uses backslash separators. Example: action
                                    // A and execution E give
                                    // ExecutionPackages\Actions\A\Executions\E.zip under the
                                    // tenant's storage.
                                    var storagePath = $"ExecutionPackages\\Actions\\{valdetorActionData.ActionId}\\Executions\\{valdetorActionData.ExecutionId}.zip";
                                    var tenantStorage = valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
                                    // The bytes are stored under the tenant's name. A failure here
                                    // throws to the packaging catch below.
                                    tenantStorage.SaveBytes(tenantName, storagePath, zipBytes);
                                    // Sizes are integer-divided to KB. Example: 1,500,000 bytes
                                    // gives 1464 KB, formatted with group separators by N0.
                                    Log.Information($"[InsightsReport] Uploaded unified package ({zipBytes.Length / 1024:N0} KB) to: {storagePath}");

                                    stepResult.Notes += $"Package uploaded: {zipBytes.Length / 1024:N0} KB (with {allExecutedNotebooks.Count} notebooks)\n";
                                    // A skipped-blocks line is added only when the package helper
                                    // reports a positive count.
                                    if (packageResult.SkippedBlocks > 0)
                                        stepResult.Notes += $"  - Skipped {packageResult.SkippedBlocks} blocks (no data)\n";
                                }
                                else
                                {
                                    // This branch is reached when SaveActionData reports failure
                                    // or returns no working directory. Its message is copied into
                                    // the notes.
                                    Log.Warning($"[InsightsReport] Notebook package creation failed: {packageResult.ErrorMessage}");
                                    stepResult.Notes += $"\nNotebook package failed: {packageResult.ErrorMessage}\n";
                                }
                            }
                            catch (Exception pkgEx)
                            {
                                // Exceptions from compression, reading the file, uploading or
                                // writing the report files end up here.
                                Log.Error(pkgEx, "[InsightsReport] Failed to create/upload unified package");
                                stepResult.Notes += $"\nPackage error: {pkgEx.Message}\n";
                            }
                        }
                        else
                        {
                            // TenantInfo was already required at the start, so in practice this
                            // branch is reached when no notebook was executed.
                            Log.Warning("[InsightsReport] No executed notebooks to package");
                            stepResult.Notes += "\nNo notebooks to package\n";
                        }

                        if (manifest.PdfGenerated)
                        {
                            // The reported path is built from outputDirectory.ReportPath and a
                            // fixed file name. It is written only when the manifest recorded a
                            // non-empty PDF.
                            stepResult.Notes += $"PDF saved: {System.IO.Path.Combine(outputDirectory.ReportPath, "insights_report.pdf")}\n";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures in report generation or in saving the run directory are noted,
                        // and the step still returns without an error.
                        Log.Error(ex, "[InsightsReport] Failed to save outputs to run directory");
                        stepResult.Notes += $"\nFailed to save outputs: {ex.Message}\n";
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches failures outside the inner handlers, such as database errors during
                // setup, cleanup queries or investigation creation, and ends the step with an
                // error.
                Log.Error(ex, "[InsightsReport] Fatal error during report generation");
                return stepResult.AddError($"Fatal error: {ex.Message}");
            }

            // Missing templates, section errors, email failures and packaging failures leave only
            // notes, so the returned result carries errors only from validation or the outer
            // catch.
            return stepResult;
        }

        /// <summary>
        /// Deletes any existing Insights investigation for the dataset, including its notebook dashboards.
        /// </summary>
        /// <returns>The number of investigations deleted</returns>
        private int CleanupExistingInsightsInvestigation(ValdetorDatabase database, Guid projectId, string datasetName)
        {
            // The name is derived by the same helper that the creation uses. FindByName returns a
            // single investigation, so at most one is deleted per run.
            var investigationName = GetInsightsInvestigationName(datasetName);
            var existing = database.Investigations.FindByName(projectId, investigationName);

            // A first run for a dataset ends here and returns 0.
            if (existing == null)
            {
                Log.Information($"[InsightsReport] No existing '{investigationName}' investigation to clean up");
                return 0; // Nothing to clean up
            }

            Log.Information($"[InsightsReport] Cleaning up existing investigation: {existing.InvestigationId}");

            // Any exception during deletion returns 0. In that case Execute writes no cleanup note
            // and still creates a new investigation with the same name.
            try
            {
                // Get all notebooks (including summary and dashboard) for this investigation
                var notebooks = database.Notebooks.GetAll(existing.InvestigationId);

                // Delete dashboards and panels for each notebook
                foreach (var notebook in notebooks)
                {
                    // Each notebook gets its own try, so a failure to delete one dashboard does
                    // not stop the remaining notebooks or the investigation delete.
                    try
                    {
                        // Get the dashboard for this notebook (notebook ID = dashboard ID)
                        var dashboard = database.Dashboards.Find(notebook.NotebookId);
                        // A notebook's dashboard shares the notebook's id, the same pairing that
                        // CreateMainNotebook and CreateEmptyNotebook set up. Only dashboards
                        // flagged as notebook dashboards are removed, and their panels are deleted
                        // before the dashboard itself.
                        if (dashboard != null && dashboard.IsNotebookDashboard)
                        {
                            // Delete panels first
                            database.DashboardPanels.DeleteDashboardPanels(dashboard.DashboardId);
                            // Then delete the dashboard
                            database.Dashboards.Delete(dashboard.DashboardId);
                            Log.Debug($"[InsightsReport] Deleted notebook dashboard: {dashboard.DashboardId}");
                        }
                    }
                    catch (Exception dashEx)
                    {
                        // A failed dashboard delete is only a warning, and deleting the
                        // investigation is still attempted.
                        Log.Warning($"[InsightsReport] Could not delete dashboard for notebook {notebook.NotebookId}: {dashEx.Message}");
                    }
                }

                // Delete the investigation (this also deletes notebooks)
                database.Investigations.DeleteInvestigation(existing.InvestigationId);
                Log.Information($"[InsightsReport] Deleted investigation: {existing.InvestigationName}");
                // The returned 1 tells Execute to note the cleanup.
                return 1; // Deleted one investigation
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"[InsightsReport] Error deleting investigation {existing.InvestigationId}");
                // The error is logged with the investigation id, and Execute treats the 0 as
                // nothing deleted.
                return 0; // Failed to delete
            }
        }

        /// <summary>
        /// Adds a notebook to the insights investigation for a specific section.
        /// Returns both the section result and executed notebooks for package creation.
        /// </summary>
        private async Task<(InsightsSectionResult SectionResult, List<ValdetorNotebook> ExecutedNotebooks)> AddSectionNotebook(ValdetorDatabase database, Guid projectId,
            TblInvestigation investigation, Guid datasetId, InsightsSectionDefinition section,
            InsightsReportBuilder reportBuilder, string tenantName, string connectionString)
        {
            // The section stopwatch is read by BuildSectionResult before it is stopped. The log
            // line below reads it again after stopping, so the two values can differ slightly.
            var sectionStopwatch = System.Diagnostics.Stopwatch.StartNew();
            Log.Information($"[InsightsReport] Adding notebooks for section: {section.DisplayName} ({section.TemplateNames.Count} templates)");

            // notebookResults holds one entry for each template that produced a notebook or threw.
            // Templates that are missing, or that have no MCL text, add nothing.
            var notebookResults = new List<InsightsNotebookResult>();
            var executedNotebooks = new List<ValdetorNotebook>();

            // Handle empty TemplateNames - create empty notebook with section description
            if (section.TemplateNames.Count == 0)
            {
                // With no templates, an empty placeholder notebook is created. The loop below then
                // does nothing, and since notebookResults.Count is 0 and missingTemplates equals
                // 0, which equals TemplateNames.Count, the section becomes MissingTemplate.
                Log.Warning($"[InsightsReport] Section has no templates: {section.DisplayName}");
                CreateEmptyNotebook(database, investigation.InvestigationId, projectId, section);
            }

            // Process ALL templates for this section
            var templateIndex = 0;
            // templateIndex advances only for templates that were found and did not throw.
            // Example: with SortOrder 3 and templates [A missing, B, C], B gets 300 and C gets
            // 301, which CreateNotebookFromTemplate turns into NotebookOrder 3010 and 3020.
            var missingTemplates = 0;
            foreach (var templateName in section.TemplateNames)
            {
                try
                {
                    // This is the same lookup call that ValidateTemplates uses, repeated here so
                    // that each section resolves its templates on its own.
                    var template = database.NotebookTemplates.FindTemplate(templateName, null, true);

                    if (template == null)
                    {
                        Log.Warning($"[InsightsReport] Template not found: {templateName}");
                        // Missing templates are counted to decide the MissingTemplate status
                        // below, and the remaining templates are still tried.
                        missingTemplates++;
                        continue; // Try next template
                    }

                    // Calculate sort order for this notebook within the investigation
                    // Use section.SortOrder
                    var notebookSortOrder = (section.SortOrder * 100) + templateIndex;

                    // Create notebook from template with section-based order
                    var notebook = CreateNotebookFromTemplate(database, investigation.InvestigationId, projectId, template, notebookSortOrder);

                    // A null notebook means the template has no MCL text. No result is added, but
                    // the index still advances, so such a template counts neither as missing nor
                    // as executed.
                    if (notebook != null)
                    {
                        // ExecuteNotebook catches its own errors and returns a failed result.
                        // TemplateName is set here because ExecuteNotebook does not receive the
                        // template.
                        var (notebookResult, executedNotebook) = await ExecuteNotebook(database, projectId, investigation.InvestigationId,
                            notebook.NotebookId, datasetId, tenantName, connectionString);
                        notebookResult.TemplateName = templateName;
                        notebookResults.Add(notebookResult);

                        // Store executed notebook for package creation
                        if (executedNotebook != null)
                        {
                            // Only notebooks whose ExecuteAll returned are kept for the package.
                            executedNotebooks.Add(executedNotebook);
                        }
                    }

                    // This is reached only after creation and execution returned, so a thrown
                    // exception leaves the index unchanged for the next template.
                    templateIndex++;
                }
                catch (Exception ex)
                {
                    // Exceptions from the lookup or from CreateNotebookFromTemplate, which
                    // rethrows, are recorded as a failed notebook result for that template name.
                    Log.Error(ex, $"[InsightsReport] Error creating/executing notebook for template {templateName}");
                    notebookResults.Add(new InsightsNotebookResult
                    {
                        TemplateName = templateName,
                        Success = false,
                        ErrorMessage = ex.Message
                    });
                }
            }

            // Use MissingTemplate status if ALL templates were missing (or none are configured)
            InsightsSectionResult sectionResult;
            // MissingTemplate is chosen only when no notebook result exists and every configured
            // template was missing. Example: two templates with one missing and one executed go to
            // the builder instead. So do templates that lack MCL text and leave notebookResults
            // empty.
            if (notebookResults.Count == 0 && missingTemplates == section.TemplateNames.Count)
            {
                // No notebooks are attached to this result. The investigation still holds any
                // empty placeholder notebook created above.
                sectionResult = InsightsSectionResult.CreateMissingTemplate(section, investigation.InvestigationId, investigation.InvestigationName);
            }
            else
            {
                // Build section result from notebook results
                sectionResult = reportBuilder.BuildSectionResult(section, investigation.InvestigationId, investigation.InvestigationName,
                    notebookResults, sectionStopwatch.ElapsedMilliseconds);
            }

            // The stopwatch is stopped after the result is built, so the logged time includes
            // building the result.
            sectionStopwatch.Stop();
            Log.Information($"[InsightsReport] Section {section.Name} completed in {sectionStopwatch.ElapsedMilliseconds}ms " +
                $"with status {sectionResult.Status}, {notebookResults.Count} notebooks");

            // Executed notebooks are returned together with the result, so Execute can collect
            // them for the package even for sections that ended in Partial or Error.
            return (sectionResult, executedNotebooks);
        }
        /// <summary>
        /// Creates the "AI Insights" investigation for the dataset.
        /// This investigation contains all the insight notebooks.
        /// Also creates the main notebook and investigation dashboard immediately.
        /// </summary>
        private TblInvestigation CreateInsightsInvestigation(ValdetorDatabase database, Guid projectId, Guid datasetId, string datasetName)
        {
            // The name must match what CleanupExistingInsightsInvestigation looks up on the next
            // run.
            var insightsName = GetInsightsInvestigationName(datasetName);
            // The investigation gets a new random id, order 0, no folder, and both flags off. The
            // id is reused as the main notebook's id and its dashboard's id.
            var investigation = new TblInvestigation
            {
                InvestigationId = Guid.NewGuid(),
                ProjectId = projectId,
                DatasetId = datasetId,
                InvestigationName = insightsName,
                InvestigationDescription = "Comprehensive process analysis report",
                InvestigationFolderId = null,
                InvestigationOrder = 0,
                DateCreated = DateTime.UtcNow,
                IsUsedForOperationCenter = false,
                IsBaseKnowledge = false
            };

            // The investigation row is added before the main notebook, because that notebook
            // refers to InvestigationId.
            database.Investigations.Add(investigation);
            Log.Information($"[InsightsReport] Created investigation: {insightsName} ({investigation.InvestigationId})");

            // Create main notebook and dashboard immediately after investigation
            // This ensures they exist even if template notebooks fail
            CreateMainNotebook(database, investigation.InvestigationId, projectId);

            // The returned entity is updated later in Execute with the section JSON and the
            // generated date.
            return investigation;
        }

        /// <summary>
        /// Creates the main notebook for the investigation.
        /// Also creates the dashboard - required by the action view.
        /// </summary>
        private void CreateMainNotebook(ValdetorDatabase database, Guid investigationId, Guid projectId)
        {
            // Main notebook uses NotebookId = InvestigationId
            var mainNotebook = new TblNotebook
            {
                NotebookId = investigationId, // Main notebook has same ID as investigation
                InvestigationId = investigationId,
                Name = "~~MAIN~~",
                Description = "Main notebook",
                NotebookOrder = 0,
                NotebookType = 1, // Regular notebook
                DateCreated = DateTime.UtcNow,
                CreatedBy = CreatedByUserId
            };
            // The main notebook reuses the investigation id. Cleanup looks up its dashboard with
            // Dashboards.Find(notebook.NotebookId), which therefore matches the dashboard created
            // below.
            database.Notebooks.Add(mainNotebook);

            // Create dashboard for main notebook - required by action view
            if (CreatedByUserId.HasValue && CreatedByUserId.Value != Guid.Empty)
            {
                // The dashboard is created only when CreatedByUserId has a non-empty value,
                // because its CreatedBy needs one. Otherwise the main notebook exists without a
                // dashboard. The name is the id's string form.
                var dashboard = new TblDashboard
                {
                    DashboardId = investigationId, // Dashboard has same ID as notebook
                    Name = investigationId.ToString(),
                    ProjectId = projectId,
                    IsNotebookDashboard = true,
                    CreatedBy = CreatedByUserId.Value,
                    DateCreated = DateTime.UtcNow
                };
                // Dashboards.Add and Notebooks.Add are separate calls, so a failure here leaves
                // the notebook in place.
                database.Dashboards.Add(dashboard);
            }
        }

        /// <summary>
        /// Creates an empty notebook with section description explaining what it should contain.
        /// Used when a section has no templates configured.
        /// </summary>
        private TblNotebook CreateEmptyNotebook(ValdetorDatabase database, Guid investigationId, Guid projectId,
            InsightsSectionDefinition section)
        {
            // A fresh id is used for both the notebook and its dashboard, which lets cleanup find
            // the dashboard through the notebook id.
            var notebookId = Guid.NewGuid();
            // Example: SortOrder 3 gives NotebookOrder 40. This uses a different scale from
            // template notebooks, whose orders come from SortOrder times 100.
            var notebookSortOrder = (section.SortOrder + 1) * 10;

            // Build description from template names
            var templateList = section.TemplateNames.Count > 0
                ? string.Join(", ", section.TemplateNames)
                : "(none configured)";

            // The description tells viewers the section needs global templates. With the single
            // caller shown, TemplateNames is empty, so it reads "(none configured)".
            var notebook = new TblNotebook
            {
                NotebookId = notebookId,
                InvestigationId = investigationId,
                Name = section.DisplayName,
                Description = $"Missing templates: {templateList}. " +
                              "This section requires global notebook templates to be created by an administrator.",
                NotebookOrder = notebookSortOrder,
                NotebookType = 1,
                DateCreated = DateTime.UtcNow,
                CreatedBy = CreatedByUserId
            };
            // The notebook is added under the investigation directly, without going through the
            // MCL reader, so it contains no blocks.
            database.Notebooks.Add(notebook);

            // The log repeats the computed order, so placeholder positions can be compared with
            // template notebooks.
            Log.Information($"[InsightsReport] Created empty notebook for missing templates: {templateList} (order: {notebookSortOrder})");

            // Create dashboard for the empty notebook
            if (CreatedByUserId.HasValue && CreatedByUserId.Value != Guid.Empty)
            {
                // As with the main notebook, the dashboard is created only when a non-empty
                // creator is known, and it shares the notebook's id.
                var dashboard = new TblDashboard
                {
                    DashboardId = notebookId,
                    Name = notebookId.ToString(),
                    ProjectId = projectId,
                    IsNotebookDashboard = true,
                    CreatedBy = CreatedByUserId.Value,
                    DateCreated = DateTime.UtcNow
                };
                database.Dashboards.Add(dashboard);
            }

            // The created notebook entity is returned after both rows have been added.
            return notebook;
        }

        /// <summary>
        /// Creates a new notebook in the investigation using MCL text from a global template.
        /// Uses MclNotebookReader to parse the MCL.
        /// </summary>
        /// <param name="sortOrder">Optional explicit notebook order. If null, appends to end.</param>
        private TblNotebook CreateNotebookFromTemplate(ValdetorDatabase database, Guid investigationId, Guid projectId,
            TblNotebookTemplate template, int? sortOrder = null)
        {
            // Check if template has MCL text
            if (string.IsNullOrEmpty(template.MclText))
            {
                // Returning null instead of throwing lets AddSectionNotebook move on without
                // recording a result for this template.
                Log.Warning($"[InsightsReport] Template {template.Name} has no MCL definition");
                return null;
            }

            // Failures inside this try are logged with the template name and then rethrown.
            try
            {
                // Load investigation to get the output block
                var investigationIO = new SolutionIO.InvestigationIO(projectId, database);

                // The investigation is loaded without an event log (null), only to read its output
                // block and to compute the notebook order.
                var investigation = investigationIO.LoadInvestigation(projectId, investigationId, null);

                // The new notebook is attached to the investigation's output block.
                var investigationOutputBlockId = investigation.OutputBlock.BlockId;

                // Determine the notebook order
                decimal notebookOrder;
                // An explicit order is spread by 10. Example: 300 gives 3010, leaving room to
                // insert 9 notebooks before the next one. The only caller shown always passes a
                // value.
                if (sortOrder.HasValue)
                {
                    // Use explicit sort order - spread by 10 for future insertions
                    notebookOrder = (sortOrder.Value + 1) * 10;
                }
                else
                {
                    // Default: append at end of investigation
                    notebookOrder = investigation.GenerateNewNotebookOrderAtEnd();
                }

                // Use MclNotebookReader to parse MCL
                var assistants = new Engine.Blocks.Factory.ReplaceGuidsList();
                // A fresh ReplaceGuidsList is created for each notebook. Passing CreatedByUserId
                // makes the created notebook follow the creator resolved in Execute.
                var mclReader = new SolutionIO.MCL.MclNotebookReader(assistants, database, CreatedByUserId);

                // Parse and create notebook from MCL
                var createdNotebook = mclReader.CreateNotebookFromMcl(
                    mclText: template.MclText,
                    investigationId: investigationId,
                    outputBlockId: investigationOutputBlockId,
                    newNotebookOrder: notebookOrder);

                // The log records the created notebook's name next to the template name, because
                // the two can differ.
                Log.Information($"[InsightsReport] Created notebook '{createdNotebook.Name}' from template '{template.Name}' (order: {notebookOrder})");

                // AddSectionNotebook uses the returned NotebookId to find this notebook after
                // reloading the investigation.
                return createdNotebook;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"[InsightsReport] Error creating notebook from template {template.Name}");
                // Rethrowing lets AddSectionNotebook record a failed result carrying the exception
                // message.
                throw;
            }
        }

        /// <summary>
        /// Executes a notebook and returns the results.
        /// Also returns the executed ValdetorNotebook for package creation.
        /// </summary>
        private async Task<(InsightsNotebookResult Result, ValdetorNotebook ExecutedNotebook)> ExecuteNotebook(ValdetorDatabase database, Guid projectId,
            Guid investigationId, Guid notebookId, Guid datasetId, string tenantName, string connectionString)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // CreatedFromTemplate is set for every notebook executed through this path. The name
            // is filled in only once the notebook is found.
            var result = new InsightsNotebookResult
            {
                NotebookId = notebookId,
                CreatedFromTemplate = true
            };
            // executedNotebook stays null unless ExecuteAll returns, so a failed load never ends
            // up in the package.
            ValdetorNotebook executedNotebook = null;

            // Every failure below, including the explicit throws, turns into an unsuccessful
            // result instead of propagating.
            try
            {
                // Load the investigation using standard method
                var investigationIO = new SolutionIO.InvestigationIO(projectId, database);
                // Dashboard panels are not loaded for this load, which is used only to execute
                // notebooks.
                investigationIO.LoadDashboardPanels = false;

                // Load the dataset/event log
                var dataset = database.Datasets.Get(datasetId);

                // The explicit throws give the result an error message that names the missing
                // dataset, log, investigation or notebook.
                if (dataset == null)
                    throw new Exception($"Dataset not found: {datasetId}");

                // The event log is loaded again for every notebook, with a fresh tenant lookup and
                // a fresh dataset read each time.
                var superLog = await LoadEventLogAsync(database, dataset, tenantName);

                if (superLog == null)
                    throw new Exception($"Could not load event log for dataset: {datasetId}");

                // The investigation is reloaded for each notebook with the event log attached, so
                // the list contains the notebook just created from its template.
                var investigation = investigationIO.LoadInvestigation(projectId, investigationId, superLog);

                if (investigation == null)
                    throw new Exception($"Could not load investigation: {investigationId}");

                // Find the specific notebook
                ValdetorNotebook notebook = null;
                // This is a linear search by id, and the first match is used.
                foreach (var nb in investigation.NotebookList)
                {
                    if (nb.NotebookId == notebookId)
                    {
                        notebook = nb;
                        break;
                    }
                }

                if (notebook == null)
                    throw new Exception($"Could not find notebook in loaded investigation: {notebookId}");

                // The name is copied before execution, so it is recorded even if ExecuteAll
                // throws.
                result.Name = notebook.Name;

                // Set database connection string for block execution (needed for database queries with filters)
                notebook.DatabaseConnectionString = connectionString;

                // Execute the notebook
                notebook.ExecuteAll();
                // The notebook is kept once ExecuteAll returns, even if some of its blocks failed.
                executedNotebook = notebook; // Save for package creation

                // Extract results using the report builder
                var reportBuilder = new InsightsReportBuilder();
                // A separate builder extracts the block results, with the time elapsed so far
                // passed as a duration. ExecutionDurationMs is overwritten after the stopwatch
                // stops.
                var notebookResult = reportBuilder.ExtractNotebookResults(notebook, true, null, stopwatch.ElapsedMilliseconds);

                // Success comes from the builder's extraction. Failed blocks below are only logged
                // and do not change it.
                result.Success = notebookResult.Success;
                result.BlockResults = notebookResult.BlockResults;
                result.ExecutionDurationMs = stopwatch.ElapsedMilliseconds;

                // Log any failed blocks with their error messages
                var failedBlocks = notebookResult.BlockResults.Where(b => !b.Success).ToList();
                // Each failed block is logged with its title and operator. A placeholder is used
                // when the block has no message.
                if (failedBlocks.Any())
                {
                    Log.Warning($"[InsightsReport] Notebook {notebook.Name} has {failedBlocks.Count} failed block(s):");
                    foreach (var block in failedBlocks)
                    {
                        Log.Warning($"[InsightsReport]   - {block.Title} ({block.OperatorName}): {block.ErrorMessage ?? "No error message"}");
                    }
                }

                // Success here is the builder's value, logged together with the time up to this
                // point.
                Log.Information($"[InsightsReport] Executed notebook {notebookId} in {stopwatch.ElapsedMilliseconds}ms, Success={notebookResult.Success}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"[InsightsReport] Error executing notebook {notebookId}");
                result.Success = false;
                // On failure, BlockResults is left as it was, and Name may be unset if the error
                // came before the notebook was found.
                result.ErrorMessage = ex.Message;
            }

            stopwatch.Stop();
            // The final duration is measured after extraction and logging, and it replaces the
            // earlier value on both paths.
            result.ExecutionDurationMs = stopwatch.ElapsedMilliseconds;
            // The notebook is returned only when execution completed, and is null otherwise.
            return (result, executedNotebook);
        }

        /// <summary>
        /// Loads the event log (SuperLog) for a dataset.
        /// Looks up the tenant by name to access its database and storage.
        /// </summary>
        private async Task<Engine.Model.Super.SuperLog> LoadEventLogAsync(ValdetorDatabase database, TblDataset dataset, string tenantName)
        {
            // Get tenant to access database and storage
            var tenant = database.Tenants.GetTenantByName(tenantName);

            // An unknown tenant throws. ExecuteNotebook records this as a notebook failure, and
            // packaging records it as a warning.
            if (tenant == null)
                throw new Exception($"Tenant not found: {tenantName}");

            // Load the event log
            var result = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);

            // Complete the activity info list
            result.TopUpActivityInfoList();

            // Fill variant info
            var datasetVariantInfo = new SolutionIO.DatasetVariantInfoIO(database);
            // The activity info list is completed first. Variant info is then filled for the
            // dataset passed in, which is the enriched dataset in both callers.
            datasetVariantInfo.FillVariantInfoList(result.VariantInfoList, dataset.DatasetId);

            // The same loaded log is handed back to the caller, to be attached to an investigation
            // or saved as basic info.
            return result;
        }

        /// <summary>
        /// The type returned here is this class itself.
        /// </summary>
        public override Type GetActionStepType() => typeof(ActionStepInsightsReport);

        /// <summary>
        /// The name is a fixed string equal to the class name.
        /// </summary>
        public override string GetActionStepTypeName() => "ActionStepInsightsReport";

        public override void LoadSettings(string jsonText)
        {
            // Fields absent from the JSON take the new instance's defaults and still overwrite the
            // current values. Example: omitting ForceRegenerate resets it to false. A null result
            // leaves everything unchanged.
            var loaded = JsonConvert.DeserializeObject<ActionStepInsightsReport>(jsonText);
            if (loaded != null)
            {
                DatasetId = loaded.DatasetId;
                ForceRegenerate = loaded.ForceRegenerate;
                CreatedByUserId = loaded.CreatedByUserId;
                EmailUserIds = loaded.EmailUserIds;
                EmailSubject = loaded.EmailSubject;
            }
        }

        public override string SaveSettings()
        {
            // The anonymous object has the same five property names that LoadSettings reads, so
            // saved settings round-trip through Newtonsoft.
            return JsonConvert.SerializeObject(new
            {
                DatasetId,
                ForceRegenerate,
                CreatedByUserId,
                EmailUserIds,
                EmailSubject
            });
        }

        /// <summary>
        /// Generates PDF from HTML and sends email to specified users with report as attachment.
        /// </summary>
        private async Task SendInsightsReportEmailAsync(
            ValdetorDatabase database,
            Guid projectId,
            Guid datasetId,
            TblInvestigation investigation,
            List<InsightsSectionResult> sectionResults,
            ValdetorActionData valdetorActionData,
            ExecutionParameters executionParameters)
        {
            // This repeats Execute's recipient check, so the method can be called on its own
            // without failing on an empty list.
            if (EmailUserIds == null || EmailUserIds.Count == 0)
                return;

            // Check if email is enabled for this tenant
            if (await valdetor.Email.ValdetorEmailHelper.IsEmailServiceDisabled(executionParameters.TenantInfo.Id))
            {
                // A tenant with email disabled returns quietly without throwing.
                Log.Warning("[InsightsReport] Email service is disabled for tenant");
                return;
            }

            // Get dataset and project names
            var dataset = database.Datasets.Get(datasetId);
            // The dataset and project are re-read by id, with placeholder names when either is
            // missing.
            var datasetName = dataset?.DatasetName ?? "Unknown Dataset";
            var project = database.Projects.GetById(projectId);
            var projectName = project?.Name ?? "Unknown Project";

            // Filter to completed sections
            var completedSections = sectionResults
                .Where(r => r.Status == InsightsSectionStatus.Complete || r.Status == InsightsSectionStatus.Partial)
                .ToList();

            // Example: five results with 3 Complete, 1 Partial and 1 MissingTemplate send 4
            // sections to the generator. If none qualify, nothing is generated or sent.
            if (completedSections.Count == 0)
            {
                Log.Warning("[InsightsReport] No completed sections to email");
                return;
            }

            // Generate HTML and PDF
            var reportService = new InsightsReportGenerationService();
            // The options match those in Execute, except that TenantInfo.Id is read directly,
            // without the Guid.Empty fallback.
            var options = new InsightsReportOptions
            {
                DatasetName = datasetName,
                ProjectName = projectName,
                BaseUrl = executionParameters.BaseUrl ?? "",
                GenerateCharts = true,
                GenerateNarratives = false,
                GenerateBlockImages = false,
                GeneratePdf = true,
                TenantId = executionParameters.TenantInfo.Id,
                ProjectId = projectId
            };

            // This generation is separate from the one in Execute, so the PDF is built twice when
            // both email and output saving run.
            var reportOutput = await reportService.GenerateReportAsync(completedSections, options);

            // Get recipient email addresses from EmailUserIds
            var recipients = new List<string>();
            // Addresses come only from valdetorActionData.UserList. Ids with no matching user, or
            // users with a blank email, are dropped, and the order follows UserList.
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

            // If no addresses resolve, the method returns without sending.
            if (recipients.Count == 0)
            {
                Log.Warning("[InsightsReport] No valid email recipients found");
                return;
            }

            // Build email subject
            var subject = !string.IsNullOrWhiteSpace(EmailSubject)
                ? EmailSubject
                : $"AI Insight Report - {datasetName}";

            // Create email attachments - PDF is the primary attachment for better viewing experience
            var attachments = new List<valdetor.Email.Models.EmailAttachment>();
            // Characters that are invalid in file names are replaced by splitting and joining with
            // underscores. Example: "Q1/Q2" becomes "Q1_Q2".
            var safeDatasetName = string.Join("_", datasetName.Split(System.IO.Path.GetInvalidFileNameChars()));
            // The date in the file name uses UTC, in the same form as the footer's date.
            var dateStr = DateTime.UtcNow.ToString("yyyy-MM-dd");

            // The PDF is preferred and the HTML is the fallback. If neither exists, the email is
            // still sent with no attachments.
            if (reportOutput.PdfBytes != null && reportOutput.PdfBytes.Length > 0)
            {
                // PDF is the primary file type - better viewing experience for recipients
                var pdfFilename = $"AI_Insight_Report_{safeDatasetName}_{dateStr}.pdf";
                attachments.Add(new valdetor.Email.Models.EmailAttachment
                {
                    Filename = pdfFilename,
                    Data = reportOutput.PdfBytes
                });
                Log.Information($"[InsightsReport] Created PDF attachment: {pdfFilename} ({reportOutput.PdfBytes.Length} bytes)");
            }
            else if (!string.IsNullOrEmpty(reportOutput.UserHtml))
            {
                // HTML fallback if PDF generation failed
                var htmlFilename = $"AI_Insight_Report_{safeDatasetName}_{dateStr}.html";
                // The HTML is encoded as UTF-8 to match the charset declared in the HTML.
                var htmlBytes = System.Text.Encoding.UTF8.GetBytes(reportOutput.UserHtml);
                attachments.Add(new valdetor.Email.Models.EmailAttachment
                {
                    Filename = htmlFilename,
                    Data = htmlBytes
                });
                Log.Warning($"[InsightsReport] PDF generation failed, attaching HTML instead: {htmlFilename} ({htmlBytes.Length} bytes)");
            }
            else
            {
                Log.Error("[InsightsReport] Both PDF and HTML generation failed, no attachments will be sent");
            }

            // Generate simple email body (without embedding the full HTML report)
            var hasPdf = reportOutput.PdfBytes != null && reportOutput.PdfBytes.Length > 0;
            // hasPdf uses the same test as the attachment choice above, so the body describes the
            // file actually attached.
            var attachmentType = hasPdf ? "PDF" : "HTML";
            var viewingInstructions = hasPdf
                ? "Please open the attached PDF to view the complete analysis."
                : "Please open the attached HTML file in your web browser to view the complete analysis.";

            // Braces are doubled because this is an interpolated verbatim string. Only the dataset
            // name is HTML-encoded. The attachment type and instructions are fixed literals.
            var emailBody = $@"<!DOCTYPE html>
<html>
<head>
    <meta charset=""UTF-8"">
    <style>
        body {{ font-family: Arial, sans-serif; line-height: 1.6; color: #333; }}
        .container {{ max-width: 600px; margin: 0 auto; padding: 20px; }}
        h1 {{ color: #2c3e50; font-size: 24px; }}
        p {{ margin: 10px 0; }}
        .footer {{ margin-top: 30px; padding-top: 20px; border-top: 1px solid #eee; font-size: 12px; color: #666; }}
    </style>
</head>
<body>
    <div class=""container"">
        <h1>AI Insight Report - {HttpUtility.HtmlEncode(datasetName)}</h1>
        <p>Your AI Insight Report has been generated and is attached to this email as a {attachmentType} document.</p>
        <p>{viewingInstructions}</p>
        <div class=""footer"">
            <p>Generated by valdetor Process Insights</p>
            <p>Report Date: {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p>
        </div>
    </div>
</body>
</html>";

            // Send email
            Log.Information($"[InsightsReport] Sending email to {recipients.Count} recipients with {attachments.Count} attachment(s): {string.Join(", ", recipients)}");
            // A single call sends one message to all resolved recipients, with the tenant id and
            // the general email type.
            var emailResponse = await valdetor.Email.ValdetorEmailHelper.SendEmail(
                subject,
                emailBody,
                recipients,
                attachments,
                executionParameters.TenantInfo.Id,
                valdetor.Email.EmailType.General);

            if (!emailResponse.Success)
            {
                // Throwing on failure lets Execute's try around the email note the error and
                // continue.
                throw new Exception($"{emailResponse.ErrorMessage ?? "Email sending failed"}");
            }

            Log.Information($"[InsightsReport] Email sent successfully with {attachments.Count} attachment(s)");
        }

        /// <summary>
        /// Validates that all configured templates exist and are in the correct category.
        /// Runs upfront before any report generation begins.
        /// </summary>
        /// <param name="database">Database connection</param>
        /// <param name="sections">Sections to validate templates for</param>
        /// <returns>List of validation results</returns>
        private List<InsightsTemplateValidationResult> ValidateTemplates(ValdetorDatabase database, InsightsSectionDefinition[] sections)
        {
            // The list holds one entry for each non-blank template name across the given sections.
            var results = new List<InsightsTemplateValidationResult>();

            foreach (var section in sections)
            {
                // Sections with a null or empty template list are skipped. AddSectionNotebook
                // handles them by creating a placeholder notebook.
                if (section.TemplateNames == null || section.TemplateNames.Count == 0)
                    continue;

                foreach (var templateName in section.TemplateNames)
                {
                    // Blank names are left out of validation entirely.
                    if (string.IsNullOrWhiteSpace(templateName))
                        continue;

                    // SectionType is filled with section.Name, and Execute logs that value as the
                    // section type.
                    var result = new InsightsTemplateValidationResult
                    {
                        SectionType = section.Name,
                        TemplateName = templateName
                    };

                    var template = database.NotebookTemplates.FindTemplate(templateName, null, true);

                    if (template == null)
                    {
                        // A missing template fails both checks, so it gets the not-found message.
                        result.Exists = false;
                        result.IsValidCategory = false;
                        result.ErrorMessage = $"Template '{templateName}' not found for section {section.DisplayName}";
                    }
                    else
                    {
                        result.Exists = true;
                        result.ActualCategory = template.Category;

                        // IsAllowedCategory decides whether the category is accepted. A rejected
                        // template records the category it actually has in the message.
                        if (InsightsTemplateCategories.IsAllowedCategory(template.Category))
                        {
                            result.IsValidCategory = true;
                        }
                        else
                        {
                            result.IsValidCategory = false;
                            result.ErrorMessage = $"Template '{templateName}' is in '{template.Category}' category. " +
                                "Insights Report requires templates in 'Templates' category.";
                        }
                    }

                    // Execute reads IsValid on these results and surfaces ErrorMessage only for
                    // those that are invalid.
                    results.Add(result);
                }
            }

            // The results are advisory. Nothing in this class stops processing because of them.
            return results;
        }
    }
}
