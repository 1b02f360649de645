using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Email;
using valdetor.Email.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Studio.ActionSteps.AIReports.Grc
{
	/// <summary>
	/// Action step that loads a dataset's enriched event log, analyses its Boolean control columns
	/// (GrcControlAnalyzer), writes the GRC HTML report (and, with IncludeCaseList, the Excel list of
	/// case violations) to tenant storage and can email them. Summary, category analyses, drift and
	/// recommendations are worked out from the control results.
	/// </summary>
	public class ActionStepGrcReport : ActionStepBase
	{
		public Guid DatasetId { get; set; }
		public string Language { get; set; } = "en";
		public bool IncludeCaseList { get; set; }
		public List<Guid> EmailUserIds { get; set; }
		public string EmailSubject { get; set; }

		public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
		{
			var stepResult = new ActionStepExecuteResult(this);
			var stopwatch = Stopwatch.StartNew();

			try
			{
				if (string.IsNullOrWhiteSpace(parameterJson))
				{
					return stepResult.AddError("parameterJson is required");
				}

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

				var datasetName = dataset.DatasetName ?? "Unknown Dataset";
				var projectName = database.Projects.GetById(projectId)?.Name ?? "Unknown Project";

				var tenant = database.Tenants.GetTenantByName(parameters.TenantInfo.Name)
					?? throw new Exception($"Tenant not found: {parameters.TenantInfo.Name}");
				var eventLog = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
				stepResult.Notes += $"Loaded event log: {eventLog.CaseTable.RowCount} cases, {eventLog.EventTable.RowCount} events\n";

				var analyzer = new GrcControlAnalyzer();
				var controls = analyzer.AnalyzeControls(eventLog);
				if (controls.Count == 0)
				{
					return stepResult.AddError("No control columns found in the dataset. Run the GRC rules enrichment first.");
				}

				var violations = analyzer.GetAllCaseViolations(eventLog, controls);
				var summary = BuildSummary(controls);
				var html = new GrcHtmlGenerator().GenerateHtml(
					datasetName,
					projectName,
					controls,
					summary,
					BuildExecutiveSummary(controls, summary, eventLog.CaseTable.RowCount),
					BuildRecommendations(controls),
					BuildCategoryAnalyses(controls),
					BuildDriftAnalysis(eventLog, controls),
					ConsolidateViolations(violations));
				stepResult.Notes += $"{summary.ControlsWithViolations} of {summary.TotalControls} controls with violations, {summary.TotalViolations} violations, risk level {summary.RiskLevel}\n";

				var baseName = GetReportBaseName(datasetName);
				var tenantStorage = ValdetorStorageHelper.GetTenantStorage();
				var htmlBytes = Encoding.UTF8.GetBytes(html);
				var htmlPath = $@"Reports\Grc\{projectId}\{baseName}.html";
				tenantStorage.SaveBytes(parameters.TenantInfo.Name, htmlPath, htmlBytes);
				stepResult.Notes += $"Saved report to: {htmlPath}\n";

				var attachments = new List<EmailAttachment> { new EmailAttachment { Filename = baseName + ".html", Data = htmlBytes } };
				if (IncludeCaseList)
				{
					var excelBytes = new GrcExcelExporter().GenerateExcel(violations, summary, datasetName);
					var excelPath = $@"Reports\Grc\{projectId}\{baseName}_Violations.xlsx";
					tenantStorage.SaveBytes(parameters.TenantInfo.Name, excelPath, excelBytes);
					attachments.Add(new EmailAttachment { Filename = baseName + "_Violations.xlsx", Data = excelBytes });
					stepResult.Notes += $"Saved case violation list ({violations.Count} violations) to: {excelPath}\n";
				}

				// As in the other report steps, a mail problem is noted and does not fail a stored report.
				if (EmailUserIds != null && EmailUserIds.Count > 0)
				{
					try
					{
						await SendReportEmailAsync(datasetName, summary, attachments, valdetorActionData, parameters);
						stepResult.Notes += $"Email sent to {EmailUserIds.Count} recipient(s).\n";
					}
					catch (Exception emailEx)
					{
						Log.Error(emailEx, "[GrcReport] Failed to send email");
						stepResult.Notes += $"Failed to send email: {emailEx.Message}\n";
					}
				}

				stopwatch.Stop();
				stepResult.Notes += $"\nTotal time: {stopwatch.Elapsed.TotalSeconds:F1}s\n";
			}
			catch (Exception ex)
			{
				Log.Error(ex, "[GrcReport] Fatal error during report generation");
				return stepResult.AddError("Fatal error: " + ex.Message);
			}

			return stepResult;
		}

		private static string GetReportBaseName(string datasetName)
		{
			var safeName = string.Join("_", datasetName.Split(Path.GetInvalidFileNameChars()));
			return $"GRC_Report_{safeName}_{DateTime.UtcNow:yyyy-MM-dd}";
		}

		/// <summary>
		/// The risk level follows the most severe control, with the bands of GrcControlResult.Severity.
		/// </summary>
		private static GrcReportSummary BuildSummary(List<GrcControlResult> controls)
		{
			var worst = controls.Max(c => c.Severity);
			return new GrcReportSummary
			{
				TotalControls = controls.Count,
				ControlsWithViolations = controls.Count(c => c.ViolationCount > 0),
				TotalViolations = controls.Sum(c => c.ViolationCount),
				OverallComplianceRate = controls.Average(c => c.ComplianceRate) / 100,
				RiskLevel = worst switch
				{
					GrcSeverity.Critical => "Critical",
					GrcSeverity.High => "High",
					GrcSeverity.Medium => "Medium",
					_ => "Low"
				},
				ViolationsByCategory = controls.GroupBy(c => c.Category).ToDictionary(g => g.Key, g => g.Sum(c => c.ViolationCount))
			};
		}

		private static string BuildExecutiveSummary(List<GrcControlResult> controls, GrcReportSummary summary, int caseCount)
		{
			var text = $"{summary.TotalControls} controls were checked on {caseCount} cases. {summary.ControlsWithViolations} of them show violations, "
				+ $"{summary.TotalViolations} in all; the average compliance is {summary.OverallComplianceRate:P0} and the risk level is {summary.RiskLevel}.";
			var top = controls.Where(c => c.ViolationCount > 0).OrderByDescending(c => c.ViolationPercentage).FirstOrDefault();
			if (top != null)
			{
				text += $" The most violated control is {top.ControlName}, broken in {top.ViolationCount} cases ({top.ViolationPercentage:F1}%).";
			}
			return text;
		}

		private static List<string> BuildRecommendations(List<GrcControlResult> controls)
		{
			return controls.Where(c => c.Severity >= GrcSeverity.Medium)
				.OrderByDescending(c => c.ViolationPercentage)
				.Select(c => $"Remediate {c.ControlName} ({c.Severity}): {c.ViolationCount} of {c.TotalCases} cases violate it ({c.ViolationPercentage:F1}%)"
					+ (c.SampleCaseIds.Count > 0 ? $", for example {string.Join(", ", c.SampleCaseIds.Take(3))}." : "."))
				.ToList();
		}

		private static List<GrcCategoryAnalysis> BuildCategoryAnalyses(List<GrcControlResult> controls)
		{
			return controls.GroupBy(c => c.Category).OrderBy(g => g.Key).Select(g =>
			{
				var withViolations = g.Where(c => c.ViolationCount > 0).OrderByDescending(c => c.ViolationPercentage).ToList();
				var rate = g.Average(c => c.ViolationPercentage);
				return new GrcCategoryAnalysis
				{
					Category = g.Key,
					CategoryDisplayName = g.Key.ToString(),
					ControlCount = g.Count(),
					TotalViolations = g.Sum(c => c.ViolationCount),
					ViolationRate = rate,
					ControlsWithViolations = withViolations,
					RiskAssessment = withViolations.Count == 0
						? $"All {g.Count()} controls of this category are met."
						: $"{withViolations.Count} of {g.Count()} controls are violated, on average in {rate:F1}% of cases; the worst is {withViolations[0].ControlName} at {withViolations[0].ViolationPercentage:F1}%.",
					RecommendedActions = withViolations.Select(c => $"Review the {c.ViolationCount} cases that violate {c.ControlName}.").ToList()
				};
			}).ToList();
		}

		/// <summary>
		/// Cases are ordered by their start time and split into an earlier and a later half; a control
		/// whose violation rate is higher in the later half is degrading, lower improving.
		/// </summary>
		private static GrcProcessDriftAnalysis BuildDriftAnalysis(SuperLog log, List<GrcControlResult> controls)
		{
			var drift = new GrcProcessDriftAnalysis();
			var caseTable = log.CaseTable;
			if (caseTable.RowCount < 2)
			{
				drift.OverallTrend = "Stable";
				drift.DriftAssessment = "Too few cases to compare periods.";
				return drift;
			}

			var ordered = Enumerable.Range(0, caseTable.RowCount)
				.OrderBy(i => new SuperCaseRow(caseTable, i).CalcCaseStartTime())
				.ToList();
			var earlier = ordered.Take(ordered.Count / 2).ToList();
			var later = ordered.Skip(ordered.Count / 2).ToList();
			double Rate(SuperColumn column, List<int> rows) => rows.Count(i => column.GetValue(i) is bool b && b) * 100.0 / rows.Count;

			double earlierTotal = 0, laterTotal = 0;
			foreach (var control in controls)
			{
				var column = caseTable.ColumnList.FirstOrDefault(c => c.ColumnName == control.ColumnName);
				if (column == null) continue;
				var before = Rate(column, earlier);
				var after = Rate(column, later);
				earlierTotal += before;
				laterTotal += after;
				if (after > before) drift.DegradingControls.Add($"{control.ControlName} ({before:F1}% to {after:F1}%)");
				else if (after < before) drift.ImprovingControls.Add($"{control.ControlName} ({before:F1}% to {after:F1}%)");
			}

			drift.OverallTrend = laterTotal > earlierTotal ? "Degrading" : laterTotal < earlierTotal ? "Improving" : "Stable";
			drift.DriftAssessment = $"Comparing the earlier {earlier.Count} cases with the later {later.Count}: "
				+ $"{drift.DegradingControls.Count} controls are violated more often, {drift.ImprovingControls.Count} less often.";
			return drift;
		}

		private static List<GrcConsolidatedCaseViolation> ConsolidateViolations(List<GrcCaseViolation> violations)
		{
			return violations.GroupBy(v => v.CaseId).Select(g => new GrcConsolidatedCaseViolation
			{
				CaseId = g.Key,
				Violations = g.Select(v => v.ControlName).ToList(),
				CategoriesString = string.Join(", ", g.Select(v => v.Category).Distinct()),
				HighestSeverity = g.Max(v => v.Severity)
			}).OrderByDescending(c => c.HighestSeverity).ThenByDescending(c => c.Violations.Count).ToList();
		}

		private async Task SendReportEmailAsync(string datasetName, GrcReportSummary summary, List<EmailAttachment> attachments,
			ValdetorActionData valdetorActionData, ExecutionParameters parameters)
		{
			if (await ValdetorEmailHelper.IsEmailServiceDisabled(parameters.TenantInfo.Id))
			{
				Log.Warning("[GrcReport] Email service is disabled for tenant");
				return;
			}

			var recipients = valdetorActionData.UserList?
				.Where(user => !string.IsNullOrWhiteSpace(user.Email) && EmailUserIds.Contains(user.UserId))
				.Select(user => user.Email)
				.ToList() ?? new List<string>();
			if (recipients.Count == 0)
			{
				Log.Warning("[GrcReport] No valid email recipients found");
				return;
			}

			var subject = !string.IsNullOrWhiteSpace(EmailSubject) ? EmailSubject : $"GRC Compliance Report - {datasetName}";
			var body = $@"<html><body style=""font-family: Arial, sans-serif; color: #333;"">
<h1>GRC Compliance Report - {System.Web.HttpUtility.HtmlEncode(datasetName)}</h1>
<p>Risk level: <b>{summary.RiskLevel}</b>. Compliance: {summary.OverallComplianceRate:P0}. {summary.ControlsWithViolations} of {summary.TotalControls} controls with violations.</p>
<p>The full report is attached to this email.</p>
<p style=""font-size: 12px; color: #666;"">Report Date: {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p>
</body></html>";

			var response = await ValdetorEmailHelper.SendEmail(subject, body, recipients, attachments, parameters.TenantInfo.Id);
			if (!response.Success)
			{
				throw new Exception(response.ErrorMessage ?? "Email sending failed");
			}
		}

		public override Type GetActionStepType()
		{
			return typeof(ActionStepGrcReport);
		}

		public override string GetActionStepTypeName()
		{
			return "ActionStepGrcReport";
		}

		public override void LoadSettings(string jsonText)
		{
			var settings = JsonConvert.DeserializeObject<ActionStepGrcReport>(jsonText);
			if (settings != null)
			{
				DatasetId = settings.DatasetId;
				Language = settings.Language;
				IncludeCaseList = settings.IncludeCaseList;
				EmailUserIds = settings.EmailUserIds;
				EmailSubject = settings.EmailSubject;
			}
		}

		public override string SaveSettings()
		{
			return JsonConvert.SerializeObject(new { DatasetId, Language, IncludeCaseList, EmailUserIds, EmailSubject });
		}
	}
}
