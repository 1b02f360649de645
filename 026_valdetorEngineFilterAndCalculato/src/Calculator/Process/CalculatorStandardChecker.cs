/*
 * Checks an event log against a built-in process standard and summarizes the result as a
 * two-column name/value table. Calculate picks the standard's activity and attribute types from
 * the log's process name and counts the mandatory, derived and recommended attribute slots.
 * CheckAttributes and CheckActivities then fill the issue lists on the shared output object.
 * CalculatePercent turns each count and its issue count into a coverage fraction, and AddRow
 * appends each figure, plus values read from the first events that carry them. The settings and
 * validation members keep no state and return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.SuperLogging;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.Standards.OrderToCash;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.Standards.ServiceTickets;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Process
{
    public class CalculatorStandardChecker : CalculatorBase, ICalculator<CalculatorStandardCheckerOutput>
    {
        /// <summary>
        /// Raised once, with 100, after the table is built; no intermediate progress is reported.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Always returns null; the checker supplies no English description.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }
        
        /// <summary>
        /// Reports NotImplemented for every case view.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }
        
        /// <summary>
        /// Works in a fixed order: slot counts, then derived-definition issues, then attribute and
        /// activity checks, and only then the rows. The rows must come last because they read the
        /// issue lists those checks fill. Each of the five recognised process names selects a
        /// matching pair of standard types.
        /// </summary>
        public CalculatorStandardCheckerOutput Calculate(SuperCaseView caseView)
        {
            // Created up front so the unsupported-process path can return it with no rows.
            var retVal = CreateDataTable();
            
            Type activitiesType, attributesType;
            if (caseView.Log.ProcessName == "ProcureToPay")
            {
                activitiesType = typeof(ProcureToPayStandardActivities);
                attributesType = typeof(ProcureToPayStandardAttributes);
            } 
            else if (caseView.Log.ProcessName == "AccountsPayable")
            {
                activitiesType = typeof(AccountsPayableStandardActivities);
                attributesType = typeof(AccountsPayableStandardAttributes);
            }
            else if (caseView.Log.ProcessName == "AccountsReceivable")
            {
                activitiesType = typeof(AccountsReceivableStandardActivities);
                attributesType = typeof(AccountsReceivableStandardAttributes);
            }
            else if (caseView.Log.ProcessName == "OrderToCash")
            {
                activitiesType = typeof(OrderToCashStandardActivities);
                attributesType = typeof(OrderToCashStandardAttributes);
            }
            else if (caseView.Log.ProcessName == "ServiceTickets")
            {
                activitiesType = typeof(ServiceTicketsStandardActivities);
                attributesType = typeof(ServiceTicketsStandardAttributes);
            }
            else
            {
                // An unrecognised process name yields an output holding only the empty table; none
                // of the counts or issue lists are set here.
                return new CalculatorStandardCheckerOutput()
                {
                    Tables = new DataTable[] {retVal}
                };
            }

            var calculatorResult = new CalculatorStandardCheckerOutput();
            
            // An attribute of type Both counts as two slots, matching the two checks
            // CheckAttributes makes for it: once as a case column and once as an event column.
            calculatorResult.MandatoryCount = 0;
            foreach (var attribute in StandardAttributesHelper.GetAllAttributes(attributesType).Where(p => p.IsMandatory))
            {
                TestIfRequiredVariablesWork_StaticVariableIssue(attribute);
                if (attribute.Type == AttributeType.Both)
                {
                    calculatorResult.MandatoryCount += 2;
                }
                else
                {
                    calculatorResult.MandatoryCount += 1;
                }
            }
            
            // Counted separately from the mandatory pass, so an attribute flagged both mandatory
            // and derived adds to both totals.
            calculatorResult.DerivedCount = 0;
            foreach (var attribute in StandardAttributesHelper.GetAllAttributes(attributesType).Where(p => p.IsDerived))
            {
                TestIfRequiredVariablesWork_StaticVariableIssue(attribute);
                if (attribute.Type == AttributeType.Both)
                {
                    calculatorResult.DerivedCount += 2;
                }
                else
                {
                    calculatorResult.DerivedCount += 1;
                }
            }
            
            // Counts every attribute with the same rule that a Both attribute is two slots, giving
            // the total from which the recommended count is derived.
            int totalAttributeCount = 0;
            foreach (var attribute in StandardAttributesHelper.GetAllAttributes(attributesType))
            {
                TestIfRequiredVariablesWork_StaticVariableIssue(attribute);
                if (attribute.Type == AttributeType.Both)
                {
                    totalAttributeCount += 2;
                }
                else
                {
                    totalAttributeCount += 1;
                }
            }
            // Recommended is whatever is neither mandatory nor derived. For example, 12 slots in
            // total, 4 mandatory and 3 derived gives 5; an attribute counted as both mandatory and
            // derived lowers this further.
            calculatorResult.RecommendedCount = totalAttributeCount - calculatorResult.MandatoryCount - calculatorResult.DerivedCount;
            
            // A derived attribute that lists neither required attributes nor required activities
            // is recorded as an issue; this depends only on the standard's definition, not on the
            // log's contents.
            calculatorResult.DerivedAttributeIssues = new List<ValdetorAttributeIssue>();
            foreach (var attribute in StandardAttributesHelper.GetAllAttributes(attributesType).Where(p => p.IsDerived))
            {
                if (attribute.RequiredAttributes == null && attribute.RequiredActivities == null)
                {
                    var issue = new ValdetorAttributeIssue()
                    {
                        Attribute = attribute,
                        AttributeName = attribute.Name,
                        AttributeType = attribute.Type,
                        IssueText = "attribute.RequiredAttributes is null && attribute.RequiredActivities is null"
                    };
                    
                    calculatorResult.DerivedAttributeIssues.Add(issue);
                }
            }
            
            // Attribute checks run before activity checks; both only append to the lists on
            // calculatorResult.
            CheckAttributes(caseView, calculatorResult, attributesType);
            
            CheckActivities(caseView, calculatorResult, activitiesType);

            // Each percent is the share of slots without an issue, as a fraction from 0 to 1, not
            // multiplied by 100.
            var mandatoryPercent = CalculatePercent(calculatorResult.MandatoryIssues.Length, calculatorResult.MandatoryCount);
            AddRow(retVal, "Mandatory Count", calculatorResult.MandatoryCount);
            AddRow(retVal, "Mandatory Issues", calculatorResult.MandatoryIssues.Length);
            AddRow(retVal, "Mandatory Percent", mandatoryPercent);
            
            var recommendedPercent = CalculatePercent(calculatorResult.RecommendedIssues.Length, calculatorResult.RecommendedCount);
            AddRow(retVal, "Recommended Count", calculatorResult.RecommendedCount);
            AddRow(retVal, "Recommended Issues", calculatorResult.RecommendedIssues.Length);
            AddRow(retVal, "Recommended Percent", recommendedPercent);
            
            // Derived percent uses the definition issues gathered above, not the column checks
            // made in CheckAttributes.
            var derivedPercent = CalculatePercent(calculatorResult.DerivedAttributeIssues.Count, calculatorResult.DerivedCount);
            AddRow(retVal, "Derived Count", calculatorResult.DerivedCount);
            AddRow(retVal, "Derived Issues", calculatorResult.DerivedAttributeIssues.Count);
            AddRow(retVal, "Derived Percent", derivedPercent);
            
            // These three rows take the first non-null value found in each named event column;
            // when no event has one, the row's Value is left empty.
            var extractionSource = GetFirstNotNullEventValue(caseView, "SystemNameVersion");
            AddRow(retVal, "SystemNameVersion", extractionSource);
            
            var extractionVersion = GetFirstNotNullEventValue(caseView, "ExtractionVersion");
            AddRow(retVal, "ExtractionVersion", extractionVersion);
            
            var processName = GetFirstNotNullEventValue(caseView, "ProcessName");
            AddRow(retVal, "ProcessName", processName);

            // Exceptions from progress handlers are logged and swallowed so the computed result is
            // still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

            calculatorResult.Tables = new DataTable[] {retVal};
            return calculatorResult;
        }

        /// <summary>
        /// Walks the events in the order GetAllEvents gives them and returns the first non-null
        /// value of the column, or null when every event lacks one.
        /// </summary>
        private static object GetFirstNotNullEventValue(SuperCaseView caseView, string eventColumnName)
        {
            return caseView.GetAllEvents().Where(p => p.GetValue(eventColumnName) != null).Select(p => p.GetValue(eventColumnName))
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns (allCount - issueCount) / allCount; for example, 3 issues out of 10 gives 0.7.
        /// An allCount of zero or below gives 0 instead of dividing by zero, and more issues than
        /// slots is clamped to 0.
        /// </summary>
        private static double CalculatePercent(int issueCount, int allCount)
        {
            double percent = 0.0;
            if (allCount > 0)
            {
                percent = ((double)(allCount - issueCount)) / ((double) allCount);
                if (percent < 0)
                {
                    percent = 0;
                }
            }

            return percent;
        }

        /// <summary>
        /// The Value column is typed object so one table can hold integers, doubles and raw event
        /// values side by side.
        /// </summary>
        private static DataTable CreateDataTable()
        {
            return new DataTable("CalculatorDuplicateCases")
            {
                Columns = {new DataColumn() {ColumnName = "Name", DataType = typeof(string), Caption = "Name"}, new DataColumn() {ColumnName = "Value", DataType = typeof(object), Caption = "Value"}},
            };
        }

        /// <summary>
        /// dynValue is dynamic so any value can be stored; a null skips the assignment, leaving the
        /// Value cell at its DBNull default.
        /// </summary>
        private static void AddRow(DataTable table, string name, dynamic dynValue)
        {
            var row = table.NewRow();
            row[0] = name;
            
            if (dynValue != null)
            {
                row[1] = dynValue;
            }
            
            table.Rows.Add(row);
        }

        private static void TestIfRequiredVariablesWork_StaticVariableIssue(ValdetorAttribute attribute)
        {
            if (attribute.RequiredAttributes != null)
            {
                foreach (var item in attribute.RequiredAttributes)
                {
                    
                }
            }

            if (attribute.RequiredActivities != null)
            {
                foreach (var item in attribute.RequiredActivities)
                {
                    
                }
            }
        }

        /// <summary>
        /// Reports each non-hidden activity of the standard whose name is not among the log's
        /// activity names; hidden activities are never reported.
        /// </summary>
        private static void CheckActivities(SuperCaseView caseView, CalculatorStandardCheckerOutput retVal, Type activitiesType)
        {
            var processActivities = StandardActivitiesBase.GetAllActivities(activitiesType);
            var logActivities = caseView.GetAllActivities(false);

            foreach (var processActivity in processActivities)
            {
                if (processActivity.Hidden)
                {
                    continue;
                }
                
                var activityFound = logActivities.Contains(processActivity.Name);
                if (!activityFound)
                {
                    retVal.ActivityIssues.Add(new ValdetorActivityIssue()
                    {
                        Activity = processActivity,
                        IssueText = "Activity not found"
                    });
                }
            }
        }
        
        /// <summary>
        /// Adds an issue for each attribute whose column is missing or has the wrong data type.
        /// Case and event attributes are looked up by Name in their own table. Both attributes are
        /// looked up in the case table by Name and in the event table by EventName, so they can
        /// produce two issues.
        /// </summary>
        private static void CheckAttributes(SuperCaseView caseView, CalculatorStandardCheckerOutput retVal, Type attributesType)
        {
            var attributes = StandardAttributesHelper.GetAllAttributes(attributesType);
            foreach (var attribute in attributes)
            {
                var issue = new ValdetorAttributeIssue()
                {
                    Attribute = attribute,
                };
                switch (attribute.Type)
                {
                    case AttributeType.Unknown:
                        issue.AttributeName = attribute.Name;
                        issue.IssueText = "Attribute: {attribute.Name} has unknown type";
                        break;
                    
                    case AttributeType.CaseAttribute:
                        if (!caseView.Log.CaseTable.HasColumn(attribute.Name))
                        {
                            issue.IssueText = "Couldn't find case attribute";
                            issue.AttributeType = AttributeType.CaseAttribute;
                            issue.AttributeName = attribute.Name;
                            retVal.AttributeIssues.Add(issue);
                            // continue moves on to the next attribute, skipping the data type
                            // check because there is no column to compare.
                            continue;
                        }
                        
                        var caseColumn = caseView.Log.CaseTable.GetColumn(attribute.Name);
                        CheckDataType(retVal, attribute, issue, AttributeType.CaseAttribute, caseColumn);
                        break;
                    
                    case AttributeType.EventAttribute:
                        if (!caseView.Log.EventTable.HasColumn(attribute.Name))
                        {
                            issue.IssueText = "Couldn't find event attribute: ";
                            issue.AttributeType = AttributeType.EventAttribute;
                            issue.AttributeName = attribute.Name;
                            retVal.AttributeIssues.Add(issue);
                            continue;
                        }
                        
                        var eventColumn = caseView.Log.EventTable.GetColumn(attribute.Name);
                        CheckDataType(retVal, attribute, issue, AttributeType.EventAttribute, eventColumn);
                        break;
                    
                    case AttributeType.Both:
                        if (!caseView.Log.CaseTable.HasColumn(attribute.Name))
                        {
                            issue.IssueText = "Couldn't find attribute: ";
                            issue.AttributeType = AttributeType.Both;
                            issue.AttributeName = attribute.Name;
                            retVal.AttributeIssues.Add(issue);
                        }
                        else
                        {
                            var caseAttribute = caseView.Log.CaseTable.GetColumn(attribute.Name);
                            CheckDataType(retVal, attribute, issue, AttributeType.CaseAttribute, caseAttribute);
                        }
                        
                        // A fresh issue is made for the event side because the case-side object
                        // may already be in the list, and reusing it would overwrite that entry.
                        issue = new ValdetorAttributeIssue()
                        {
                            Attribute = attribute,
                        };
                        
                        if (!caseView.Log.EventTable.HasColumn(attribute.EventName))
                        {
                            issue.IssueText = "Couldn't find event attribute: ";
                            issue.AttributeType = AttributeType.EventAttribute;
                            issue.AttributeName = attribute.EventName;
                            retVal.AttributeIssues.Add(issue);
                        }
                        else
                        {
                            var eventAttribute = caseView.Log.EventTable.GetColumn(attribute.EventName);
                            CheckDataType(retVal, attribute, issue, AttributeType.EventAttribute, eventAttribute);
                        }
                        break;
                    
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Adds the prepared issue only when the standard's data type differs from the column's;
        /// when the types match, the issue is dropped. The name recorded is the column's, which for
        /// the event side of a Both attribute is EventName.
        /// </summary>
        private static void CheckDataType(CalculatorStandardCheckerOutput retVal, ValdetorAttribute attribute, ValdetorAttributeIssue issue, AttributeType attributeType,
            SuperColumn column)
        {
            if (attribute.DataType != column.DataType)
            {
                issue.IssueText =
                    $"Attribute has the wrong type, expected: {attribute.DataType}, actual: {column.DataType}";
                issue.AttributeType = attributeType;
                issue.AttributeName = column.ColumnName;
                retVal.AttributeIssues.Add(issue);
            }
        }

        /// <summary>
        /// Every case view is accepted.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        /// <summary>
        /// The checker has no settings: loading ignores the text and saving returns an empty
        /// string.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            
        }

        public string SaveSettingsToString()
        {
            return "";
        }

        /// <summary>
        /// Returns a fixed list of four standard names.
        /// </summary>
        public static string[] GetSupportedStandards()
        {
            return new[] {"AccountsPayable",
                "AccountsReceivable",
                "ProcureToPay",
                "OrderToCash"
            };
        }
    }
}
