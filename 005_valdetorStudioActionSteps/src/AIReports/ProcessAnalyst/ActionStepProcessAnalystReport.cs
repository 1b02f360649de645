/*
 * Builds a process analyst report for one dataset and optionally emails it. Execute checks its
 * settings and the execution parameters, then loads the dataset's event log. If an earlier AI
 * insights investigation exists, its sections are reused. A language-model-backed generator
 * produces HTML and, when possible, a PDF. A PDF is saved to tenant storage under the action's
 * project, and the report is mailed to the selected users. Any failure outside the email step ends
 * with an error on the result, while email failures are only noted. LoadSettings and SaveSettings
 * round-trip the four settings as JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.Email;
using valdetor.Email.Models;
using valdetor.SolutionIO;
using valdetor.Studio.ActionSteps.Insights;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Helpers;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst
{
	public class ActionStepProcessAnalystReport : ActionStepBase
	{
		/// <summary>
		/// Must be set before Execute runs, because Guid.Empty is rejected there.
		/// </summary>
		public Guid DatasetId { get; set; }
		/// <summary>
		/// Passed unchanged to the report generator. It defaults to "en" only when the settings
		/// JSON omits it.
		/// </summary>
		public string Language { get; set; } = "en";
		/// <summary>
		/// Selects recipients by matching these ids against the action's user list. A null or empty
		/// list skips email entirely.
		/// </summary>
		public List<Guid> EmailUserIds { get; set; }
		/// <summary>
		/// Used as the subject when not blank; otherwise a subject is built from the dataset name.
		/// </summary>
		public string EmailSubject { get; set; }

		private const string ReportNameSuffix = " - Process Analyst Report";

		/// <summary>
		/// Get full file name with date suffix for Process Analyst Report
		/// </summary>
		private static string GetReportFileName(string datasetName)
		{
			// Splits on every invalid file-name character and rejoins the pieces with underscores.
			// For example, "Q1/Orders" becomes "Q1_Orders".
			var safeName = string.Join("_", datasetName.Split(Path.GetInvalidFileNameChars()));
			// The date is in UTC, so a run shortly after local midnight can carry the previous or
			// next day's date.
			var date = DateTime.UtcNow.ToString("yyyy-MM-dd");
			return $"Process_Analyst_Report_{safeName}_{date}.pdf";
		}

		public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
		{
			var stepResult = new ActionStepExecuteResult(this);
			var overallStopwatch = Stopwatch.StartNew();

			try
			{
				if (string.IsNullOrWhiteSpace(parameterJson))
				{
					return stepResult.AddError("parameterJson is required");
				}

				// System.Text.Json is case-sensitive by default, so the JSON names must match
				// ExecutionParameters exactly. A literal "null" yields null, which the ?. check
				// below catches.
				var parameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);

				if (parameters?.DbConnectionString == null)
				{
					return stepResult.AddError("DbConnectionString is required in ExecutionParameters");
				}

				if (parameters.TenantInfo == null)
				{
					return stepResult.AddError("TenantInfo is required in ExecutionParameters");
				}

				if (DatasetId == Guid.Empty)
				{
					return stepResult.AddError("DatasetId is required");
				}

				var database = new ValdetorDatabase(parameters.DbConnectionString);
				// The action row is read only to find the project, which scopes the insights
				// lookup, the project name and the storage path.
				var actionData = database.Actions.Find(valdetorActionData.ActionId, true);
				if (actionData == null)
				{
					return stepResult.AddError($"Could not find action with ID {valdetorActionData.ActionId}");
				}
				var projectId = actionData.ProjectId;

				var dataset = database.Datasets.Get(DatasetId);
				if (dataset == null)
				{
					return stepResult.AddError($"Dataset not found: {DatasetId}");
				}

				// This fallback name also feeds the insights lookup, the file name and the email.
				// That keeps GetReportFileName from receiving null.
				var datasetName = dataset.DatasetName ?? "Unknown Dataset";
				Log.Information($"[ProcessAnalystReport] Starting report generation for dataset: {datasetName}");

				var project = database.Projects.GetById(projectId);
				var projectName = project?.Name ?? "Unknown Project";

				// An unknown tenant makes LoadEventLogAsync throw, and the outer catch turns that
				// into a "Fatal error" result.
				var eventLog = await LoadEventLogAsync(database, dataset, parameters.TenantInfo.Name);
				if (eventLog == null)
				{
					return stepResult.AddError($"Could not load event log for dataset: {DatasetId}");
				}

				stepResult.Notes += $"Loaded event log: {eventLog.CaseTable.RowCount} cases, {eventLog.EventTable.RowCount} events\n";

				// Earlier insights are found only through the "<dataset name> - AI Insights"
				// naming rule. A renamed investigation is not picked up.
				var insightsInvestigation = FindInsightsInvestigation(database, projectId, datasetName);
				List<InsightsSectionResult> existingInsights = null;

				if (insightsInvestigation != null && !string.IsNullOrEmpty(insightsInvestigation.InsightsSectionJson))
				{
					// The JSON can deserialize to null, which is why the count below falls back to
					// 0.
					existingInsights = JsonConvert.DeserializeObject<List<InsightsSectionResult>>(insightsInvestigation.InsightsSectionJson);
					stepResult.Notes += $"Found existing Insights Report with {existingInsights?.Count ?? 0} sections\n";
				}
				else
				{
					stepResult.Notes += "No existing Insights Report found - generating report from event log data only\n";
				}

				// Create LLM service using the helper
				var llmResult = await LlmServiceHelper.CreateServiceAsync(
					parameters.DbConnectionString,
					parameters.TenantInfo.Id);
				if (!llmResult.Success)
				{
					return stepResult.AddError(llmResult.ErrorMessage ?? "Failed to initialize LLM service.");
				}
				var llmService = llmResult.Service;
				Log.Information($"[ProcessAnalystReport] Using LLM model: {llmResult.ModelDisplayName} ({llmResult.Mode})");
				stepResult.Notes += $"Using LLM: {llmResult.ModelDisplayName} ({llmResult.Mode})\n";

				var reportGenerator = new ProcessAnalystReportGenerator();
				// CancellationToken.None means generation cannot be cancelled from this step.
				var reportOutput = await reportGenerator.GenerateReportAsync(
					eventLog,
					existingInsights,
					datasetName,
					projectName,
					Language,
					llmService,
					CancellationToken.None);

				// Missing HTML is fatal, but a missing PDF is not. Without a PDF, nothing is saved
				// and the email goes out without an attachment.
				if (reportOutput == null || string.IsNullOrEmpty(reportOutput.Html))
				{
					return stepResult.AddError("Failed to generate report content");
				}

				stepResult.Notes += $"Generated HTML report ({reportOutput.Html.Length} bytes)\n";

				if (reportOutput.PdfBytes != null && reportOutput.PdfBytes.Length > 0)
				{
					stepResult.Notes += $"Generated PDF ({reportOutput.PdfBytes.Length} bytes)\n";

					var reportFileName = GetReportFileName(datasetName);
					// Runs for the same dataset on one UTC day produce the same path, for example
					// Reports\ProcessAnalyst\<projectId>\Process_Analyst_Report_Orders_<date>.pdf.
					var reportPath = $@"Reports\ProcessAnalyst\{projectId}\{reportFileName}";
					var tenantStorage = ValdetorStorageHelper.GetTenantStorage();
					tenantStorage.SaveBytes(parameters.TenantInfo.Name, reportPath, reportOutput.PdfBytes);

					stepResult.Notes += $"Saved PDF to: {reportPath}\n";
				}

				// Email errors are caught here so that a failed send does not turn an already
				// generated and saved report into a failed step.
				if (EmailUserIds != null && EmailUserIds.Count > 0)
				{
					try
					{
						await SendReportEmailAsync(database, datasetName, reportOutput, valdetorActionData, parameters);
						stepResult.Notes += $"Email sent to {EmailUserIds.Count} recipient(s).\n";
					}
					catch (Exception emailEx)
					{
						Log.Error(emailEx, "[ProcessAnalystReport] Failed to send email");
						stepResult.Notes += $"Failed to send email: {emailEx.Message}\n";
					}
				}

				// Timing is recorded only on the success path; early returns and the catch skip
				// it.
				overallStopwatch.Stop();
				stepResult.Notes += $"\nTotal time: {overallStopwatch.Elapsed.TotalSeconds:F1}s\n";
				Log.Information($"[ProcessAnalystReport] Completed in {overallStopwatch.ElapsedMilliseconds}ms");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "[ProcessAnalystReport] Fatal error during report generation");
				return stepResult.AddError("Fatal error: " + ex.Message);
			}

			return stepResult;
		}

		private TblInvestigation FindInsightsInvestigation(ValdetorDatabase database, Guid projectId, string datasetName)
		{
			// Must match the name under which the insights investigation was stored, including the
			// " - AI Insights" suffix.
			var investigationName = datasetName + " - AI Insights";
			return database.Investigations.FindByName(projectId, investigationName);
		}

		private async Task<SuperLog> LoadEventLogAsync(ValdetorDatabase database, TblDataset dataset, string tenantName)
		{
			var tenant = database.Tenants.GetTenantByName(tenantName);
			if (tenant == null)
			{
				throw new Exception($"Tenant not found: {tenantName}");
			}

			var eventLog = await valdetor.DatabaseRepository.DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);

			// Activity info is topped up first, and then variant info is filled from the database
			// for this dataset, before the log goes to the generator.
			eventLog.TopUpActivityInfoList();

			var variantInfoIO = new DatasetVariantInfoIO(database);
			variantInfoIO.FillVariantInfoList(eventLog.VariantInfoList, dataset.DatasetId);

			return eventLog;
		}

		private async Task SendReportEmailAsync(
			ValdetorDatabase database,
			string datasetName,
			ProcessAnalystReportOutput reportOutput,
			ValdetorActionData valdetorActionData,
			ExecutionParameters parameters)
		{
			if (EmailUserIds == null || EmailUserIds.Count == 0)
			{
				return;
			}

			// A disabled email service returns without throwing, so Execute does not record a
			// failure.
			var disableEmail = await ValdetorEmailHelper.IsEmailServiceDisabled(parameters.TenantInfo.Id);
			if (disableEmail)
			{
				Log.Warning("[ProcessAnalystReport] Email service is disabled for tenant");
				return;
			}

			var recipients = new List<string>();

			// Recipients are the users in the action data whose id is selected and whose email is
			// not blank. Selected ids with no matching user are dropped silently.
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
				Log.Warning("[ProcessAnalystReport] No valid email recipients found");
				return;
			}

			var emailSubject = !string.IsNullOrWhiteSpace(EmailSubject)
				? EmailSubject
				: $"Process Analyst Report - {datasetName}";

			var attachments = new List<EmailAttachment>();

			// Repeats the naming from GetReportFileName, so the attachment name matches the stored
			// file name.
			var safeName = string.Join("_", datasetName.Split(Path.GetInvalidFileNameChars()));
			var date = DateTime.UtcNow.ToString("yyyy-MM-dd");

			if (reportOutput.PdfBytes != null && reportOutput.PdfBytes.Length > 0)
			{
				var pdfFileName = $"Process_Analyst_Report_{safeName}_{date}.pdf";
				attachments.Add(new EmailAttachment
				{
					Filename = pdfFileName,
					Data = reportOutput.PdfBytes
				});
				Log.Information($"[ProcessAnalystReport] Created PDF attachment: {pdfFileName} ({reportOutput.PdfBytes.Length} bytes)");
			}

			// The dataset name is HTML-encoded before insertion. CSS braces are doubled because
			// this is an interpolated string.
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
        <h1>Process Analyst Report - {System.Web.HttpUtility.HtmlEncode(datasetName)}</h1>
        <p>Your Process Analyst Report has been generated and is attached to this email.</p>
        <p>This report contains prioritized improvement recommendations with quantified business impact.</p>
        <div class=""footer"">
            <p>Generated by valdetor Process Analytics</p>
            <p>Report Date: {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p>
        </div>
    </div>
</body>
</html>";

			Log.Information($"[ProcessAnalystReport] Sending email to {recipients.Count} recipients: {string.Join(", ", recipients)}");

			var response = await ValdetorEmailHelper.SendEmail(
				emailSubject,
				emailBody,
				recipients,
				attachments,
				parameters.TenantInfo.Id);

			// The failure is raised as an exception so that Execute's email catch records the
			// message.
			if (!response.Success)
			{
				throw new Exception(response.ErrorMessage ?? "Email sending failed");
			}

			Log.Information($"[ProcessAnalystReport] Email sent successfully with {attachments.Count} attachment(s)");
		}

		public override Type GetActionStepType()
		{
			return typeof(ActionStepProcessAnalystReport);
		}

		public override string GetActionStepTypeName()
		{
			return "ActionStepProcessAnalystReport";
		}

		public override void LoadSettings(string jsonText)
		{
			// Deserializes into a fresh instance, so an omitted Language keeps "en". An explicit
			// null overwrites it with null.
			var settings = JsonConvert.DeserializeObject<ActionStepProcessAnalystReport>(jsonText);
			if (settings != null)
			{
				DatasetId = settings.DatasetId;
				Language = settings.Language;
				EmailUserIds = settings.EmailUserIds;
				EmailSubject = settings.EmailSubject;
			}
		}

		public override string SaveSettings()
		{
			// Only these four settings are written, under the same names that LoadSettings reads
			// back.
			var data = new
			{
				DatasetId,
				Language,
				EmailUserIds,
				EmailSubject
			};

			return JsonConvert.SerializeObject(data);
		}
	}
}
