/*
 * Marks cases whose last activity is not among the allowed final activities, using one boolean
 * rule column, one conformance issue and severities on edges into a pseudo end node. Execute
 * prepares the column and the issue, then marks an edge to EndValue for each activity in the case
 * view that is not allowed to end a case. It then runs an ends-with filter on the log's activity
 * column and flags every case that filter returns. The case view is rebuilt after the flags are
 * set, and settings round-trip as JSON of this same type.
 */
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using Serilog;


namespace valdetor.Engine.Enrichment
{
    public class OperatorConformanceShouldEndWith: IEnrichmentOperator
    {

        public string RuleName { get; set; } = "Wrong end";

        public SeverityEnum Severity { get; set; } = SeverityEnum.High;

        /// <summary>
        /// Activity names allowed as a case's last activity; when null, Execute returns the log
        /// unchanged.
        /// </summary>
        public string[] ColumnValues { get; set; }

        /// <summary>
        /// Used as the second activity of every edge this operator writes, standing for the end of
        /// a case.
        /// </summary>
        private const string EndValue = "End";


        [JsonIgnore()]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (ColumnValues == null)
            {
                return log;
            }

            FilterEndsWith filter = new FilterEndsWith();
            filter.ColumnName = log.EventTable.ActivityColumnName;
            filter.ColumnValues = ColumnValues;
            // With RemoveFilter set, the rows the filter returns are taken as the cases to flag.
            filter.RemoveFilter = true;

            if (log.CaseTable.HasColumn(RuleName) == false)
            {
                // A new column starts false for every current case; an existing column keeps its
                // earlier values and is only set to true below.
                log.CaseTable.AddColumnLater(RuleName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, RuleName, DisplayFormatEnum.YesNo);
                foreach (var c in log.CaseView.Rows)
                {
                    c.SetValue(RuleName, false);
                }
            }

            // The key uses RuleName for both parts, matching the issue created below, whose group
            // name is also RuleName.
            var issue = log.ConformanceIssueList.GetByKey(SuperConformanceIssue.GenerateKey(RuleName, RuleName));
            if (issue == null)
            {
                issue = new SuperConformanceIssue();
                issue.Source = ConformanceIssueSourceEnum.Rule;
                issue.Severity = this.Severity;
                issue.RuleName = RuleName;
                issue.RuleGroupName = RuleName;
                issue = log.ConformanceIssueList.Add(issue);
            }

            // Every disallowed activity is marked, whether or not a case actually ends with it;
            // with activities A, B, C and ColumnValues ["C"], the edges A→End and B→End get the
            // severity.
            var matchingActivities = log.CaseView.GetAllActivities(false).Where(p => ColumnValues.Contains(p) == false);
            foreach (var activity in matchingActivities)
            {
                var info = log.EdgeInfoList.FindEdgeInfo(activity, EndValue);
                if (info != null)
                {
                    // An existing edge keeps the higher of its severity and this one; a new record
                    // gets this severity and the rule source directly.
                    info.UpdateRuleSeverityIfHigher(this.Severity);
                }
                else
                {
                    SuperEdgeInfo record = new SuperEdgeInfo();
                    record.ActivityName1 = activity;
                    record.ActivityName2 = EndValue;
                    record.ConformanceIssueSeverity = this.Severity;
                    record.ConformanceSource = ConformanceIssueSourceEnum.Rule;
                    log.EdgeInfoList.AddEdgeInfo(record);
                }
            }

            SuperCaseView result = filter.Filter(log.CaseView);
            foreach (var c in result.Rows)
            {
                c.SetValue(RuleName, true);
                if (issue != null)
                {
                    log.AddConformanceIssue(c, issue.ConformanceIssueId);
                }
            }

            // Rebuilt once, after the edges and case flags are all set.
            log.GenerateCaseView(false);

            return (log);
        }


        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }


        public void LoadSettingsFromText(string text)
        {
            // Settings are read as OperatorConformanceShouldEndWith, and only RuleName,
            // ColumnValues and Severity are copied.
            var settings = JsonConvert.DeserializeObject<OperatorConformanceShouldEndWith>(text);
            if (settings != null)
            {
                this.RuleName = settings.RuleName;
                this.ColumnValues = settings.ColumnValues;
                this.Severity = settings.Severity;
            }
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

    }
}
