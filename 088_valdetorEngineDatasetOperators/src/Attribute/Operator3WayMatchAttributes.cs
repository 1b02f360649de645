/*
 * Flags, for each case, a mismatch between three amounts read from one event attribute: the last
 * value of the first activity and the sums of the second and third activities. Execute checks the
 * configured names, registers five derived case columns typed like that attribute, then sorts each
 * case by which amounts agree within 0.01. It writes the size of the gap to the column for that
 * pattern and sets a boolean flag, or sets only a false flag when no gap is found.
 * SelectLatestActivityValue gathers and aggregates the event values, while AreEqual, TruncatedDiff
 * and CastToType apply the tolerance and convert results to the column type. Settings travel as
 * JSON through LoadSettingsFromText and SaveSettingsToString, and IsAlreadyCalculated reports
 * whether any output column already exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Engine.Standards;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Compares the LATEST value of Activity1 with the SUM of Activity2 and the SUM of Activity3, and records which of them differs and by how much.
    /// </summary>
    public class Operator3WayMatchAttributes : IEnrichmentOperator
    {
        public string Activity1 { get; set; }
        /// <summary>
        /// When not null or empty, events of this activity are pooled with those of Activity1
        /// before aggregating, and the same holds for the other two optional names.
        /// </summary>
        public string Activity1_Optional { get; set; }
        public CalculationMethod CalculationMethod1 { get; set; }

        public int MyProperty { get; set; }
        public string Activity2 { get; set; }
        public string Activity2_Optional { get; set; }
        public CalculationMethod CalculationMethod2 { get; set; }

        public string Activity3 { get; set; }
        public string Activity3_Optional { get; set; }
        public CalculationMethod CalculationMethod3 { get; set; }

        public string ValueAttributeName { get; set; }

        /// <summary>
        /// Each numbered column gets a value only for cases where that pattern of disagreement is
        /// found, so most cases leave it unset by Execute.
        /// </summary>
        public string NewAttributeName1 { get; set; }
        public string NewAttributeName2 { get; set; }
        public string NewAttributeName3 { get; set; }
        /// <summary>
        /// Holds the largest pairwise gap when all three amounts differ from each other.
        /// </summary>
        public string NewAttributeNameAll { get; set; }
        /// <summary>
        /// True whenever one of the gap columns was written for the case, and false when all
        /// amounts agree or any amount is missing.
        /// </summary>
        public string NewAttributeNameBool { get; set; }

        public string NewAttributeDescription1 { get; set; }
        public string NewAttributeDescription2 { get; set; }
        public string NewAttributeDescription3 { get; set; }
        public string NewAttributeDescriptionAll { get; set; }
        public string NewAttributeDescriptionBool { get; set; }

        public string OperatorName => this.GetType().Name;
        /// <summary>
        /// Tolerance shared by AreEqual and TruncatedDiff: amounts closer than 0.01 count as equal.
        /// </summary>
        private const float DifferenceThreshold = 0.01f;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // The value attribute name is needed first, because its event column supplies the data
            // type for the four gap columns.
            ArgumentNullException.ThrowIfNull(ValueAttributeName, nameof(ValueAttributeName));

            SuperColumn valueCaseColumn = log.EventTable.GetColumn(ValueAttributeName);

            ArgumentNullException.ThrowIfNull(NewAttributeName1, nameof(NewAttributeName1));
            ArgumentNullException.ThrowIfNull(NewAttributeName2, nameof(NewAttributeName2));
            ArgumentNullException.ThrowIfNull(NewAttributeName3, nameof(NewAttributeName3));
            ArgumentNullException.ThrowIfNull(NewAttributeNameAll, nameof(NewAttributeNameAll));
            ArgumentNullException.ThrowIfNull(NewAttributeNameBool, nameof(NewAttributeNameBool));

            // Gap columns take the value column's type so that CastToType produces a matching
            // value; the value attribute is passed as the source the derived column depends on.
            var newAttribute1Column = log.CaseTable.AddColumnLater(NewAttributeName1, valueCaseColumn.DataType, false, SuperColumnType.Derived, new string[] { ValueAttributeName }, null, NewAttributeName1, DisplayFormatEnum.TimeSpan);
            ArgumentNullException.ThrowIfNull(newAttribute1Column, "NewAttributeName1Column");
            newAttribute1Column.Description = NewAttributeDescription1;

            var newAttribute2Column = log.CaseTable.AddColumnLater(NewAttributeName2, valueCaseColumn.DataType, false, SuperColumnType.Derived, new string[] { ValueAttributeName }, null, NewAttributeName2, DisplayFormatEnum.TimeSpan);
            ArgumentNullException.ThrowIfNull(newAttribute2Column, "NewAttributeName2Column");
            newAttribute2Column.Description = NewAttributeDescription2;

            var newAttribute3Column = log.CaseTable.AddColumnLater(NewAttributeName3, valueCaseColumn.DataType, false, SuperColumnType.Derived, new string[] { ValueAttributeName }, null, NewAttributeName3, DisplayFormatEnum.TimeSpan);
            ArgumentNullException.ThrowIfNull(newAttribute3Column, "NewAttributeName3Column");
            newAttribute3Column.Description = NewAttributeDescription3;

            var newAttributeColumnAll = log.CaseTable.AddColumnLater(NewAttributeNameAll, valueCaseColumn.DataType, false, SuperColumnType.Derived, new string[] { ValueAttributeName }, null, NewAttributeNameAll, DisplayFormatEnum.TimeSpan);
            ArgumentNullException.ThrowIfNull(newAttributeColumnAll, "NewAttributeNameAllColumn");
            newAttributeColumnAll.Description = NewAttributeDescriptionAll;

            // The flag column is Boolean whatever the value column's type is.
            var newAttributeBool = log.CaseTable.AddColumnLater(NewAttributeNameBool, TypeEnum.Boolean, false, SuperColumnType.Derived, new string[] { ValueAttributeName }, null, NewAttributeNameBool, DisplayFormatEnum.TimeSpanMinutes);
            ArgumentNullException.ThrowIfNull(newAttributeBool, "NewAttributeNameBoolColumn");
            newAttributeBool.Description = NewAttributeDescriptionBool;

            foreach (SuperCaseRow caseRow in log.CaseView.Rows)
            {
                // These checks run per case row, so with no case rows an unset activity name does
                // not throw.
                ArgumentNullException.ThrowIfNull(Activity1, nameof(Activity1));
                ArgumentNullException.ThrowIfNull(Activity2, nameof(Activity2));
                ArgumentNullException.ThrowIfNull(Activity3, nameof(Activity3));

                // The first amount is the last matching event value, while the second and third
                // are totals over all matching events.
                var latestValue1 = SelectLatestActivityValue(caseRow, Activity1, Activity1_Optional, CalculationMethod.Latest);
                var latestValue2 = SelectLatestActivityValue(caseRow, Activity2, Activity2_Optional, CalculationMethod.Sum);
                var latestValue3 = SelectLatestActivityValue(caseRow, Activity3, Activity3_Optional, CalculationMethod.Sum);

                // With any amount missing, no gap column is written for the case and only the flag
                // is set to false.
                if (latestValue1 == null || latestValue2 == null || latestValue3 == null)
                {
                    caseRow.SetValue(NewAttributeNameBool, false);
                    continue;
                }
                // Only the first amount stands out: for example 10, 7 and 7 give a gap of 3 in the
                // first column.
                if (!AreEqual(latestValue1.Value, latestValue2.Value) && AreEqual(latestValue2.Value, latestValue3.Value))
                {
                    var diff1 = TruncatedDiff(Math.Abs(latestValue1.Value - latestValue2.Value));

                    caseRow.SetValue(NewAttributeName1, CastToType(diff1, valueCaseColumn.DataType));
                    caseRow.SetValue(NewAttributeNameBool, true);
                }
                else if (!AreEqual(latestValue2.Value, latestValue3.Value) && AreEqual(latestValue1.Value, latestValue3.Value))
                {
                    var diff2 = TruncatedDiff(Math.Abs(latestValue2.Value - latestValue3.Value));

                    caseRow.SetValue(NewAttributeName2, CastToType(diff2, valueCaseColumn.DataType));
                    caseRow.SetValue(NewAttributeNameBool, true);
                }
                else if (!AreEqual(latestValue3.Value, latestValue2.Value) && AreEqual(latestValue1.Value, latestValue2.Value))
                {
                    var diff3 = TruncatedDiff(Math.Abs(latestValue3.Value - latestValue2.Value));

                    caseRow.SetValue(NewAttributeName3, CastToType(diff3, valueCaseColumn.DataType));
                    caseRow.SetValue(NewAttributeNameBool, true);
                }
                else if (!AreEqual(latestValue1.Value, latestValue2.Value) && !AreEqual(latestValue1.Value, latestValue3.Value) && !AreEqual(latestValue2.Value, latestValue3.Value))
                {
                    var diff1 = Math.Abs(latestValue1.Value - latestValue2.Value);
                    var diff2 = Math.Abs(latestValue1.Value - latestValue3.Value);
                    var diff3 = Math.Abs(latestValue2.Value - latestValue3.Value);
                    var maxDiff = Math.Max(diff1, diff2);
                    maxDiff = Math.Max(maxDiff, diff3);

                    double truncatedDiff = TruncatedDiff(maxDiff);
                    caseRow.SetValue(NewAttributeNameAll, CastToType(truncatedDiff, valueCaseColumn.DataType));
                    caseRow.SetValue(NewAttributeNameBool, true);
                }
                else
                {
                    // Reached when all three agree within the tolerance, or when the tolerance
                    // links them unevenly, as with 0, 0.006 and 0.012.
                    caseRow.SetValue(NewAttributeNameBool, false);
                }
            }

            return log;
        }

        /// <summary>
        /// Gaps under the threshold become zero, so 0.005 yields 0 while 0.02 is returned
        /// unchanged.
        /// </summary>
        private static double TruncatedDiff(double diff)
        {
            return diff < DifferenceThreshold ? 0 : diff;
        }

        /// <summary>
        /// Strict comparison means a difference of exactly 0.01 counts as unequal.
        /// </summary>
        private static bool AreEqual(double a, double b)
        {
            return Math.Abs(a - b) < DifferenceThreshold;
        }

        /// <summary>
        /// Events whose value attribute is null are skipped. Each value is converted to double,
        /// whatever numeric type it is stored as.
        /// When an optional activity name is given, its events are merged with the main activity's
        /// events.
        /// </summary>
        private double? SelectLatestActivityValue(SuperCaseRow caseRow, string activityName, string optionalActivityName, CalculationMethod calculationMethod)
        {
            // The query is lazy, so Any and the chosen aggregate each walk the events again,
            // keeping their order as caseRow.Events yields them.
            IEnumerable<double> relevantValues;
            // An empty optional name is treated like a null one, matching only the main activity.
            if (!string.IsNullOrEmpty(optionalActivityName))
            {
                relevantValues = caseRow.Events
                    .Where(e => (e.Activity == activityName || e.Activity == optionalActivityName) && e.GetValue(this.ValueAttributeName) != null)
                    .Select(e => Convert.ToDouble((object)e.GetValue(this.ValueAttributeName)));
            }
            else
            {
                relevantValues = caseRow.Events
                    .Where(e => e.Activity == activityName && e.GetValue(this.ValueAttributeName) != null)
                    .Select(e => Convert.ToDouble((object)e.GetValue(this.ValueAttributeName)));
            }

            // Checking Any first keeps Average, Max and Min from throwing on an empty sequence and
            // lets a case without values return null.
            if (relevantValues.Any())
            {
                // Latest takes the last matching value in event order; a method not listed here
                // also returns null.
                return calculationMethod switch
                {
                    CalculationMethod.First => relevantValues.FirstOrDefault(),
                    CalculationMethod.Latest => relevantValues.LastOrDefault(),
                    CalculationMethod.Sum => relevantValues.Sum(),
                    CalculationMethod.Average => relevantValues.Average(),
                    CalculationMethod.Max => relevantValues.Max(),
                    CalculationMethod.Min => relevantValues.Min(),
                    _ => null,
                };
            }
            return null;
        }

        /// <summary>
        /// Integer targets cut off the fraction, so 3.7 becomes 3; a data type not listed gives
        /// null.
        /// </summary>
        private static dynamic CastToType(double value, TypeEnum dataType) =>
            dataType switch
            {
                TypeEnum.Int32 => (int)value,
                TypeEnum.Single => (float)value,
                TypeEnum.Int64 => (long)value,
                TypeEnum.Double => value,
                _ => null,
            };

        /// <summary>
        /// Parses a JSON copy of the operator and takes over its activity names, value attribute
        /// and output names.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            Operator3WayMatchAttributes settings = JsonConvert.DeserializeObject<Operator3WayMatchAttributes>(text);

            // Text that parses to null leaves the current settings untouched.
            if (settings == null)
                return;

            this.Activity1 = settings.Activity1;
            this.Activity1_Optional = settings.Activity1_Optional;

            this.Activity2 = settings.Activity2;
            this.Activity2_Optional = settings.Activity2_Optional;

            this.Activity3 = settings.Activity3;
            this.Activity3_Optional = settings.Activity3_Optional;

            this.ValueAttributeName = settings.ValueAttributeName;

            this.NewAttributeName1 = settings.NewAttributeName1;
            this.NewAttributeName2 = settings.NewAttributeName2;
            this.NewAttributeName3 = settings.NewAttributeName3;
            this.NewAttributeNameAll = settings.NewAttributeNameAll;
            this.NewAttributeNameBool = settings.NewAttributeNameBool;
        }

        public string SaveSettingsToString()
        {
            // The whole operator object is serialized, so its public properties form the saved
            // text.
            return ValdetorJson.SerializeObject(this);
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Any single output column already present counts as calculated, even if the other
            // four are absent.
            if (log.CaseTable.ColumnList.Where(p => p.ColumnName == this.NewAttributeName1 || p.ColumnName == this.NewAttributeName2 || p.ColumnName == this.NewAttributeName3 || p.ColumnName == this.NewAttributeNameAll || p.ColumnName == this.NewAttributeNameBool).Any())
                return true;
            return false;
        }
    }
}
