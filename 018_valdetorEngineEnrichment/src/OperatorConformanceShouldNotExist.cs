/*
 * Flags cases for each listed activity. Cases returned by an equality filter on the activity
 * column get their per-activity Boolean column and the shared group column set true, and are
 * linked to a conformance issue with the configured severity. Each listed activity's entry in the
 * log's activity info list is also created if needed, marked as rule-sourced, and passed this
 * severity. Columns start as false only when first added, and IsAlreadyCalculated always returns
 * false, so every run re-applies the rule on top of earlier results.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.Enrichment
{
	public class OperatorConformanceShouldNotExist : IEnrichmentOperator
	{
		public string RuleGroupName { get; set; } = "Activity performed ";

		public string[] ActivityNames { get; set; } = null;

		public SeverityEnum Severity { get; set; } = SeverityEnum.High;

		[JsonIgnore]
		public string OperatorName => GetType().Name;

		public OperatorConformanceShouldNotExist()
		{
		}

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			if (ActivityNames == null)
			{
				return log;
			}

			// A newly added column is filled with false for every case, so cases the filter does
			// not return read false rather than empty; existing columns keep their values.
			if (!log.CaseTable.HasColumn(RuleGroupName))
			{
				log.CaseTable.AddColumnLater(RuleGroupName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, RuleGroupName, DisplayFormatEnum.TrueFalse);
				foreach (var caseRow in log.CaseView.Rows)
				{
					caseRow.SetValue(RuleGroupName, false);
				}
			}
			foreach (var activity in ActivityNames)
			{
				var columnName = RuleGroupName + ": " + activity;
				if (!log.CaseTable.HasColumn(columnName))
				{
					log.CaseTable.AddColumnLater(columnName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, columnName, DisplayFormatEnum.TrueFalse);
					foreach (var caseRow in log.CaseView.Rows)
					{
						caseRow.SetValue(columnName, false);
					}
				}

				var key = SuperConformanceIssue.GenerateKey(columnName, RuleGroupName);
				// An issue found under the key is reused, so reruns link cases to the same issue;
				// otherwise the stored instance returned by Add is used.
				var conformanceIssue = log.ConformanceIssueList.GetByKey(key);
				if (conformanceIssue == null)
				{
					conformanceIssue = new SuperConformanceIssue()
					{
						RuleGroupName = RuleGroupName,
						RuleName = columnName,
						Severity = Severity,
						Source = ConformanceIssueSourceEnum.Rule
					};
					conformanceIssue = log.ConformanceIssueList.Add(conformanceIssue);
				}

				var filter = new FilterAttribute();
				filter.ColumnName = log.EventTable.ActivityColumnName;
				filter.CompareMethod = FilterAndCalculator.Filter.CompareMethodEnum.Equal;
				filter.CompareValue = activity;

				var caseList = filter.Filter(log.CaseView);
				// Each returned case is flagged both per activity and in the group, so the group
				// column becomes true if any listed activity matched the case.
				foreach (var caseRow in caseList.Rows)
				{
					caseRow.SetValue(columnName, true);
					caseRow.SetValue(RuleGroupName, true);
					if (conformanceIssue != null)
					{
						log.AddConformanceIssue(caseRow, conformanceIssue.ConformanceIssueId);
					}
				}

				// add the information to the activity Information.
				var info = log.ActivityInfoList.FindInfo(activity);
				if (info == null)
				{
					info = new SuperActivityInfo() { ActivityName = activity };
					// A missing activity entry is created with just its name before the source and
					// severity are applied.
					log.ActivityInfoList.AddInfo(info);
				}
				info.ConformanceSource = ConformanceIssueSourceEnum.Rule;
				// The source is overwritten outright, while the severity goes through
				// UpdateRuleSeverityIfHigher rather than direct assignment.
				info.UpdateRuleSeverityIfHigher(Severity);
			}

			// Regenerating the case view comes last, after all flags, issue links and activity
			// info are written.
			log.GenerateCaseView(false);
			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return false;
		}

		public void LoadSettingsFromText(string text)
		{
			var newSettings = JsonConvert.DeserializeObject<OperatorConformanceShouldNotExist>(text);
			if (newSettings != null)
			{
				RuleGroupName = newSettings.RuleGroupName;
				ActivityNames = newSettings.ActivityNames;
				Severity = newSettings.Severity;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
