using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace valdetor.Engine.Enrichment.AutoML
{
	/// <summary>
	/// Turns an AutoMLTrainingResult into a self-contained HTML page: the full report (metrics,
	/// algorithm comparison, features, warnings and the training log) or a compact summary for a
	/// dashboard. Every text taken from the result is HTML-encoded.
	/// </summary>
	public static class AutoMLReportGenerator
	{
		public static string GenerateReport(AutoMLTrainingResult result, string datasetName = null)
		{
			ArgumentNullException.ThrowIfNull(result);
			var body = new StringBuilder();
			AppendHeader(body, "AutoML Training Report", result, datasetName);
			if (!result.Success)
			{
				body.Append("<p class=\"error\">Training failed: ").Append(Encode(result.ErrorMessage)).Append("</p>");
			}
			else
			{
				AppendMetrics(body, result);

				if (result.AlgorithmResults.Count > 0)
				{
					body.Append("<h2>Algorithm comparison</h2><table><tr><th>Algorithm</th><th>F1</th><th>Accuracy</th><th>Precision</th><th>Recall</th><th>AUC</th><th>MAE</th><th>Configurations</th><th>Time</th></tr>");
					foreach (var algorithm in result.AlgorithmResults.OrderByDescending(a => a.BestF1Score))
					{
						body.Append(algorithm.IsWinner ? "<tr class=\"winner\">" : "<tr>")
							.Append(Cell(algorithm.AlgorithmName)).Append(Cell(Percent(algorithm.BestF1Score)))
							.Append(Cell(Percent(algorithm.BestAccuracy))).Append(Cell(Percent(algorithm.BestPrecision)))
							.Append(Cell(Percent(algorithm.BestRecall))).Append(Cell(Number(algorithm.BestAUC)))
							.Append(Cell(Number(algorithm.BestMAE))).Append(Cell($"{algorithm.ConfigurationsTested} ({algorithm.ConfigurationsSkipped} skipped)"))
							.Append(Cell($"{algorithm.TrainingTime.TotalSeconds.ToString("F1", CultureInfo.InvariantCulture)} s")).Append("</tr>");
					}
					body.Append("</table>");
				}

				AppendList(body, "Numeric features", result.NumericFeaturesUsed);
				AppendList(body, "Categorical features", result.CategoricalFeaturesUsed);
			}
			AppendList(body, "Warnings", result.Warnings);
			AppendList(body, "Training log", result.TrainingLog);
			return Page("AutoML Training Report", body);
		}

		public static string GenerateSummaryReport(AutoMLTrainingResult result, string datasetName = null)
		{
			ArgumentNullException.ThrowIfNull(result);
			var body = new StringBuilder();
			AppendHeader(body, "AutoML Summary", result, datasetName);
			if (result.Success)
				AppendMetrics(body, result);
			else
				body.Append("<p class=\"error\">Training failed: ").Append(Encode(result.ErrorMessage)).Append("</p>");
			return Page("AutoML Summary", body);
		}

		/// <summary>
		/// Writes the full report and keeps its text and path on the result.
		/// </summary>
		public static void SaveReport(AutoMLTrainingResult result, string filePath, string datasetName = null)
		{
			var html = GenerateReport(result, datasetName);
			File.WriteAllText(filePath, html, Encoding.UTF8);
			result.ReportHtml = html;
			result.ReportFilePath = filePath;
		}

		public static void SaveSummaryReport(AutoMLTrainingResult result, string filePath, string datasetName = null)
		{
			var html = GenerateSummaryReport(result, datasetName);
			File.WriteAllText(filePath, html, Encoding.UTF8);
			result.ReportHtml = html;
			result.ReportFilePath = filePath;
		}

		/// <summary>
		/// prefix_target_yyyyMMdd_HHmmss.html, the target activity with spaces and the characters a
		/// file name cannot hold on any system replaced by '_'.
		/// </summary>
		public static string GetDefaultFilename(AutoMLTrainingResult result, string prefix)
		{
			var parts = new List<string> { prefix };
			if (!string.IsNullOrWhiteSpace(result.TargetActivity))
			{
				var invalid = Path.GetInvalidFileNameChars().Concat(" <>:\"/\\|?*").ToHashSet();
				parts.Add(new string(result.TargetActivity.Select(c => invalid.Contains(c) ? '_' : c).ToArray()));
			}
			var time = result.TrainingTimestamp == default ? DateTime.Now : result.TrainingTimestamp;
			parts.Add(time.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
			return string.Join("_", parts) + ".html";
		}

		private static void AppendHeader(StringBuilder body, string title, AutoMLTrainingResult result, string datasetName)
		{
			body.Append("<h1>").Append(Encode(title));
			if (!string.IsNullOrEmpty(datasetName))
				body.Append(" - ").Append(Encode(datasetName));
			body.Append("</h1><p>Target activity: <b>").Append(Encode(result.TargetActivity)).Append("</b>");
			if (result.TrainingTimestamp != default)
				body.Append(" &middot; trained ").Append(result.TrainingTimestamp.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
			body.Append("</p>");
		}

		private static void AppendMetrics(StringBuilder body, AutoMLTrainingResult result)
		{
			body.Append("<table>")
				.Append(Row("Best algorithm", result.BestAlgorithmName))
				.Append(Row("Best window", $"{result.BestInSampleMonths} mo / {result.BestOutOfSampleMonths} mo"))
				.Append(Row("F1", Percent(result.ClassificationF1)))
				.Append(Row("Accuracy", Percent(result.ClassificationAccuracy)))
				.Append(Row("Precision", Percent(result.ClassificationPrecision)))
				.Append(Row("Recall", Percent(result.ClassificationRecall)))
				.Append(Row("AUC", Number(result.ClassificationAUC)))
				.Append(Row("MAE (seconds)", Number(result.RegressionMAE)))
				.Append(Row("RMSE (seconds)", Number(result.RegressionRMSE)))
				.Append(Row("R-squared", Number(result.RegressionRSquared)))
				.Append(Row("Cases", $"{result.TotalCases} ({result.PositiveCasesUsed} positive, {result.NegativeCasesUsed} negative)"))
				.Append(Row("Configurations tested", $"{result.TotalConfigurationsTested} ({result.ConfigurationsSkipped} skipped)"))
				.Append(Row("Training time", $"{result.TotalTrainingTime.TotalMinutes.ToString("F1", CultureInfo.InvariantCulture)} minutes"))
				.Append("</table>");
		}

		private static void AppendList(StringBuilder body, string title, IReadOnlyCollection<string> items)
		{
			if (items == null || items.Count == 0)
				return;
			body.Append("<h2>").Append(Encode(title)).Append("</h2><ul>");
			foreach (var item in items)
				body.Append("<li>").Append(Encode(item)).Append("</li>");
			body.Append("</ul>");
		}

		private static string Page(string title, StringBuilder body)
			=> "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + Encode(title) + "</title>"
				+ "<style>body{font-family:sans-serif;margin:2em}table{border-collapse:collapse}td,th{border:1px solid #ccc;padding:4px 8px}"
				+ ".winner{font-weight:bold;background:#eef7ee}.error{color:#b00}</style></head><body>"
				+ body + "</body></html>";

		private static string Row(string name, string value) => "<tr><th>" + Encode(name) + "</th>" + Cell(value) + "</tr>";

		private static string Cell(string value) => "<td>" + Encode(value) + "</td>";

		private static string Percent(double value) => value.ToString("P1", CultureInfo.InvariantCulture);

		private static string Number(double value) => value.ToString("F3", CultureInfo.InvariantCulture);

		private static string Encode(string text) => WebUtility.HtmlEncode(text ?? string.Empty);
	}
}
