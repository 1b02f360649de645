using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Email.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Storage;
using valdetor.Studio.ActionSteps.Insights;
using valdetor.Studio.CoPilot.Services;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Email.ActionSteps
{
    /// <summary>
    /// Email step that reads the results of the action's executed notebooks, has the tenant's LLM
    /// write an executive summary (BaseInstructions) and one section per extra instruction in the
    /// chosen language, and stores and emails the report as HTML. Unless hidden, the report ends with
    /// a table of contents and the notebooks' figures it was written from.
    /// </summary>
    public class ActionStepAIAutoReport : ActionStepBase
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Language { get; set; }
        public string SelectedModelId { get; set; }
        public string BaseInstructions { get; set; }
        public SectionInstruction[] ExtraSectionInstructions { get; set; }
        public List<Guid> EmailUserIds { get; set; }
        public bool HideNotebookSections { get; set; }
        public bool HideTableOfContents { get; set; }

        private static readonly string[] ValidLanguages =
        {
            "English", "Arabic", "Chinese (Simplified)", "Chinese (Traditional)",
            "Czech", "Danish", "Dutch", "Finnish", "French", "German", "Greek",
            "Hebrew", "Hindi", "Hungarian", "Indonesian", "Italian", "Japanese",
            "Korean", "Norwegian", "Polish", "Portuguese", "Romanian", "Russian",
            "Spanish", "Swedish", "Thai", "Turkish", "Vietnamese"
        };

        public static IEnumerable<string> GetValidLanguages()
        {
            return ValidLanguages;
        }

        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);
            try
            {
                if (string.IsNullOrWhiteSpace(parameterJson))
                {
                    return stepResult.AddError("parameterJson is required");
                }

                var parameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);
                if (parameters?.DbConnectionString == null || parameters.TenantInfo == null)
                {
                    return stepResult.AddError("DbConnectionString and TenantInfo are required in ExecutionParameters");
                }

                var notebooks = valdetorActionData.GetNotebookList();
                if (notebooks.Count == 0)
                {
                    return stepResult.AddError("The action has no executed notebooks to report on.");
                }

                var builder = new InsightsReportBuilder();
                var results = notebooks.Select(n => builder.ExtractNotebookResults(n, false, null, 0)).ToList();
                var data = DescribeResults(results);

                var llmResult = await LlmServiceHelper.CreateServiceAsync(parameters.DbConnectionString, parameters.TenantInfo.Id, SelectedModelId);
                if (!llmResult.Success)
                {
                    return stepResult.AddError(llmResult.ErrorMessage ?? "Failed to initialize LLM service.");
                }
                stepResult.Notes += $"Using LLM: {llmResult.ModelDisplayName} ({llmResult.Mode})\n";

                var sections = new List<(string Title, string Html)>();
                var language = string.IsNullOrWhiteSpace(Language) ? "English" : Language;
                var instructions = new List<SectionInstruction>
                {
                    new SectionInstruction
                    {
                        Title = "Executive Summary",
                        Instruction = string.IsNullOrWhiteSpace(BaseInstructions)
                            ? "Summarise the most important findings of these results for management."
                            : BaseInstructions
                    }
                };
                instructions.AddRange(ExtraSectionInstructions ?? Array.Empty<SectionInstruction>());
                foreach (var instruction in instructions)
                {
                    var response = await llmResult.Service.SendAsync(new LLMRequest
                    {
                        ModelId = llmResult.DefaultModelId,
                        Messages = new List<LLMMessage>
                        {
                            new LLMMessage
                            {
                                Role = LLMMessageRole.System,
                                Content = $"You are a process mining analyst writing one section of a report. Write in {language}, in Markdown, "
                                    + "using only the figures of the analysis results you are given."
                            },
                            new LLMMessage { Role = LLMMessageRole.User, Content = $"Section: {instruction.Title}\nInstruction: {instruction.Instruction}\n\nAnalysis results:\n{data}" }
                        }
                    }, CancellationToken.None);
                    sections.Add((instruction.Title, Markdig.Markdown.ToHtml(response?.Content ?? string.Empty)));
                }
                stepResult.Notes += $"Wrote {sections.Count} section(s) from {results.Count} notebook(s).\n";

                var html = BuildHtml(sections, results);
                var reportPath = $@"Reports\AIReport\{valdetorActionData.ActionId}\AI_Report_{DateTime.UtcNow:yyyy-MM-dd_HHmmss}.html";
                ValdetorStorageHelper.GetTenantStorage().SaveBytes(parameters.TenantInfo.Name, reportPath, Encoding.UTF8.GetBytes(html));
                stepResult.Notes += $"Saved report to: {reportPath}\n";

                var recipients = IActionStepEmail.GetEmailsFromUserIds(valdetorActionData.UserList, EmailUserIds);
                if (recipients.Count > 0)
                {
                    if (await ValdetorEmailHelper.IsEmailServiceDisabled(parameters.TenantInfo.Id))
                    {
                        return stepResult.AddError("Email service is disabled.");
                    }

                    var response = await ValdetorEmailHelper.SendEmail(Subject, html, recipients, new List<EmailAttachment>(), parameters.TenantInfo.Id);
                    if (!response.Success)
                    {
                        return stepResult.AddError(response.ErrorMessage);
                    }
                    stepResult.Notes += $"Email sent to {recipients.Count} recipient(s).\n";
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[AIAutoReport] Fatal error during report generation");
                return stepResult.AddError("Fatal error: " + ex.Message);
            }

            stepResult.ExecuteFinished();
            return stepResult;
        }

        /// <summary>
        /// The figures the model writes from: per notebook, each calculator block's value or its
        /// first table rows (up to 20).
        /// </summary>
        private static string DescribeResults(List<InsightsNotebookResult> results)
        {
            var sb = new StringBuilder();
            foreach (var notebook in results)
            {
                sb.AppendLine($"Notebook: {notebook.Name}");
                foreach (var block in notebook.BlockResults)
                {
                    sb.Append($"- {block.Title}: ");
                    if (!block.Success)
                    {
                        sb.AppendLine($"failed ({block.ErrorMessage})");
                    }
                    else if (block.SingleValue != null)
                    {
                        sb.AppendLine(Convert.ToString(block.SingleValue, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.AppendLine($"{block.FirstTableRowCount ?? 0} rows");
                        foreach (var row in (block.TableRows ?? new List<Dictionary<string, object>>()).Take(20))
                        {
                            sb.AppendLine("  " + string.Join("; ", row.Select(c => $"{c.Key}={c.Value}")));
                        }
                    }
                }
            }
            return sb.ToString();
        }

        private string BuildHtml(List<(string Title, string Html)> sections, List<InsightsNotebookResult> results)
        {
            string Encode(string text) => System.Web.HttpUtility.HtmlEncode(text);
            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html><html><head><meta charset=\"UTF-8\"><style>body { font-family: Arial, sans-serif; color: #333; } td, th { border: 1px solid #ddd; padding: 4px 8px; }</style></head><body>");
            sb.AppendLine($"<h1>{Encode(Subject)}</h1>");
            if (!string.IsNullOrWhiteSpace(Body))
            {
                sb.AppendLine($"<p>{Encode(Body)}</p>");
            }

            if (!HideTableOfContents)
            {
                sb.AppendLine("<h2>Contents</h2><ol>");
                for (var i = 0; i < sections.Count; i++)
                {
                    sb.AppendLine($"<li><a href=\"#section-{i + 1}\">{Encode(sections[i].Title)}</a></li>");
                }
                sb.AppendLine("</ol>");
            }

            for (var i = 0; i < sections.Count; i++)
            {
                sb.AppendLine($"<h2 id=\"section-{i + 1}\">{Encode(sections[i].Title)}</h2>");
                sb.AppendLine(sections[i].Html);
            }

            if (!HideNotebookSections)
            {
                sb.AppendLine("<h2>Analysis Details</h2>");
                foreach (var notebook in results)
                {
                    sb.AppendLine($"<h3>{Encode(notebook.Name)}</h3><table>");
                    foreach (var block in notebook.BlockResults)
                    {
                        var value = !block.Success ? block.ErrorMessage
                            : block.SingleValue != null ? Convert.ToString(block.SingleValue, System.Globalization.CultureInfo.InvariantCulture)
                            : $"{block.FirstTableRowCount ?? 0} rows";
                        sb.AppendLine($"<tr><td>{Encode(block.Title)}</td><td>{Encode(value)}</td></tr>");
                    }
                    sb.AppendLine("</table>");
                }
            }

            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        public override void LoadSettings(string jsonText)
        {
            var model = JsonConvert.DeserializeObject<ActionStepAIAutoReport>(jsonText);
            if (model != null)
            {
                Subject = model.Subject;
                Body = model.Body;
                Language = model.Language;
                SelectedModelId = model.SelectedModelId;
                BaseInstructions = model.BaseInstructions;
                ExtraSectionInstructions = model.ExtraSectionInstructions;
                EmailUserIds = model.EmailUserIds;
                HideNotebookSections = model.HideNotebookSections;
                HideTableOfContents = model.HideTableOfContents;
                Description = model.Description;
            }
        }

        public override string SaveSettings()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string GetActionStepTypeName()
        {
            return "ActionStepAIAutoReport";
        }

        public override Type GetActionStepType()
        {
            return typeof(ActionStepAIAutoReport);
        }
    }
}
