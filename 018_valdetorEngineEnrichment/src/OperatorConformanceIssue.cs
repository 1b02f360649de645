/*
 * Marks cases that match a user-defined filter list as breaking one named rule, recording this in
 * a rule column, a group column and a conformance issue. Execute creates whichever of the two
 * boolean columns are named and missing, defaults them to false, and finds the issue by rule and
 * group name or registers a new one. It then runs FilterList over the case view and sets the
 * columns to true for each returned case. FilterList is not serialized directly:
 * SaveSettingsToString copies its settings into FilterListSettings, and LoadSettingsFromText
 * rebuilds FilterList from that text, so the two methods work as a pair.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using Serilog;


namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Conformance OperatorConformanceIssue
    /// </summary>

    public class OperatorConformanceIssue : IEnrichmentOperator
    {
        public string RuleName { get; set; }

        public string RuleGroupName { get; set; }

        /// <summary>
        /// Excluded from JSON; the FilterListSettings string is its persisted form.
        /// </summary>
        [JsonIgnore()]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public string FilterListSettings { get; set; }

        public SeverityEnum Severity { get; set; } = SeverityEnum.High;

        /// <summary>
        /// Copied only onto a newly created issue; an issue already in the log keeps its own flag.
        /// </summary>
        public bool ControlFlowIssue { get; set; }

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
            // A null RuleName skips its column entirely, and the same holds for RuleGroupName
            // below; when both are null, matching cases get no column values at all.
            if (RuleName != null)
            {
                if (log.CaseTable.HasColumn(RuleName) == false)
                {
                    log.CaseTable.AddColumnLater(RuleName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, RuleName, DisplayFormatEnum.YesNo);

                    foreach (var c in log.CaseView.Rows)
                    {
                        c.SetValue(RuleName, false);
                    }
                }
            }

            if (RuleGroupName != null)
            {
                if (log.CaseTable.HasColumn(RuleGroupName) == false)
                {
                    log.CaseTable.AddColumnLater(RuleGroupName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, RuleGroupName, DisplayFormatEnum.YesNo);

                    foreach (var c in log.CaseView.Rows)
                    {
                        c.SetValue(RuleGroupName, false);
                    }
                }
            }

            // Either name may be null in this lookup; Severity and ControlFlowIssue are applied
            // only when a new issue is created here.
            var issue = log.ConformanceIssueList.GetByNames(RuleName, RuleGroupName);
            if (issue == null)
            {
                issue = new SuperConformanceIssue();
                issue.Source = ConformanceIssueSourceEnum.Rule;
                issue.Severity = this.Severity;
                issue.RuleName = RuleName;
                issue.RuleGroupName = RuleGroupName;
                issue.ControlFlowIssue = this.ControlFlowIssue;
                issue = log.ConformanceIssueList.Add(issue);
            }

            // Every row returned by the filter list counts as a violation of this rule.
            SuperCaseView result = FilterList.Execute(log.CaseView);
            foreach (var c in result.Rows)
            {
                if (RuleName != null)
                {
                    if (log.CaseTable.HasColumn(RuleName))
                    {
                        c.SetValue(RuleName, true);
                    }
                }

                if (RuleGroupName != null)
                {
                    if (log.CaseTable.HasColumn(RuleGroupName))
                    {
                        c.SetValue(RuleGroupName, true);
                        // The issue is attached to a case only in the group branch, so a rule
                        // without RuleGroupName sets its own column but links no issue to the
                        // case.
                        if (issue != null)
                        {
                            log.AddConformanceIssue(c, issue.ConformanceIssueId);
                        }
                    }
                }
            }

            return (log);
        }


        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }


        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorConformanceIssue>(text);
            if (settings != null)
            {
                // The filter list is reloaded only when the settings carry filter text; otherwise
                // the current FilterList stays as it is.
                if (settings.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(settings.FilterListSettings);
                }
                this.RuleName = settings.RuleName;
                this.RuleGroupName = settings.RuleGroupName;
                this.Severity = settings.Severity;
                this.ControlFlowIssue = settings.ControlFlowIssue;
            }
        }


        public string SaveSettingsToString()
        {
            // Must run before serializing, because FilterList itself is skipped by JSON; without
            // it the saved text would hold whatever FilterListSettings contained before.
            this.FilterListSettings = FilterList.SaveSettingsToString(); 
            return ValdetorJson.SerializeObject(this);
        }

    }
}
