/*
 * Evaluates a list of declarative conformance rules against every case and records each violation
 * in boolean columns, conformance issues and activity or edge severities. Execute sorts the rules
 * by descending severity and passes them to CreateRules. CreateRules adds one column per distinct
 * rule name and per distinct group, then resolves one issue per rule key and stores its id on the
 * rule objects themselves. It then walks the case view, uses RuleTriggered to find the rules that
 * fire for each case, and for each one attaches the issue, raises severity on directly-follows
 * edges or on present activities, and sets the rule and group columns. Because issue ids are
 * written into the ConformanceRule instances, those objects carry state from one Execute into the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class OperatorConformanceRules: IEnrichmentOperator
    {
        /// <summary>
        /// Public field rather than a property; LoadSettingsFromText replaces its contents, and
        /// Execute reads the rules from it.
        /// </summary>
        public List<ConformanceRule> ConformanceRules = new List<ConformanceRule>();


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
            if (ConformanceRules == null)
            {
                return log;
            }

            // OrderByDescending is stable, so rules of equal severity keep their listed order;
            // this order decides which rule defines a shared issue below.
            var orderedRuleList = ConformanceRules.OrderByDescending(p => p.Severity).ToList();

            // An empty rule list ends here, and the case view is left as it was.
            if (orderedRuleList.Count == 0)
            {
                return log;
            }

            CreateRules(log, orderedRuleList);       
            log.GenerateCaseView(false);
            return (log);
        }

        private void CreateRules(SuperLog log, List<ConformanceRule> orderedRuleList)
        {
            // Distinct lets rules with the same name or group share one column, which is set true
            // when any of those rules fires for the case.
            List<string> RuleNameColumnNames = orderedRuleList.Where(p => p.RuleName != null).Select(p => p.RuleName).Distinct().ToList();
            List<string> RuleGroupColumnNames = orderedRuleList.Where(p => p.RuleGroup != null).Select(p => p.RuleGroup).Distinct().ToList();

            int count = 0;
            if (RuleNameColumnNames != null)
            {
                count = count + RuleNameColumnNames.Count;
            }

            if (RuleGroupColumnNames != null)
            {
                count = count + RuleGroupColumnNames.Count;
            }

            // The count is zero only when no rule has a name or a group, so every Key is null as
            // well; no columns, issues or flags could be produced, and nothing is done.
            if (count == 0)
            {
                return;
            }

            if (RuleNameColumnNames != null)
            {
                foreach (var column in RuleNameColumnNames)
                {
                    if (column != null)
                    {
                        if (log.CaseTable.HasColumn(column) == false)
                        {
                            // New columns default to false for every current case; existing ones
                            // keep their earlier values, and further down they are only ever set
                            // to true.
                            log.CaseTable.AddColumnLater(column, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, column, DisplayFormatEnum.YesNo);
                            foreach (var c in log.CaseView.Rows)
                            {
                                c.SetValue(column, false);
                            }
                        }
                    }
                }
            }

            if (RuleGroupColumnNames != null)
            {
                foreach (var name in RuleGroupColumnNames)
                {
                    if (name != null)
                    {
                        if (log.CaseTable.HasColumn(name) == false)
                        {
                            log.CaseTable.AddColumnLater(name, TypeEnum.Boolean, false, SuperColumnType.Calculated, null, null, name, DisplayFormatEnum.YesNo);
                            foreach (var c in log.CaseView.Rows)
                            {
                                c.SetValue(name, false);
                            }
                        }
                    }
                }
            }

            // Rules that share a Key share one issue; DistinctBy handles each key once, and the
            // issue id is then copied to every rule with that key.
            var ruleList = orderedRuleList.Where(p => p.Key != null).DistinctBy(p => p.Key).ToList();
            // For each key, the rule kept is the first one in severity order, so a newly created
            // issue takes that rule's severity and names; rules named "Late" with High and Low
            // severity in the same group get one issue with High.
            foreach (var rule in ruleList)
            {
                // GetByKey receives the rule's Key as it is, so a rule with only RuleName "X" and
                // a rule with only RuleGroup "X" resolve to the same issue.
                var issue = log.ConformanceIssueList.GetByKey(rule.Key);
                if (issue != null)
                {
                    rule.ConformanceIssueId = issue.ConformanceIssueId;
                }
                else
                {
                    var i = new SuperConformanceIssue();
                    i.Source = ConformanceIssueSourceEnum.Rule;
                    i.Severity = rule.Severity;
                    i.RuleGroupName = rule.RuleGroup;
                    i.RuleName = rule.RuleName;
                    i = log.ConformanceIssueList.Add(i);

                    // If Add returns null, the rule keeps its current ConformanceIssueId; for a
                    // fresh rule that is 0, which skips issue linking below.
                    if (i != null)
                    {
                        rule.ConformanceIssueId = i.ConformanceIssueId;
                    }
                }
            }

            // First always finds a match, because ruleList holds one rule for every non-null key
            // in this list; rules with a null Key keep their existing id.
            foreach (var rule in orderedRuleList.Where(p => p.Key != null))
            {
                rule.ConformanceIssueId = ruleList.First(p => p.Key == rule.Key).ConformanceIssueId;
            }


            // Every case is tested against every rule, so the work grows with the number of cases
            // times the number of rules.
            foreach (var c in log.CaseView.Rows)
            {
                var triggeredRules = TestRules(c, orderedRuleList);
                if (triggeredRules.Length > 0)
                {
                    foreach (var rule in triggeredRules)
                    {
                        // An id of 0 or below means no issue was resolved; the rule still sets its
                        // columns and severities.
                        if (rule.ConformanceIssueId > 0)
                        {
                            log.AddConformanceIssue(c, rule.ConformanceIssueId);
                        }

                        if (rule.Rule == ConformancRuleEnum.DirectlyFollows)
                        {
                            var info = log.EdgeInfoList.FindEdgeInfo(rule.Activity1Name, rule.Activity2Name);
                            if (info != null)
                            {
                                // Keeps the maximum: the severity is written only when it is unset
                                // or lower, so over all cases the edge ends up with the highest
                                // severity of any triggered rule for it.
                                if (info.ConformanceIssueSeverity == null || info.ConformanceIssueSeverity < rule.Severity)
                                {
                                    info.ConformanceIssueSeverity = rule.Severity;
                                }
                            }
                            else
                            {
                                log.EdgeInfoList.AddEdgeInfo(new SuperEdgeInfo()
                                {
                                    ActivityName1 = rule.Activity1Name,
                                    ActivityName2 = rule.Activity2Name,
                                    ConformanceIssueSeverity = rule.Severity
                                });
                            }
                        }

                        // An Exist rule fires when the activity is present, so here presence is
                        // the violation, and the activity's own info record takes the severity.
                        if (rule.Rule == ConformancRuleEnum.Exist)
                        {
                            var info = log.ActivityInfoList.FindInfo(rule.Activity1Name);
                            if (info != null)
                            {
                                if (info.ConformanceIssueSeverity == null || info.ConformanceIssueSeverity < rule.Severity)
                                {
                                    info.ConformanceIssueSeverity = rule.Severity;
                                }
                            }
                            else
                            {
                                log.ActivityInfoList.AddInfo(new SuperActivityInfo()
                                {
                                    ActivityName = rule.Activity1Name,
                                    ConformanceIssueSeverity = rule.Severity
                                });
                            }
                        }

                        // The columns for every non-null name and group were created above, so
                        // these calls target existing columns.
                        if (rule.RuleName != null)
                        {
                            c.SetValue(rule.RuleName, true);
                        }

                        if (rule.RuleGroup != null)
                        {
                            c.SetValue(rule.RuleGroup, true);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Collects the rules that fire for one case, highest severity first; a null rule list
        /// gives an empty array.
        /// </summary>
        private ConformanceRule[] TestRules(SuperCaseRow c, List<ConformanceRule> ruleList)
        {
            List<ConformanceRule> triggeredRules = new List<ConformanceRule>();

            if (ruleList == null)
            {
                return (triggeredRules.ToArray());
            }

            foreach (var rule in ruleList)
            {
                if (RuleTriggered(c, rule))
                {
                    triggeredRules.Add(rule);
                }
            }

            return (triggeredRules.OrderByDescending(p => p.Severity).ToArray());
        }


        /// <summary>
        /// Decides one rule for one case; any enum value not listed falls through to false.
        /// </summary>
        private bool RuleTriggered(SuperCaseRow c, ConformanceRule rule)
        {
            switch (rule.Rule)
            {
                case ConformancRuleEnum.EventuallyFollows:
                    if (c.EventuallyFollows(rule.Activity1Name, rule.Activity2Name))
                    {
                        return (true);
                    }
                    break;

                case ConformancRuleEnum.DirectlyFollows:
                    if (c.DirectlyFollows(rule.Activity1Name, rule.Activity2Name))
                    {
                        return (true);
                    }
                    break;

                case ConformancRuleEnum.Exist:
                    // Activities are matched by exact string equality on each event's Activity.
                    if (c.Events.Any(p => p.Activity == rule.Activity1Name))
                    {
                        return (true);
                    }
                    break;

                case ConformancRuleEnum.DoesNotExist:
                    if (c.Events.Any(p => p.Activity == rule.Activity1Name) == false)
                    {
                        return (true);
                    }
                    break;

                case ConformancRuleEnum.MoreThanOnce:
                    // Fires at two or more occurrences; a single occurrence is allowed.
                    var count = c.Events.Where(p => p.Activity == rule.Activity1Name).Count();
                    if (count > 1)
                    {
                        return true;
                    }

                    break;

                case ConformancRuleEnum.FirstExistSecondNot:

                    // Example: with Activity1Name A and Activity2Name B, a case with A but no B
                    // triggers, while a case with neither activity does not.
                    if (c.Events.Any(p => p.Activity == rule.Activity1Name) == true)
                        {
                            if (c.Events.Any(p => p.Activity == rule.Activity2Name) == false)
                            {
                                return (true);
                            }
                    }
                    break;

                case ConformancRuleEnum.ShouldStartWith:

                    // Only cases that contain the activity are judged: with Activity1Name A,
                    // events B, A, C trigger because the first element of Events is B, while B, C
                    // does not trigger.
                    if (c.Events.Any(p => p.Activity == rule.Activity1Name) == true)
                    {
                        var firstActivity = c.Events.First().Activity;
                        if (firstActivity != rule.Activity1Name)
                        {
                            return (true);
                        }
                    }
                    break;

                case ConformancRuleEnum.ShouldEndWith:

                    // Mirrors the start check against the last element of Events: with
                    // Activity1Name C, events C, A trigger, and a case without C is not judged.
                    if (c.Events.Any(p => p.Activity == rule.Activity1Name) == true)
                    {
                        var lastActivity = c.Events.Last().Activity;
                        if (lastActivity != rule.Activity1Name)
                        {
                            return (true);
                        }
                    }
                    break;
            }

            return (false);
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }


        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorConformanceRules>(text);
            if (settings != null)
            {
                // An empty incoming list leaves the current rules in place instead of clearing
                // them.
                if (settings.ConformanceRules.Count > 0)
                {
                    this.ConformanceRules.Clear();
                    this.ConformanceRules.AddRange(settings.ConformanceRules);
                }

            }
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

    }


    /// <summary>
    /// One rule: the check to run with its one or two activity names, its severity, and the rule
    /// and group columns it sets; CreateRules fills ConformanceIssueId.
    /// </summary>
    public class ConformanceRule
    {
        public ConformancRuleEnum Rule { get; set; }

        public string RuleName { get; set; }

        public string Activity1Name { get; set; }

        public string Activity2Name { get; set; }

        public SeverityEnum Severity { get; set; }

        public string RuleGroup { get; set; }


        /// <summary>
        /// Example: RuleName "Late" with RuleGroup "SLA" gives "Late-SLA", only "SLA" gives "SLA",
        /// and neither gives null, so such a rule gets no issue.
        /// </summary>
        public string Key
        {
            get
            {
                if (RuleName != null && RuleGroup != null)
                {
                    return RuleName + "-" + RuleGroup;
                }

                if (RuleGroup != null)
                {
                    return RuleGroup;
                }

                if (RuleName != null)
                {
                    return RuleName;
                }

                return (null);
            }
        }

        /// <summary>
        /// Stays 0 until CreateRules assigns the id of the issue resolved for this rule's key.
        /// </summary>
        public int ConformanceIssueId { get; set; }
    }
}
