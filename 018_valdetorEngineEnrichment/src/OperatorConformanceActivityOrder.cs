using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Follows;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Flags cases where ActivityName2 follows ActivityName1 according to FollowMethod, sets the
    /// rule column and the group column to true, records a conformance issue, and marks the edge.
    /// </summary>
    public class OperatorConformanceActivityOrder : IEnrichmentOperator
    {
        public string ActivityName1 { get; set; }

        public string ActivityName2 { get; set; }

        /// <summary>
        /// A null value here turns off the group column but not the issue record.
        /// </summary>
        public string RuleGroupName { get; set; } = "Activity Order Issue";

        public string RuleName { get; set; }

        /// <summary>
        /// The conformance issue severity
        /// </summary>
        public Engine.Types.SeverityEnum Severity { get; set; } = SeverityEnum.Medium;

        public global::valdetor.Engine.FilterAndCalculator.Filter.FollowMethodEnum FollowMethod { get; set; } = global::valdetor.Engine.FilterAndCalculator.Filter.FollowMethodEnum.DirectlyFollows;

        /// <summary>
        /// The name of the enrichment operator used to execute it.
        /// </summary>
        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// The business logic of the enrichment operator.  It takes a SuperLog as the open log, does enrichment, then returns the log for subsequent processor. 
        /// The architectural intent is not to modify the input SuperLog rather create a new log to return to keep immute semantics.  
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns>A SuperLog - This can be the same instance as the one provided as input. </returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // When either activity is missing, the log is returned unchanged and no columns are
            // added.
            if (ActivityName1 == null)
            {
                // the operator has been misconfigured.
                return log;
            }

            if (ActivityName2 == null)
            {
                // the operator has been misconfigured. 
                return log;
            }

            if (RuleName != null)
            {
                // A new rule column starts as false on every case, so only cases matched later
                // become true. An existing column is not reset, so true values from earlier runs
                // remain.
                if (log.CaseTable.HasColumn(RuleName) == false)
                {
                    log.CaseTable.AddColumnLater(RuleName, Engine.Model.TypeEnum.Boolean, false, Engine.Model.SuperColumnType.ConformanceIssue, null, null, RuleName, valdetor.Engine.Types.DisplayFormatEnum.TrueFalse);
                    foreach (var row in log.CaseView.Rows)
                    {
                        row.SetValue(RuleName, false);
                    }
                }
            }

            if (RuleGroupName != null)
            {
                if (log.CaseTable.HasColumn(RuleGroupName) == false)
                {
                    log.CaseTable.AddColumnLater(RuleGroupName, Engine.Model.TypeEnum.Boolean, false, Engine.Model.SuperColumnType.ConformanceIssue, null, null, RuleGroupName, valdetor.Engine.Types.DisplayFormatEnum.TrueFalse);
                    foreach (var row in log.CaseView.Rows)
                    {
                        row.SetValue(RuleGroupName, false);
                    }
                }
            }

            var followFilter = new FilterFollows();
            followFilter.AttributeName = log.EventTable.ActivityColumnName;
            followFilter.ActivityFirst = ActivityName1;
            followFilter.ActivityFollows = ActivityName2;

            followFilter.FollowMethod = FollowMethod;

            // The follows filter returns only the matching cases. A null result ends the step
            // before any issue or edge is recorded.
            var caseView = followFilter.Filter(log.CaseView);
            if (caseView == null)
            {
                // nothing to filter nothing to do but has result no data.
                return log;
            }

            // The issue is looked up by rule and group name so that repeated runs or several rules
            // sharing a key reuse one issue rather than adding duplicates.
            var conformanceIssue = log.ConformanceIssueList.GetByKey(SuperConformanceIssue.GenerateKey(RuleName, RuleGroupName));

            if (conformanceIssue == null)
            {
                conformanceIssue = new SuperConformanceIssue()
                {
                    Source = ConformanceIssueSourceEnum.Rule,
                    Severity = Severity,
                    RuleName = RuleName,
                    RuleGroupName = RuleGroupName
                };

                // The instance returned by Add is kept, because its id is the one attached to each
                // row.
                conformanceIssue = log.ConformanceIssueList.Add(conformanceIssue);
            }

            foreach (var row in caseView.Rows)
            {
                if (RuleGroupName != null)
                {
                    if (log.CaseTable.HasColumn(RuleGroupName) == true)
                    {
                        row.SetValue(RuleGroupName, true);
                    }
                }

                if (RuleName != null)
                {
                    if (log.CaseTable.HasColumn(RuleName) == true)
                    {
                        row.SetValue(RuleName, true);
                    }
                }

                if (conformanceIssue != null)
                {
                    log.AddConformanceIssue(row, conformanceIssue.ConformanceIssueId);
                }
            }

            // The edge between the two activities is created if it does not exist. Its severity
            // only ever rises, so a weaker rule cannot lower an earlier stronger one.
            var edge = log.EdgeInfoList.FindEdgeInfo(ActivityName1, ActivityName2);
            if (edge == null)
            {
                edge = new valdetor.Engine.Model.Super.SuperEdgeInfo();
                edge.ActivityName1 = ActivityName1;
                edge.ActivityName2 = ActivityName2;
                log.EdgeInfoList.AddEdgeInfo(edge);
            }

            edge.UpdateRuleSeverityIfHigher(Severity);
            edge.ConformanceSource = ConformanceIssueSourceEnum.Rule;

            // The case view is rebuilt after the new columns and issues so that later steps see
            // them.
            log.GenerateCaseView(false);

            return log;
        }

        /// <summary>
        /// Return true if the calculation is already performed on the log and would not have to be performed again.
        /// Some operators can't be run a second time and will need to return false all the time. If the operator can be used on a log that has already been 
        /// enriched to perform the operator on the previously enriched results, it must return true to prevent the operation from being executed twice. 
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always false, so the rule is applied again on every pass.
            return false;
        }

        /// <summary>
        /// Load the information from the enrichment configuration. 
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            var operatorSettings = JsonConvert.DeserializeObject<OperatorConformanceActivityOrder>(text);
            if (operatorSettings != null)
            {
                ActivityName1 = operatorSettings.ActivityName1;
                ActivityName2 = operatorSettings.ActivityName2;
                RuleGroupName = operatorSettings.RuleGroupName;
                RuleName = operatorSettings.RuleName;
                Severity = operatorSettings.Severity;
                FollowMethod = operatorSettings.FollowMethod;
            }
        }

        /// <summary>
        /// Save the configuration specific to the enrichment operator. 
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
