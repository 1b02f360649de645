/*
 * Checks how cases start against an allowed list in ColumnValues. A FilterStartsWith on the
 * activity column selects the cases that are flagged in the Boolean case column named RuleName and
 * linked to one conformance issue. For every activity in the case view that is absent from the
 * allowed list, it also records an edge info entry from the start to that activity, carrying the
 * rule's severity. IsAlreadyCalculated always returns false, so each run re-applies the rule on
 * top of earlier results.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
	public class OperatorConformanceShouldStartWith : IEnrichmentOperator
	{
		public string RuleName { get; set; } = "Wrong start";

		public string[] ColumnValues { get; set; } = null;

		public SeverityEnum Severity { get; set; } = SeverityEnum.Medium;

		[JsonIgnore]
		public string OperatorName => GetType().Name;

		public OperatorConformanceShouldStartWith()
		{
		}

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			if (ColumnValues == null)
			{
				return log;
			}

			var filter = new FilterStartsWith();
			filter.ColumnName = log.EventTable.ActivityColumnName;
			filter.ColumnValues = ColumnValues;
			// The filter is only configured here; it runs after the column, the issue and the edge
			// info are in place.
			filter.RemoveFilter = true;

			if (!log.CaseTable.HasColumn(RuleName))
			{
				// A newly added column is filled with false for every case; an existing column
				// keeps its values from earlier runs.
				log.CaseTable.AddColumnLater(RuleName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, RuleName, DisplayFormatEnum.TrueFalse);
				foreach (var caseRow in log.CaseView.Rows)
				{
					caseRow.SetValue(RuleName, false);
				}
			}
			// RuleName serves as both parts of the key and as both the rule and group name on the
			// issue.
			var key = SuperConformanceIssue.GenerateKey(RuleName, RuleName);
			var conformanceIssue = log.ConformanceIssueList.GetByKey(key);
			if (conformanceIssue == null)
			{
				conformanceIssue = new SuperConformanceIssue()
				{
					Source = ConformanceIssueSourceEnum.Rule,
					Severity = Severity,
					RuleName = RuleName,
					RuleGroupName = RuleName
				};
				conformanceIssue = log.ConformanceIssueList.Add(conformanceIssue);
			}
			var activityNames = log.CaseView.GetAllActivities(false);
			// Contains does exact string matching, so with ColumnValues ["Open"] and activities
			// Open, Close and Review, edge info is touched only for Close and Review.
			foreach (var activity in activityNames.Where(p => !ColumnValues.Contains(p)))
			{
				var edgeInfo = log.EdgeInfoList.FindEdgeInfo(null, activity);
				// An existing entry keeps its other fields and only passes through
				// UpdateRuleSeverityIfHigher; a new entry starts with first activity "Start" and
				// this rule's severity and source.
				if (edgeInfo != null)
				{
					edgeInfo.UpdateRuleSeverityIfHigher(Severity);
				}
				else
				{
					edgeInfo = new SuperEdgeInfo()
					{
						ActivityName1 = "Start",
						ActivityName2 = activity,
						ConformanceIssueSeverity = Severity,
						ConformanceSource = ConformanceIssueSourceEnum.Rule
					};
					log.EdgeInfoList.AddEdgeInfo(edgeInfo);
				}
			}

			var caseList = filter.Filter(log.CaseView);
			foreach (var caseRow in caseList.Rows)
			{
				caseRow.SetValue(RuleName, true);
				if (conformanceIssue != null)
				{
					log.AddConformanceIssue(caseRow, conformanceIssue.ConformanceIssueId);
				}
			}

			log.GenerateCaseView(false);
			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return false;
		}

		public void LoadSettingsFromText(string text)
		{
			var newSettings = JsonConvert.DeserializeObject<OperatorConformanceShouldStartWith>(text);
			if (newSettings != null)
			{
				RuleName = newSettings.RuleName;
				ColumnValues = newSettings.ColumnValues;
				Severity = newSettings.Severity;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
