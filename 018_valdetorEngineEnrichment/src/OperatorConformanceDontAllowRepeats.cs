/*
 * Flags cases in which a configured activity occurs repeatedly, using boolean case columns, one
 * conformance issue per activity and a severity on that activity's self-edge. Execute first makes
 * sure a shared group column named by RuleGroupName exists. For each name in ActivityNames it then
 * builds a per-activity column, finds or registers that activity's issue, runs an activity filter
 * over the case view and marks every returned case in both columns. The group column is therefore
 * true when any single activity rule fires for the case. The case view is rebuilt once at the end,
 * and settings round-trip as JSON of this same type.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using Serilog;


namespace valdetor.Engine.Enrichment
{
    public class OperatorConformanceDontAllowRepeats: IEnrichmentOperator
    {
        /// <summary>
        /// Severity given to every issue this operator creates, and pushed onto each activity's
        /// self-edge.
        /// </summary>
        public SeverityEnum Severity { get; set; } = SeverityEnum.High;

        /// <summary>
        /// Serves both as the group column name and as the prefix of each per-activity column, so
        /// the default text, trailing space included, becomes part of those column names.
        /// </summary>
        public string RuleGroupName { get; set; } = "Repeated activity ";

        public string[] ActivityNames { get; set; }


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
            // With no activities configured or no activity column on the event table, the log is
            // returned unchanged and no columns are added.
            if (ActivityNames == null)
            {
                return log;
            }

            if (log.EventTable.ActivityColumnName == null)
            {
                return log;
            }

            if (log.CaseTable.HasColumn(RuleGroupName) == false)
            {
                // A new column starts false for every current case, so only cases returned by a
                // filter later become true; a column that already exists keeps the values earlier
                // runs set.
                log.CaseTable.AddColumnLater(RuleGroupName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null,
                    RuleGroupName, DisplayFormatEnum.YesNo);

                foreach (var c in log.CaseView.Rows)
                {
                    c.SetValue(RuleGroupName, false);
                }
            }


            foreach (var activityName in ActivityNames)
            {
                // Example: with the default group name and the activity "Approve", the column is
                // "Repeated activity : Approve".
                string columnName = RuleGroupName + ": " + activityName;
                if (log.CaseTable.HasColumn(columnName) == false)
                {
                    log.CaseTable.AddColumnLater(columnName, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null,
                        columnName, DisplayFormatEnum.YesNo);

                    foreach (var c in log.CaseView.Rows)
                    {
                        c.SetValue(columnName, false);
                    }
                }

                // The issue is looked up by the key built from the per-activity column name and
                // the group name, so a later run reuses this issue instead of adding another.
                var issue = log.ConformanceIssueList.GetByKey(SuperConformanceIssue.GenerateKey(columnName, RuleGroupName));
                if (issue == null)
                {
                    issue = new SuperConformanceIssue();
                    issue.RuleGroupName = RuleGroupName;
                    issue.RuleName = columnName;
                    issue.Severity = this.Severity;
                    issue.Source = ConformanceIssueSourceEnum.Rule;
                    issue = log.ConformanceIssueList.Add(issue);
                }

                // The filter is given the activity, a threshold of 1 and KeepSelected; every row
                // of its result is treated as a case that repeats the activity.
                FilterActivityMoreThan filter = new FilterActivityMoreThan();
                filter.ActivityValue = activityName;
                filter.MoreThanCount = 1;
                filter.KeepSelected = true;

                SuperCaseView result = filter.Filter(log.CaseView);
                foreach (var c in result.Rows)
                {
                    c.SetValue(columnName, true);
                    c.SetValue(RuleGroupName, true);
                    if (issue != null)
                    {
                        log.AddConformanceIssue(c, issue.ConformanceIssueId);
                    }
                }

                // Edge from the activity to itself; it is created if missing, and its rule
                // severity is raised only when this operator's severity is higher.
                var info = log.EdgeInfoList.FindEdgeInfo(activityName, activityName);
                if (info == null)
                {
                    info = new SuperEdgeInfo();
                    info.ActivityName1 = activityName;
                    info.ActivityName2 = activityName;
                    log.EdgeInfoList.AddEdgeInfo(info);
                }

                info.ConformanceSource = ConformanceIssueSourceEnum.Rule;
                info.UpdateRuleSeverityIfHigher(this.Severity);
            }

            // Rebuilt once, after every activity has been processed, instead of once per activity.
            log.GenerateCaseView(false);
            return (log);
        }


        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }


        public void LoadSettingsFromText(string text)
        {
            // Settings are read as OperatorConformanceDontAllowRepeats, and only RuleGroupName,
            // ActivityNames and Severity are copied from it.
            var settings = JsonConvert.DeserializeObject<OperatorConformanceDontAllowRepeats>(text);
            if (settings != null)
            {
                this.RuleGroupName = settings.RuleGroupName;
                this.ActivityNames = settings.ActivityNames;
                this.Severity = settings.Severity;
            }
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

    }
}
