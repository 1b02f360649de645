/*
 * Builds and sends one HTML email that reports the errors, warnings and slow blocks from the
 * notebooks an action ran, or a success or failure notice when there is nothing to list. Execute
 * checks the JSON execution parameters and the tenant's email switch. It then calls
 * GenerateEmailContent, which walks the notebooks through CollectIssues and picks one of three
 * HTML builders. Each builder writes into the shared Subject, Body and NoIssuesFound members,
 * which Execute reads afterwards to decide whether to send and what to send. LoadSettings and
 * SaveSettings move the configurable options to and from Newtonsoft JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Email;
using valdetor.Email.TemplateGenerator;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.SuperLogging;
using valdetor.Engine.Blocks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using Newtonsoft.Json;
using valdetor.Email.Alert.Dto;
using valdetor.Email.Models;
using valdetor.Studio.Helpers;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace valdetor.Email.ActionSteps
{
    /// <summary>
    /// Configurable action step. The public properties below are both user settings and working
    /// state, because Execute overwrites Subject and Body on the same instance.
    /// </summary>
    public class ErrorWarningReportEmailActionStep : ActionStepBase, IActionStepEmail
    {
        /// <summary>
        /// When false, the email is skipped only in the all-clean case. Empty-notebook and
        /// exception outcomes set NoIssuesFound to false, so they are still sent.
        /// </summary>
        public bool SendIfNoIssues { get; set; } = true;
        public bool IncludeErrors { get; set; } = true;
        public bool IncludeWarnings { get; set; } = true;
        public bool IncludeLongRunningBlocks { get; set; } = true;
        /// <summary>
        /// Compared with a strict greater-than against the block's duration in seconds. With the
        /// default of 10, a block taking 10.0 s is not listed, while one taking 10.5 s is.
        /// </summary>
        public int LongRunningBlockThresholdSeconds { get; set; } = 10;
        public string SubTitle { get; set; }
        /// <summary>
        /// Used as the heading in both the issue report and the success email. The success email's
        /// green fallback heading appears only when this is blank or whitespace.
        /// </summary>
        public string Title { get; set; } = "Error & Warning Report";
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Filled from the execution parameters on each run before any content is built, because
        /// block links and the template generator read it.
        /// </summary>
        public string BaseUrl { get; private set; } = string.Empty;
        public List<Guid> EmailUserIds { get; set; }
        public List<EmailAttachment> EmailAttachments { get; set; }

        /// <summary>
        /// Set by GenerateEmailContent on every path it completes and forced to false when it
        /// throws. It is read once, right after content generation, to decide whether to skip
        /// sending.
        /// </summary>
        private bool NoIssuesFound { get; set; }

        /// <summary>
        /// Validates input in a fixed order: non-blank JSON, a non-null parameter object, a tenant,
        /// then a BaseUrl. Each validation failure logs, adds an error and returns without calling
        /// ExecuteFinished. Later failures, such as a failed send, still reach ExecuteFinished at
        /// the end.
        /// </summary>
        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);
            if (string.IsNullOrWhiteSpace(parameterJson))
            {
                var argumentException = new ArgumentNullException("A valid tenant is required to execute action step: ErrorWarningReportEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow { Ex = argumentException, LogType = LogTypeEnum.Error });
                stepResult.AddError(argumentException.InnerException?.Message ?? argumentException.Message);
                return stepResult;
            }

            // Deserialize execution parameters FIRST to get tenant context
            var executionParameters = JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);
            // System.Text.Json gives null only for a JSON null literal. Malformed JSON throws out
            // of Execute instead of reaching this check.
            if (executionParameters == null)
            {
                var argumentException = new ArgumentNullException("ExecutionParameters is null: ErrorWarningReportEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow { Ex = argumentException, LogType = LogTypeEnum.Error });
                stepResult.AddError(argumentException.InnerException?.Message ?? argumentException.Message);
                return stepResult;
            }

            var tenantInfo = executionParameters.TenantInfo;
            if (tenantInfo == null)
            {
                var argumentException = new ArgumentNullException("A tenant cannot be null to execute action step: ErrorWarningReportEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow { Ex = argumentException, LogType = LogTypeEnum.Error });
                stepResult.AddError(argumentException.InnerException?.Message ?? argumentException.Message);
                return stepResult;
            }

            if (string.IsNullOrWhiteSpace(executionParameters.BaseUrl))
            {
                var argumentException = new ArgumentNullException("BaseUrl cannot be null to execute action step: ErrorWarningReportEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow { Ex = argumentException, LogType = LogTypeEnum.Error });
                stepResult.AddError(argumentException.InnerException?.Message ?? argumentException.Message);
                return stepResult;
            }

            // Must be stored before GenerateEmailContent, since GetBlockUrl and the
            // EmailTemplateGenerator constructor both read this property.
            BaseUrl = executionParameters.BaseUrl;

            // Check if email service is disabled for this tenant
            bool emailDisabled = await ValdetorEmailHelper.IsEmailServiceDisabled(tenantInfo.Id);
            // Checked before any content is built, so a disabled tenant causes no database lookups
            // or link generation. The step is reported as an error, not as a skip.
            if (emailDisabled)
            {
                stepResult.Logger.LogRowList.Add(new LogRow { Message = "Email service is disabled.", LogType = LogTypeEnum.Information });
                stepResult.AddError("Email service is disabled.");
                return stepResult;
            }

            // Any exception from content generation, including the null notebook list check, is
            // turned into a generic execution-error email. Execute itself does not fail.
            try
            {
                GenerateEmailContent(valdetorActionData, Title, SubTitle, Subject, tenantInfo, executionParameters.DbConnectionString ?? string.Empty);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception while generating email content");
                stepResult.Logger.LogRowList.Add(new LogRow { Ex = e, LogType = LogTypeEnum.Error });

                // Try to get project name from notebook context
                string projectName = "Unknown Project";
                // Best-effort lookup of the project name for the error email. Any failure here,
                // including a missing ProjectId member at run time, leaves "Unknown Project".
                try
                {
                    if (valdetorActionData.NotebookList != null && valdetorActionData.NotebookList.Any())
                    {
                        var firstNotebook = valdetorActionData.NotebookList.First();
                        if (firstNotebook.Investigation != null)
                        {
                            // Read through dynamic, so the member is resolved at run time. A
                            // failure lands in the empty catch below.
                            Guid projectId = ((dynamic)firstNotebook.Investigation).ProjectId;
                            if (projectId != Guid.Empty && !string.IsNullOrEmpty(executionParameters.DbConnectionString))
                            {
                                var dbService = new ValdetorDbService();
                                dbService.InitFullPermissions(executionParameters.DbConnectionString);
                                var project = dbService.Database.Projects.GetById(projectId);
                                projectName = project?.Name ?? "Unknown Project";
                            }
                        }
                    }
                }
                catch
                {
                    projectName = "Unknown Project";
                }

                var actionName = valdetorActionData.ActionName ?? "Unknown Action";
                var tenantDisplayName = tenantInfo.DisplayName ?? tenantInfo.Name;
                // Replaces any subject already built, so a failure after the subject was set still
                // produces the error subject.
                Subject = "cyraNex - Action Execution Error - " + actionName;
                Body = BuildExecutionErrorEmail("An error occurred during action execution. Please contact your administrator.", tenantDisplayName, actionName, projectName);
                // Forces the email to be sent even when SendIfNoIssues is false.
                NoIssuesFound = false;
            }

            // Only the success path of GenerateEmailContent sets NoIssuesFound to true, so only a
            // clean report can be suppressed here.
            if (NoIssuesFound && !SendIfNoIssues)
            {
                stepResult.Logger.LogRowList.Add(new LogRow { LogType = LogTypeEnum.Warning, Message = "No emails sent because no errors or warnings were found" });
                stepResult.ExecuteFinished();
                return stepResult;
            }

            // Recipients are derived from the action's user list and the configured EmailUserIds
            // at send time, after the content is final.
            var emailIds = IActionStepEmail.GetEmailsFromUserIds(valdetorActionData.UserList, EmailUserIds);
            try
            {
                // Body is passed as an empty string if still null. EmailAttachments is sent as
                // configured, since nothing in this step changes it.
                var emailResponse = await ValdetorEmailHelper.SendEmail(Subject, Body ?? "", emailIds, EmailAttachments, tenantInfo.Id);
                if (!emailResponse.Success)
                {
                    stepResult.AddError(emailResponse.ErrorMessage);
                    // Adds the most specific exception text as a second error, preferring the
                    // inner exception's message, and only when it is non-blank.
                    var emailResponseError = emailResponse?.Exception?.InnerException?.Message ?? emailResponse?.Exception?.Message;
                    if (!string.IsNullOrWhiteSpace(emailResponseError))
                        stepResult.AddError(emailResponseError);
                }
                else
                {
                    stepResult.Logger.LogRowList.Add(new LogRow { Message = "Email Sent" });
                }
            }
            catch (Exception ex)
            {
                stepResult.Logger.LogRowList.Add(new LogRow { Ex = ex, LogType = LogTypeEnum.Error });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            }

            // Reached after either a successful or a failed send, and after a thrown send
            // exception. The step's errors record the outcome.
            stepResult.ExecuteFinished();
            return stepResult;
        }

        /// <summary>
        /// Chooses one of three outcomes and sets Subject, Body and NoIssuesFound for it: no
        /// notebooks, no issues, or a full report. The subject parameter is the configured value
        /// from before this run overwrote the Subject property. A non-null configured subject
        /// replaces only the default wording after the fixed prefix.
        /// </summary>
        private void GenerateEmailContent(ValdetorActionData valdetorActionData, string title, string subtitle, string subject, TenantInfo tenantInfo, string dbConnectionString)
        {
            // Throws on a null list, which Execute's catch turns into the execution-error email.
            ArgumentNullException.ThrowIfNull(valdetorActionData.NotebookList, nameof(valdetorActionData.NotebookList));

            // Collected before the empty-list check. An empty list simply yields an empty report,
            // which that branch ignores.
            var issuesReport = CollectIssues(valdetorActionData.NotebookList, tenantInfo, dbConnectionString);

            // Checked before the issue count because an empty list would also give zero issues.
            // Without this order it would be reported as a success.
            if (!valdetorActionData.NotebookList.Any())
            {
                // No notebooks were executed
                NoIssuesFound = false;
                var actionName = valdetorActionData.ActionName ?? "Unknown Action";
                var tenantDisplayName = tenantInfo.DisplayName ?? tenantInfo.Name;
                // A configured subject replaces only the default wording. The "cyraNex - "
                // prefix is always kept.
                Subject = "cyraNex - " + (subject ?? "Error: No Notebooks Executed");
                Body = BuildExecutionErrorEmail("No notebooks were found or all investigations failed to load. Please check the action configuration and logs.", tenantDisplayName, actionName);
                return;
            }

            // Zero issues means every notebook passed the enabled checks. With IncludeErrors,
            // IncludeWarnings and IncludeLongRunningBlocks all false, nothing is collected and
            // every run lands here.
            if (issuesReport.TotalIssues == 0)
            {
                // All notebooks executed successfully - show success email
                NoIssuesFound = true;
                var notebookCount = valdetorActionData.NotebookList.Count();
                var actionName = valdetorActionData.ActionName ?? "Unknown Action";
                var tenantDisplayName = tenantInfo.DisplayName ?? tenantInfo.Name;
                Subject = "cyraNex - " + (subject ?? "All Notebooks Executed Successfully");
                Body = BuildSuccessEmail(notebookCount, title, subtitle, tenantDisplayName, actionName, dbConnectionString, valdetorActionData.NotebookList);
                return;
            }

            // Issues were found - generate full report
            NoIssuesFound = false;

            // Stays null when the tenant id is Guid.Empty, so the template generator gets no color
            // settings in that case.
            Dictionary<string, string> colorConfig = null;
            if (tenantInfo != null && tenantInfo.Id != Guid.Empty)
            {
                var valdetorDatabaseForSettings = new ValdetorDatabase(connectionString: null);
                colorConfig = TenantSettingsHelper.LoadApplicationColorsSetting(tenantInfo.Id);
            }

            ArgumentNullException.ThrowIfNull(tenantInfo, nameof(tenantInfo));
            // The generator takes the base URL, static product info, the tenant display name and
            // the optional colors, and is handed to BuildHtmlEmail.
            var emailTemplateGenerator = new EmailTemplateGenerator(BaseUrl, valdetor.Studio.Types.CyraNexStaticInfo.IsValdetorSass, valdetor.Studio.Types.CyraNexStaticInfo.ProductVersion, tenantInfo.DisplayName, colorConfig);
            Body = BuildHtmlEmail(issuesReport, title, subtitle, subject, emailTemplateGenerator, tenantInfo.DisplayName ?? tenantInfo.Name, valdetorActionData.ActionName ?? "Unknown Action");
            // Set after Body, so an exception in BuildHtmlEmail leaves Subject for Execute's catch
            // to replace.
            Subject = "cyraNex - " + (subject ?? "Error & Warning Report");
        }

        /// <summary>
        /// Walks every block of every notebook and files it under errors, warnings and/or
        /// long-running blocks, as enabled by the Include flags. One block can land in more than
        /// one list. Only notebooks with at least one entry are added to the report. TotalBlocks
        /// counts the blocks of all notebooks, including clean ones.
        /// </summary>
        private IssuesReport CollectIssues(IEnumerable<ValdetorNotebook> notebooks, TenantInfo tenantInfo, string dbConnectionString)
        {
            var report = new IssuesReport();
            int totalBlocks = 0;

            // A failure on one notebook is logged and skipped, and the remaining notebooks are
            // still processed. Blocks already counted for that notebook stay in TotalBlocks, but
            // its partial issue lists are dropped.
            foreach (var notebook in notebooks)
            {
                try
                {
                    var notebookIssues = new NotebookIssues
                    {
                        NotebookId = notebook.NotebookId,
                        NotebookName = notebook.Name,
                        InvestigationName = notebook.Investigation?.Name ?? "Unknown Investigation",
                        InvestigationId = notebook.Investigation?.InvestigationId ?? Guid.Empty
                    };

                    if (notebook.Blocks != null)
                    {
                        // Counted before the per-block loop, so the count includes blocks whose
                        // processing later throws.
                        totalBlocks += notebook.Blocks.Count();

                        foreach (var block in notebook.Blocks)
                        {
                            // Each listed issue triggers its own GetBlockUrl call. A block that is
                            // an error, a warning and slow generates three links.
                            if (IncludeErrors && block.HasError)
                            {
                                notebookIssues.Errors.Add(new BlockIssue
                                {
                                    BlockName = GetBlockName(block),
                                    BlockId = block.BlockId,
                                    Message = block.ErrorMessage ?? "Unknown error",
                                    BlockUrl = GetBlockUrl(notebook.NotebookId, block.BlockId, tenantInfo) ?? string.Empty,
                                    ExecutionTimeSeconds = block.ExecutionDuration.TotalSeconds
                                });
                            }

                            if (IncludeWarnings && block.HasWarning)
                            {
                                notebookIssues.Warnings.Add(new BlockIssue
                                {
                                    BlockName = GetBlockName(block),
                                    BlockId = block.BlockId,
                                    Message = block.WarningMessage ?? "Unknown warning",
                                    BlockUrl = GetBlockUrl(notebook.NotebookId, block.BlockId, tenantInfo) ?? string.Empty,
                                    ExecutionTimeSeconds = block.ExecutionDuration.TotalSeconds
                                });
                            }

                            // Check for long-running blocks
                            if (IncludeLongRunningBlocks && block.ExecutionDuration.TotalSeconds > LongRunningBlockThresholdSeconds)
                            {
                                // The message shows two decimals. For example, 12.3456 s becomes
                                // "Executed in 12.35 seconds".
                                notebookIssues.LongRunningBlocks.Add(new BlockIssue
                                {
                                    BlockName = GetBlockName(block),
                                    BlockId = block.BlockId,
                                    Message = $"Executed in {block.ExecutionDuration.TotalSeconds:F2} seconds",
                                    BlockUrl = GetBlockUrl(notebook.NotebookId, block.BlockId, tenantInfo) ?? string.Empty,
                                    ExecutionTimeSeconds = block.ExecutionDuration.TotalSeconds
                                });
                            }
                        }
                    }

                    // Notebooks with no entries in any of the three lists are left out, so
                    // report.Notebooks holds only notebooks with something to show.
                    if (notebookIssues.Errors.Any() || notebookIssues.Warnings.Any() || notebookIssues.LongRunningBlocks.Any())
                    {
                        report.Notebooks.Add(notebookIssues);
                    }
                }
                catch (Exception e)
                {
                    // The notebook id is included so the skipped notebook can be found in the
                    // logs.
                    Log.Error(e, $"Exception while collecting issues for notebook id: '{notebook.NotebookId}'");
                }
            }

            report.TotalBlocks = totalBlocks;
            return report;
        }

        /// <summary>
        /// Produces a short internal link to one block, using the notebook id as the analysisId
        /// parameter plus the block and tenant ids. Any failure is logged and returns an empty
        /// string, which makes the HTML builder render the block name as plain bold text instead of
        /// a link.
        /// </summary>
        private string GetBlockUrl(Guid notebookId, Guid blockId, TenantInfo tenantInfo)
        {
            try
            {
                var parameters = new Dictionary<string, string>
                {
                    { "analysisId", $"{notebookId}" },
                    { "blockId", $"{blockId}" },
                    { "tenantId", $"{ tenantInfo.Id }" }
                };

                // Uses the BaseUrl stored by Execute. When called outside Execute it is still the
                // empty string it started with.
                return TinyUrlGenerator.GenerateInternalLink(BaseUrl, "block", ETinyUrlSourceType.Notebook, parameters);
            }
            catch (Exception e)
            {
                Log.Error(e, GetType().Name + "::GetBlockUrl. An unexpected error occurred while creating a block URL");
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds a display name by reflection on the block's actual runtime type. It tries a
        /// BlockName property, then a Title property, and takes the first non-blank string value.
        /// For example, a block with an empty BlockName and Title "Load data" gives "Load data".
        /// </summary>
        private string? GetBlockName(BaseBlock block)
        {
            try
            {
                var blockType = block.GetType();

                // GetProperty throws AmbiguousMatchException if a type declares more than one
                // matching property, for example through hiding. The catch below then gives the
                // fallback name.
                var nameProperty = blockType.GetProperty("BlockName");
                if (nameProperty != null)
                {
                    var value = nameProperty.GetValue(block)?.ToString();
                    if (!string.IsNullOrWhiteSpace(value))
                        return value;
                }

                var titleProperty = blockType.GetProperty("Title");
                if (titleProperty != null)
                {
                    var value = titleProperty.GetValue(block)?.ToString();
                    if (!string.IsNullOrWhiteSpace(value))
                        return value;
                }

                // Fallback used when neither property exists or both are blank.
                return "Unnamed Block";
            }
            catch
            {
                return "Unnamed Block";
            }
        }

        /// <summary>
        /// Renders the issue report as inline-styled HTML: heading, optional subtitle, source box,
        /// summary box, then one section each for errors, warnings and long-running blocks. Every
        /// dynamic value goes through WebUtility.HtmlEncode, which turns angle brackets, ampersands
        /// and quotes into entities, so block messages show as literal text.
        /// </summary>
        private string BuildHtmlEmail(IssuesReport report, string title, string subtitle, string subject, EmailTemplateGenerator emailTemplateGenerator, string tenantName, string actionName)
        {
            var html = new StringBuilder();

            html.AppendLine("<div style='font-family: Arial, sans-serif; max-width: 800px; margin: 0 auto;'>");

            // Custom title and subtitle
            if (!string.IsNullOrWhiteSpace(title))
            {
                // The configured title gets the fixed prefix. A blank title falls back to the
                // default report heading.
                html.AppendLine($"<h1 style='color: #333;'>cyraNex - {WebUtility.HtmlEncode(title)}</h1>");
            }
            else
            {
                html.AppendLine("<h1 style='color: #333;'>cyraNex - Error & Warning Report</h1>");
            }
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                html.AppendLine($"<p style='color: #666; font-size: 16px;'>{WebUtility.HtmlEncode(subtitle)}</p>");
            }

            // Source information
            html.AppendLine("<div style='background-color: #f0f0f0; border-left: 4px solid #666; padding: 15px; margin: 20px 0;'>");
            html.AppendLine("<h3 style='margin-top: 0;'>Source</h3>");
            html.AppendLine($"<p><strong>Tenant:</strong> {WebUtility.HtmlEncode(tenantName)}</p>");
            html.AppendLine($"<p><strong>Action:</strong> {WebUtility.HtmlEncode(actionName)}</p>");
            html.AppendLine("</div>");

            // Custom summary section
            html.AppendLine("<div style='background-color: #f5f5f5; border-left: 4px solid #0078d4; padding: 15px; margin: 20px 0;'>");
            html.AppendLine("<h3 style='margin-top: 0;'>Summary</h3>");
            html.AppendLine($"<p><strong>Total Notebooks Analyzed:</strong> {report.TotalNotebooks}</p>");
            html.AppendLine($"<p><strong>Total Blocks Executed:</strong> {report.TotalBlocks}</p>");
            html.AppendLine($"<p><strong>Notebooks with Errors:</strong> {report.NotebooksWithErrors}</p>");
            html.AppendLine($"<p><strong>Notebooks with Warnings:</strong> {report.NotebooksWithWarnings}</p>");
            html.AppendLine($"<p><strong>Long-Running Blocks:</strong> {report.TotalLongRunningBlocks}</p>");
            html.AppendLine($"<p><strong>Total Issues:</strong> {report.TotalErrors} Errors, {report.TotalWarnings} Warnings</p>");
            html.AppendLine("</div>");

            // Errors section
            if (IncludeErrors && report.TotalErrors > 0)
            {
                // The section appears only when errors were collected and the flag is on. The flag
                // check matters only if settings change between collection and rendering.
                html.AppendLine("<div style='margin: 30px 0;'>");
                html.AppendLine($"<h2 style='color: #d13438; border-bottom: 2px solid #d13438; padding-bottom: 10px;'>ERRORS ({report.NotebooksWithErrors} notebooks, {report.TotalErrors} issues)</h2>");

                // Lists only notebooks with at least one error, each under its investigation and
                // notebook name.
                foreach (var notebook in report.Notebooks.Where(n => n.Errors.Any()))
                {
                    html.AppendLine("<div style='margin: 20px 0; padding: 15px; border: 1px solid #d13438; background-color: #fff5f5; border-radius: 4px;'>");
                    html.AppendLine($"<p style='margin: 0 0 5px 0; color: #666; font-size: 14px;'><strong>Investigation:</strong> {WebUtility.HtmlEncode(notebook.InvestigationName)}</p>");
                    html.AppendLine($"<p style='margin: 0 0 10px 0; color: #666; font-size: 14px;'><strong>Notebook:</strong> {WebUtility.HtmlEncode(notebook.NotebookName)}</p>");
                    html.AppendLine("<ul style='margin: 10px 0; padding-left: 20px;'>");

                    foreach (var error in notebook.Errors)
                    {
                        // An empty BlockUrl, from a link failure, switches the item to a bold name
                        // without a link.
                        if (!string.IsNullOrEmpty(error.BlockUrl))
                        {
                            html.AppendLine($"<li style='margin: 5px 0; color: #333;'><a href='{WebUtility.HtmlEncode(error.BlockUrl)}' style='color: #0078d4; text-decoration: none; font-weight: bold;'>{WebUtility.HtmlEncode(error.BlockName)}</a>: {WebUtility.HtmlEncode(error.Message)}</li>");
                        }
                        else
                        {
                            html.AppendLine($"<li style='margin: 5px 0; color: #333;'><strong>{WebUtility.HtmlEncode(error.BlockName)}:</strong> {WebUtility.HtmlEncode(error.Message)}</li>");
                        }
                    }

                    html.AppendLine("</ul>");
                    html.AppendLine("</div>");
                }

                html.AppendLine("</div>");
            }

            // Warnings section
            if (IncludeWarnings && report.TotalWarnings > 0)
            {
                html.AppendLine("<div style='margin: 30px 0;'>");
                html.AppendLine($"<h2 style='color: #ff8c00; border-bottom: 2px solid #ff8c00; padding-bottom: 10px;'>WARNINGS ({report.NotebooksWithWarnings} notebooks, {report.TotalWarnings} issues)</h2>");

                foreach (var notebook in report.Notebooks.Where(n => n.Warnings.Any()))
                {
                    html.AppendLine("<div style='margin: 20px 0; padding: 15px; border: 1px solid #ff8c00; background-color: #fffaf0; border-radius: 4px;'>");
                    html.AppendLine($"<p style='margin: 0 0 5px 0; color: #666; font-size: 14px;'><strong>Investigation:</strong> {WebUtility.HtmlEncode(notebook.InvestigationName)}</p>");
                    html.AppendLine($"<p style='margin: 0 0 10px 0; color: #666; font-size: 14px;'><strong>Notebook:</strong> {WebUtility.HtmlEncode(notebook.NotebookName)}</p>");
                    html.AppendLine("<ul style='margin: 10px 0; padding-left: 20px;'>");

                    foreach (var warning in notebook.Warnings)
                    {
                        if (!string.IsNullOrEmpty(warning.BlockUrl))
                        {
                            html.AppendLine($"<li style='margin: 5px 0; color: #333;'><a href='{WebUtility.HtmlEncode(warning.BlockUrl)}' style='color: #0078d4; text-decoration: none; font-weight: bold;'>{WebUtility.HtmlEncode(warning.BlockName)}</a>: {WebUtility.HtmlEncode(warning.Message)}</li>");
                        }
                        else
                        {
                            html.AppendLine($"<li style='margin: 5px 0; color: #333;'><strong>{WebUtility.HtmlEncode(warning.BlockName)}:</strong> {WebUtility.HtmlEncode(warning.Message)}</li>");
                        }
                    }

                    html.AppendLine("</ul>");
                    html.AppendLine("</div>");
                }

                html.AppendLine("</div>");
            }

            // Long Running Blocks section
            if (IncludeLongRunningBlocks && report.TotalLongRunningBlocks > 0)
            {
                html.AppendLine("<div style='margin: 30px 0;'>");
                // Heading counts come from the report. A block can be counted both here and in the
                // error or warning sections.
                html.AppendLine($"<h2 style='color: #0078d4; border-bottom: 2px solid #0078d4; padding-bottom: 10px;'>PERFORMANCE: LONG-RUNNING BLOCKS ({report.NotebooksWithLongRunningBlocks} notebooks, {report.TotalLongRunningBlocks} blocks)</h2>");

                foreach (var notebook in report.Notebooks.Where(n => n.LongRunningBlocks.Any()))
                {
                    html.AppendLine("<div style='margin: 20px 0; padding: 15px; border: 1px solid #0078d4; background-color: #e8f4fd; border-radius: 4px;'>");
                    html.AppendLine($"<p style='margin: 0 0 5px 0; color: #666; font-size: 14px;'><strong>Investigation:</strong> {WebUtility.HtmlEncode(notebook.InvestigationName)}</p>");
                    html.AppendLine($"<p style='margin: 0 0 10px 0; color: #666; font-size: 14px;'><strong>Notebook:</strong> {WebUtility.HtmlEncode(notebook.NotebookName)}</p>");
                    html.AppendLine("<ul style='margin: 10px 0; padding-left: 20px;'>");

                    foreach (var longRunningBlock in notebook.LongRunningBlocks)
                    {
                        if (!string.IsNullOrEmpty(longRunningBlock.BlockUrl))
                        {
                            // Linked slow blocks are separated from their message by a dash rather
                            // than a colon, while the unlinked form below uses a colon.
                            html.AppendLine($"<li style='margin: 5px 0; color: #333;'><a href='{WebUtility.HtmlEncode(longRunningBlock.BlockUrl)}' style='color: #0078d4; text-decoration: none; font-weight: bold;'>{WebUtility.HtmlEncode(longRunningBlock.BlockName)}</a> - {WebUtility.HtmlEncode(longRunningBlock.Message)}</li>");
                        }
                        else
                        {
                            html.AppendLine($"<li style='margin: 5px 0; color: #333;'><strong>{WebUtility.HtmlEncode(longRunningBlock.BlockName)}:</strong> {WebUtility.HtmlEncode(longRunningBlock.Message)}</li>");
                        }
                    }

                    html.AppendLine("</ul>");
                    html.AppendLine("</div>");
                }

                html.AppendLine("</div>");
            }

            html.AppendLine("</div>");

            return html.ToString();
        }

      /// <summary>
      /// Builds the fixed failure notice used when content generation throws or when no notebooks
      /// ran. The caller's message, tenant, action and project are encoded into a source box and an
      /// error box. The project defaults to "Unknown Project" when the caller has none, as in the
      /// no-notebooks case.
      /// </summary>
      private string BuildExecutionErrorEmail(string errorMessage, string tenantName, string actionName, string projectName = "Unknown Project")
      {
         var html = new StringBuilder();

         html.AppendLine("<div style='font-family: Arial, sans-serif; max-width: 800px; margin: 0 auto;'>");
         html.AppendLine("<h1 style='color: #d13438;'>cyraNex - Action Execution Error</h1>");

         // Source information
         html.AppendLine("<div style='background-color: #f5f5f5; border-left: 4px solid #0078d4; padding: 15px; margin: 20px 0;'>");
         html.AppendLine("<h3 style='margin-top: 0;'>Source</h3>");
         html.AppendLine($"<p><strong>Tenant:</strong> {WebUtility.HtmlEncode(tenantName)}</p>");
         html.AppendLine($"<p><strong>Action:</strong> {WebUtility.HtmlEncode(actionName)}</p>");
         html.AppendLine($"<p><strong>Project:</strong> {WebUtility.HtmlEncode(projectName)}</p>");
         html.AppendLine("</div>");

         html.AppendLine("<div style='background-color: #fff5f5; border-left: 4px solid #d13438; padding: 15px; margin: 20px 0;'>");
         html.AppendLine("<h3 style='margin-top: 0; color: #d13438;'>Error Details</h3>");
         html.AppendLine($"<p>{WebUtility.HtmlEncode(errorMessage)}</p>");
         html.AppendLine("</div>");

         html.AppendLine("<p>Please review the action configuration and check the execution logs for more details.</p>");
         html.AppendLine("</div>");

         return html.ToString();
      }

      /// <summary>
      /// Builds the all-clean email. notebookCount comes from the caller, and the block total is
      /// summed here, treating a null block list as zero. The project name is found by loading the
      /// first notebook's investigation and then its project. Any lookup failure leaves "Unknown
      /// Project".
      /// </summary>
      private string BuildSuccessEmail(int notebookCount, string title, string subtitle, string tenantName, string actionName, string dbConnectionString, IEnumerable<ValdetorNotebook> notebooks)
      {
         var html = new StringBuilder();

         // Calculate total blocks
         int totalBlocks = notebooks.Sum(n => n.Blocks?.Count() ?? 0);

         // Get project name via first notebook's investigation
         string projectName = "Unknown Project";
         // Same best-effort pattern as Execute's catch path, but it reads ProjectId from the
         // stored investigation record instead of the in-memory investigation object.
         try
         {
            if (notebooks != null && notebooks.Any())
            {
               var firstNotebook = notebooks.First();
               if (firstNotebook.Investigation != null)
               {
                  var investigationId = firstNotebook.Investigation.InvestigationId;
                  if (investigationId != Guid.Empty && !string.IsNullOrEmpty(dbConnectionString))
                  {
                     var dbService = new ValdetorDbService();
                     dbService.InitFullPermissions(dbConnectionString);
                     // Skipped when the investigation id is Guid.Empty or no connection string was
                     // supplied, which avoids opening a database service in those cases.
                     var investigation = dbService.Database.Investigations.Find(investigationId);
                     if (investigation != null)
                     {
                        var project = dbService.Database.Projects.GetById(investigation.ProjectId);
                        projectName = project?.Name ?? "Unknown Project";
                     }
                  }
               }
            }
         }
         catch
         {
            projectName = "Unknown Project";
         }

         html.AppendLine("<div style='font-family: Arial, sans-serif; max-width: 800px; margin: 0 auto;'>");

         // Custom title and subtitle
         if (!string.IsNullOrWhiteSpace(title))
         {
            // A configured title gets a neutral color. Only a blank title gets the green default
            // heading.
            html.AppendLine($"<h1 style='color: #333;'>cyraNex - {WebUtility.HtmlEncode(title)}</h1>");
         }
         else
         {
            // With the default Title value this branch is not taken, so the heading reads with
            // "Error & Warning Report" unless Title is set blank.
            html.AppendLine("<h1 style='color: #28a745;'>cyraNex - Success: All Notebooks Executed Successfully</h1>");
         }

         if (!string.IsNullOrWhiteSpace(subtitle))
         {
            html.AppendLine($"<p style='color: #666; font-size: 16px;'>{WebUtility.HtmlEncode(subtitle)}</p>");
         }

         // Source information
         html.AppendLine("<div style='background-color: #f0f0f0; border-left: 4px solid #666; padding: 15px; margin: 20px 0;'>");
         html.AppendLine("<h3 style='margin-top: 0;'>Source</h3>");
         html.AppendLine($"<p><strong>Tenant:</strong> {WebUtility.HtmlEncode(tenantName)}</p>");
         html.AppendLine($"<p><strong>Action:</strong> {WebUtility.HtmlEncode(actionName)}</p>");
         html.AppendLine($"<p><strong>Project:</strong> {WebUtility.HtmlEncode(projectName)}</p>");
         html.AppendLine("</div>");

         html.AppendLine("<div style='background-color: #d4edda; border-left: 4px solid #28a745; padding: 15px; margin: 20px 0;'>");
         html.AppendLine("<h3 style='margin-top: 0; color: #155724;'>Summary</h3>");
         html.AppendLine("<p style='color: #155724;'><strong>Status:</strong> All notebooks executed successfully!</p>");
         html.AppendLine($"<p style='color: #155724;'><strong>Total Notebooks Executed:</strong> {notebookCount}</p>");
         html.AppendLine($"<p style='color: #155724;'><strong>Total Blocks Executed:</strong> {totalBlocks}</p>");
         html.AppendLine("<p style='color: #155724;'><strong>Errors:</strong> 0</p>");
         html.AppendLine("<p style='color: #155724;'><strong>Warnings:</strong> 0</p>");
         html.AppendLine("</div>");

         html.AppendLine("<p>All notebooks completed without errors or warnings. No action is required.</p>");
         html.AppendLine("</div>");

         return html.ToString();
      }

      /// <summary>
      /// Copies the persisted options onto this instance. Newtonsoft builds a fresh object first,
      /// so keys missing from the JSON take the property initializer defaults, for example
      /// SendIfNoIssues true and a threshold of 10. BaseUrl and EmailAttachments are not copied. A
      /// null result from the JSON leaves every current value unchanged.
      /// </summary>
      public override void LoadSettings(string jsonText)
        {
            // Deserializes into this same class, so the JSON property names match the public
            // property names that SaveSettings writes.
            var settings = JsonConvert.DeserializeObject<ErrorWarningReportEmailActionStep>(jsonText);
            if (settings != null)
            {
                Subject = settings.Subject;
                Body = settings.Body;
                EmailUserIds = settings.EmailUserIds;
                Title = settings.Title;
                SubTitle = settings.SubTitle;
                Description = settings.Description;
                SendIfNoIssues = settings.SendIfNoIssues;
                IncludeErrors = settings.IncludeErrors;
                IncludeWarnings = settings.IncludeWarnings;
                IncludeLongRunningBlocks = settings.IncludeLongRunningBlocks;
                LongRunningBlockThresholdSeconds = settings.LongRunningBlockThresholdSeconds;
            }
        }

        /// <summary>
        /// Serializes the whole instance with Newtonsoft's defaults, which write public readable
        /// properties, including Subject and Body as they stand after any previous run. The private
        /// NoIssuesFound is not written.
        /// </summary>
        public override string SaveSettings()
        {
            var setting = JsonConvert.SerializeObject(this);
            return setting;
        }

        /// <summary>
        /// nameof keeps the returned name in step with the class name if the class is renamed.
        /// </summary>
        public override string GetActionStepTypeName()
        {
            return nameof(ErrorWarningReportEmailActionStep);
        }

        public override System.Type GetActionStepType()
        {
            return typeof(ErrorWarningReportEmailActionStep);
        }
    }
}
