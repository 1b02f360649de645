/*
 * Flags cases against a rule group of listed activities, with one Boolean case column per activity
 * plus a shared group column. Cases returned by a filter on the activity column get the activity
 * column and the group column set true. Each flagged case is also linked to a conformance issue
 * that is looked up by key, so a rerun can reuse it instead of creating a new one. Because
 * IsAlreadyCalculated always returns false, the operator runs every time, and existing columns
 * keep their earlier values.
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
	public class OperatorConformanceShouldExist : IEnrichmentOperator
	{
		public string RuleGroupName { get; set; } = "No activity ";

		public string[] ActivityNames { get; set; } = null;

		public SeverityEnum Severity { get; set; } = SeverityEnum.Medium;

		[JsonIgnore]
		public string OperatorName => GetType().Name;

		public OperatorConformanceShouldExist()
		{
		}

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			if (ActivityNames == null)
			{
				return log;
			}

			// A newly added column is filled with false for every case, so cases the filter never
			// returns read false rather than empty; a column that already exists is left as it is.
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
				// For example, the default group name with activity "Pay" gives the column "No
				// activity : Pay", including the trailing space of the default.
				var columnName = RuleGroupName + ": " + activity;
				if (!log.CaseTable.HasColumn(columnName))
				{
					log.CaseTable.AddColumnLater(columnName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, columnName, DisplayFormatEnum.TrueFalse);
					foreach (var caseRow in log.CaseView.Rows)
					{
						caseRow.SetValue(columnName, false);
					}
				}

				// An issue found under this key is reused; only when none is found is a new one
				// created, and the instance returned by Add is the one kept.
				var key = SuperConformanceIssue.GenerateKey(columnName, RuleGroupName);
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
				// Setting RemoveFilter is the only filter setting that differs from the
				// should-not-exist operator.
				filter.RemoveFilter = true;

				var caseList = filter.Filter(log.CaseView);
				foreach (var caseRow in caseList.Rows)
				{
					caseRow.SetValue(columnName, true);
					caseRow.SetValue(RuleGroupName, true);
					if (conformanceIssue != null)
					{
						log.AddConformanceIssue(caseRow, conformanceIssue.ConformanceIssueId);
					}
				}
			}

			// The case view is regenerated once, after all columns and issue links are written.
			log.GenerateCaseView(false);
			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return false;
		}

		public void LoadSettingsFromText(string text)
		{
			var newSettings = JsonConvert.DeserializeObject<OperatorConformanceShouldExist>(text);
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
