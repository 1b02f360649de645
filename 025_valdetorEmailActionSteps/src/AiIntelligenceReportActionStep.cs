using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Email.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Storage;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Email.ActionSteps
{
    /// <summary>
    /// Email step that sends an AI dashboard as a report: it takes the page (index.html) of the
    /// dashboard's stored package, keeps a copy in tenant storage and mails it as an attachment to
    /// the chosen users and external addresses.
    /// </summary>
    public class AiIntelligenceReportActionStep : ActionStepBase
    {
        private const string IndexEntryName = "index.html";

        public string Subject { get; set; }
        public Guid DashboardId { get; set; }
        public List<Guid> EmailUserIds { get; set; }
        public List<string> ExternalEmails { get; set; }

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

                var database = new ValdetorDatabase(parameters.DbConnectionString);
                var dashboard = database.Dashboards.Find(DashboardId);
                if (dashboard?.DashboardPackage == null || dashboard.DashboardPackage.Length == 0)
                {
                    return stepResult.AddError($"AI dashboard not found or empty: {DashboardId}");
                }

                byte[] page;
                using (var archive = new ZipArchive(new MemoryStream(dashboard.DashboardPackage, false), ZipArchiveMode.Read))
                {
                    var entry = archive.GetEntry(IndexEntryName);
                    if (entry == null)
                    {
                        return stepResult.AddError($"The dashboard package of '{dashboard.Name}' holds no {IndexEntryName}.");
                    }
                    using var stream = entry.Open();
                    using var copy = new MemoryStream();
                    await stream.CopyToAsync(copy);
                    page = copy.ToArray();
                }

                var safeName = string.Join("_", (dashboard.Name ?? "Dashboard").Split(Path.GetInvalidFileNameChars()));
                var fileName = $"{safeName}_{DateTime.UtcNow:yyyy-MM-dd}.html";
                var reportPath = $@"Reports\AiIntelligence\{dashboard.ProjectId}\{fileName}";
                ValdetorStorageHelper.GetTenantStorage().SaveBytes(parameters.TenantInfo.Name, reportPath, page);
                stepResult.Notes += $"Saved dashboard report ({page.Length} bytes) to: {reportPath}\n";

                var recipients = IActionStepEmail.GetEmailsFromUserIds(valdetorActionData.UserList, EmailUserIds)
                    .Concat(ExternalEmails ?? new List<string>())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                if (recipients.Count == 0)
                {
                    return stepResult.AddError("No recipients with an email address.");
                }

                if (await ValdetorEmailHelper.IsEmailServiceDisabled(parameters.TenantInfo.Id))
                {
                    return stepResult.AddError("Email service is disabled.");
                }

                var name = System.Web.HttpUtility.HtmlEncode(dashboard.Name);
                var body = $"<html><body style=\"font-family: Arial, sans-serif; color: #333;\"><h1>{name}</h1>"
                    + (string.IsNullOrWhiteSpace(Description) ? "" : $"<p>{System.Web.HttpUtility.HtmlEncode(Description)}</p>")
                    + $"<p>The AI dashboard '{name}' is attached to this email; open it in a browser.</p>"
                    + $"<p style=\"font-size: 12px; color: #666;\">Report Date: {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p></body></html>";
                var attachments = new List<EmailAttachment> { new EmailAttachment { Filename = fileName, Data = page } };

                var response = await ValdetorEmailHelper.SendEmail(Subject, body, recipients, attachments, parameters.TenantInfo.Id);
                if (!response.Success)
                {
                    return stepResult.AddError(response.ErrorMessage);
                }
                stepResult.Notes += $"Email sent to {recipients.Count} recipient(s).\n";
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[AiIntelligenceReport] Failed to send the dashboard report");
                return stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            }

            stepResult.ExecuteFinished();
            return stepResult;
        }

        public override void LoadSettings(string jsonText)
        {
            var model = JsonConvert.DeserializeObject<AiIntelligenceReportActionStep>(jsonText);
            if (model != null)
            {
                Subject = model.Subject;
                DashboardId = model.DashboardId;
                EmailUserIds = model.EmailUserIds;
                ExternalEmails = model.ExternalEmails;
                Description = model.Description;
            }
        }

        public override string SaveSettings()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string GetActionStepTypeName()
        {
            return "AiIntelligenceReportActionStep";
        }

        public override Type GetActionStepType()
        {
            return typeof(AiIntelligenceReportActionStep);
        }
    }
}
