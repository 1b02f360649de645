/*
 * Compares a value total and a quantity total across three named activities for each case, and
 * reports the cases where they disagree. Cases are first narrowed to those holding all three
 * activities. Each case's events are summed per activity, and the three totals are classified as
 * matching, one activity out of line, or all differing, together with a difference amount.
 * Calculate sorts the mismatched rows, totals them per category into the result's summary arrays,
 * and renders those totals as a value table and a quantity table. The activity names must be set,
 * by constructor, property or LoadSettingsFromText, before Calculate, which throws while any of
 * them is null.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    public class Calculator3WayMatch : CalculatorBase, ICalculator<ThreeWayMatchResult>
    {
        /// <summary>
        /// Leaves every name null, so the properties have to be filled in before Calculate is
        /// called.
        /// </summary>
        public Calculator3WayMatch()
        {
        }

        /// <summary>
        /// ValueThreshold is not set here and stays 0, which IsSame treats as a 0.01 tolerance.
        /// </summary>
        public Calculator3WayMatch(string activity1Name, string activity2Name, string activity3Name, string quantityColumnName, string valueColumnName)
        {
            Activity1Name = activity1Name;
            Activity2Name = activity2Name;
            Activity3Name = activity3Name;
            QuantityColumnName = quantityColumnName;
            ValueColumnName = valueColumnName;
        }

        /// <summary>
        /// The first activity for the matching.
        /// </summary>
        public string Activity1Name { get; set; }

        /// <summary>
        /// The second activity for the matching.
        /// </summary>
        public string Activity2Name { get; set; }

        /// <summary>
        /// The three activity names also become column names in both output tables, so two equal
        /// names would make DataTable.Columns.Add throw.
        /// </summary>
        public string Activity3Name { get; set; }

        /// <summary>
        /// Event column summed by GetQuantity for each activity; events whose value is null add
        /// nothing.
        /// </summary>
        public string QuantityColumnName { get; set; }

        /// <summary>
        /// Event column summed by GetValue for each activity, with the same null handling as the
        /// quantity column.
        /// </summary>
        public string ValueColumnName { get; set; }

        /// <summary>
        /// The amount of difference that is allowed between similar values.  For example, if rounded values are entered in the test system we might 
        /// use a 0.01 difference to allow for rounding errors.
        /// </summary>
        public double ValueThreshold { get; set; } = 0;

        /// <summary>
        /// Builds a new view over the same CaseTable holding only the rows with at least one event
        /// of the given activity; the input view's Rows are not changed. If no row matches, the
        /// returned view is empty.
        /// </summary>
        public static SuperCaseView FilterOutCasesWithMissingActivity(SuperCaseView caseView, dynamic ActivityValue)
        {
            var retVal = new SuperCaseView(caseView.CaseTable);
            var rows = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityValue).Any());
            if (rows.Any())
            {
                retVal.Rows.AddRange(rows.ToArray());
            }
            return retVal;
        }

        /// <summary>
        /// Raised once, with 100, after both tables are built in Calculate.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public ThreeWayMatchResult Calculate(SuperCaseView caseView)
        {
            ThreeWayMatchResult retVal = new ThreeWayMatchResult();
            ArgumentNullException.ThrowIfNull(Activity1Name, nameof(Activity1Name));
            ArgumentNullException.ThrowIfNull(Activity2Name, nameof(Activity2Name));
            ArgumentNullException.ThrowIfNull(Activity3Name, nameof(Activity3Name));

            // Each pass narrows the previous result, so after three passes only cases with all
            // three activities remain. A missing activity therefore never enters the comparison as
            // a 0 total that would show up as a mismatch.
            caseView = FilterOutCasesWithMissingActivity(caseView, Activity1Name);
            caseView = FilterOutCasesWithMissingActivity(caseView, Activity2Name);
            caseView = FilterOutCasesWithMissingActivity(caseView, Activity3Name);

            var valueList = new List<ThreeWayRow>();
            var quantityList = new List<ThreeWayRow>();

            // Each case yields one value row and one quantity row, and a row is kept only when it
            // is not classified Same, so both lists hold only mismatches.
            foreach (var row in caseView.Rows)
            {
                var value = ConvertCaseTo3WayRowValue(row);
                if (value.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    valueList.Add(value);
                }
                var quantity = ConvertCaseTo3WayRowQuantity(row);
                if (quantity.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    quantityList.Add(quantity);
                }
            }

            // Ordering uses the signed WrongValue, so large positive differences come first and
            // large negative ones last; differences 5, -20 and 2 sort as 5, 2, -20.
            retVal.WrongQuantities = quantityList.OrderByDescending(p => p.WrongValue).ToArray();
            retVal.WrongValues = valueList.OrderByDescending(p => p.WrongValue).ToArray();

            // Each summary slot is labelled with the category whose enum value equals its
            // position, which lets the loops below find a row's slot with (int)row.WrongIndex.
            for (int index = 0; index < retVal.SummaryQuantities.Length; index++)
            {
                retVal.SummaryQuantities[index].WrongIndex = (ThreeWayCompareEnum)index;
                retVal.SummaryQuantities[index].WrongText = GetWrongText(retVal.SummaryQuantities[index].WrongIndex);
            }

            for (int index = 0; index < retVal.SummaryValues.Length; index++)
            {
                retVal.SummaryValues[index].WrongIndex = (ThreeWayCompareEnum)index;
                retVal.SummaryValues[index].WrongText = GetWrongText(retVal.SummaryValues[index].WrongIndex);
            }

            // Absolute amounts are added so that opposite differences do not cancel; rows with
            // differences -3 and +3 in one category give AbsDifferenceSummary 6 and Count 2.
            foreach (var row in retVal.WrongQuantities)
            {
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    int index = (int)row.WrongIndex;
                    retVal.SummaryQuantities[index].AbsSummary1 += Math.Abs(row.Value1);
                    retVal.SummaryQuantities[index].AbsSummary2 += Math.Abs(row.Value2);
                    retVal.SummaryQuantities[index].AbsSummary3 += Math.Abs(row.Value3);
                    retVal.SummaryQuantities[index].AbsDifferenceSummary += Math.Abs(row.WrongValue);
                    retVal.SummaryQuantities[index].Count++;
                }
            }

            foreach (var row in retVal.WrongValues)
            {
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    int index = (int)row.WrongIndex;
                    retVal.SummaryValues[index].AbsSummary1 += Math.Abs(row.Value1);
                    retVal.SummaryValues[index].AbsSummary2 += Math.Abs(row.Value2);
                    retVal.SummaryValues[index].AbsSummary3 += Math.Abs(row.Value3);
                    retVal.SummaryValues[index].AbsDifferenceSummary += Math.Abs(row.WrongValue);
                    retVal.SummaryValues[index].Count++;
                }
            }

            // Create the value table output
            DataTable valueTable = new DataTable("Value Summary");
            // The fixed column order (text, count, difference, then the three activities) matches
            // the positional indexes 0 to 5 that the row loop below writes to.
            valueTable.Columns.Add("Wrong Text", typeof(string));
            valueTable.Columns.Add("Value Count", typeof(int));
            valueTable.Columns.Add("Difference Total", typeof(double));
            valueTable.Columns.Add(Activity1Name, typeof(double));
            valueTable.Columns.Add(Activity2Name, typeof(double));
            valueTable.Columns.Add(Activity3Name, typeof(double));

            // Every summary slot produces a table row, so the table has one row per category in
            // enum order. The Same slot's row is added with no values set, so its cells stay
            // DBNull.
            foreach (var row in retVal.SummaryValues)
            {
                var dataRow = valueTable.NewRow();
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    dataRow[0] = GetWrongText(row.WrongIndex);
                    dataRow[1] = row.Count;
                    dataRow[2] = row.AbsDifferenceSummary;
                    dataRow[3] = row.AbsSummary1;
                    dataRow[4] = row.AbsSummary2;
                    dataRow[5] = row.AbsSummary3;
                }
                valueTable.Rows.Add(dataRow);
            }

            // Create the quantity table output
            DataTable quantityTable = new DataTable("Quantity Summary");
            quantityTable.Columns.Add("Wrong Text", typeof(string));
            quantityTable.Columns.Add("Quantity Count", typeof(int));
            quantityTable.Columns.Add("Difference Total", typeof(double));
            quantityTable.Columns.Add(Activity1Name, typeof(double));
            quantityTable.Columns.Add(Activity2Name, typeof(double));
            quantityTable.Columns.Add(Activity3Name, typeof(double));

            // Same layout and Same-row handling as the value table, filled from the quantity
            // summaries.
            foreach (var row in retVal.SummaryQuantities)
            {
                var dataRow = quantityTable.NewRow();
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    dataRow[0] = GetWrongText(row.WrongIndex);
                    dataRow[1] = row.Count;
                    dataRow[2] = row.AbsDifferenceSummary;
                    dataRow[3] = row.AbsSummary1;
                    dataRow[4] = row.AbsSummary2;
                    dataRow[5] = row.AbsSummary3;
                }
                quantityTable.Rows.Add(dataRow);
            }

            // Callers find the value summary at index 0 and the quantity summary at index 1.
            retVal.Tables = new DataTable[2];
            retVal.Tables[0] = valueTable;
            retVal.Tables[1] = quantityTable;

            // Update the progress 
            try
            {
                // An exception from a progress subscriber is logged and not rethrown, so the
                // computed result is still returned.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                SuperLogging.Log.Error(error, error.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Totals the value column separately for each activity's events within the case. Repeated
        /// events add up, so two events of the second activity with values 40 and 60 give it a
        /// total of 100 before the three totals are compared.
        /// </summary>
        private ThreeWayRow ConvertCaseTo3WayRowValue(SuperCaseRow caseRow)
        {
            var VALUEValue0 = GetValue(caseRow.Events.Where(p => p.Activity == Activity1Name));
            var VALUEValue1 = GetValue(caseRow.Events.Where(p => p.Activity == Activity2Name));
            var VALUEValue2 = GetValue(caseRow.Events.Where(p => p.Activity == Activity3Name));

            ThreeWayRow row = new ThreeWayRow(caseRow, VALUEValue0, VALUEValue1, VALUEValue2);
            double wrongValue;
            row.WrongIndex = GetWrongIndex(VALUEValue0, VALUEValue1, VALUEValue2, out wrongValue);
            row.WrongTextName = GetWrongText(row.WrongIndex);
            row.WrongValue = wrongValue;
            return row;
        }

        /// <summary>
        /// Same steps as the value row, applied to the quantity column.
        /// </summary>
        private ThreeWayRow ConvertCaseTo3WayRowQuantity(SuperCaseRow caseRow)
        {
            var Q0 = GetQuantity(caseRow.Events.Where(p => p.Activity == Activity1Name));
            var Q1 = GetQuantity(caseRow.Events.Where(p => p.Activity == Activity2Name));
            var Q2 = GetQuantity(caseRow.Events.Where(p => p.Activity == Activity3Name));

            ThreeWayRow row = new ThreeWayRow(caseRow, Q0, Q1, Q2);
            double wrongValue;
            row.WrongIndex = GetWrongIndex(Q0, Q1, Q2, out wrongValue);
            row.WrongTextName = GetWrongText(row.WrongIndex);
            row.WrongValue = wrongValue;
            return row;
        }

        /// <summary>
        /// Adds each non-null column value through dynamic binding, so the column must hold numbers
        /// that can be added to a double. An empty set of events gives 0.
        /// </summary>
        private double GetQuantity(IEnumerable<SuperEventRow> events)
        {
            double retVal = 0;
            foreach (var variation in events)
            {
                dynamic q = variation.GetValue(QuantityColumnName);
                if (q != null)
                {
                    retVal += q;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same summing rule as GetQuantity, reading ValueColumnName.
        /// </summary>
        private double GetValue(IEnumerable<SuperEventRow> events)
        {
            double retVal = 0;
            foreach (var variation in events)
            {
                dynamic q = variation.GetValue(ValueColumnName);
                if (q != null)
                {
                    retVal += q;
                }
            }
            return retVal;
        }

        public string SaveSettingsToString()
        {
            // Serializes the calculator's public state; LoadSettingsFromText reads back the six
            // settings it needs from that text.
            return valdetor.Engine.Helpers.ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // When deserialization yields null, the current settings are left as they are;
            // otherwise all six settings are overwritten, including ValueThreshold.
            var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Calculator3WayMatch>(text);
            if (settings != null)
            {
                Activity1Name = settings.Activity1Name;
                Activity2Name = settings.Activity2Name;
                Activity3Name = settings.Activity3Name;
                QuantityColumnName = settings.QuantityColumnName;
                ValueColumnName = settings.ValueColumnName;
                ValueThreshold = settings.ValueThreshold;
            }
        }

        /// <summary>
        /// Runs the activity frequency calculator on the view and takes the first column of its
        /// first table as the activity names, dropping null entries. It throws
        /// ArgumentNullException when the result, its tables or that first table is null.
        /// </summary>
        public static string[] GetValidActivityNames(SuperCaseView caseView)
        {
            var calculator = new CalculatorActivityFrequency();
            CalculatorOutputBase result = calculator.Calculate(caseView);
            ArgumentNullException.ThrowIfNull(result, nameof(result));
            ArgumentNullException.ThrowIfNull(result.Tables, "result.Tables");
            DataTable table = result.Tables[0];
            ArgumentNullException.ThrowIfNull(table, nameof(table));

            return table.AsEnumerable().Select(p => p.Field<string>(0)).ToArray().Where(p => p != null).Select(p => p).ToArray();
        }

        /// <summary>
        /// Returns the whole first frequency table rather than just the names, and throws when that
        /// table cannot be reached.
        /// </summary>
        public static DataTable GetValidActivityValues(SuperCaseView caseView)
        {
            var calculator = new CalculatorActivityFrequency();
            var result = calculator.Calculate(caseView);
            var retVal = result?.Tables?[0];
            ArgumentNullException.ThrowIfNull(retVal, nameof(retVal));
            return retVal;
        }

        /// <summary>
        /// Lists, in column order, the visible named event columns typed Double, Int32, Int64 or
        /// Single, which are numeric types that GetQuantity can sum.
        /// </summary>
        public static string[] GetValidQuantityColumnNames(SuperCaseView caseView)
        {
            var retVal = new List<string>();
            foreach (var column in caseView.CaseTable.Log.EventTable.ColumnList)
            {
                if (column.ColumnName != null && !column.Hidden)
                {
                    if (column.DataType == TypeEnum.Double)
                    {
                        retVal.Add(column.ColumnName);
                    }
                    else if (column.DataType == TypeEnum.Int32)
                    {
                        retVal.Add(column.ColumnName);
                    }
                    else if (column.DataType == TypeEnum.Int64)
                    {
                        retVal.Add(column.ColumnName);
                    }
                    else if (column.DataType == TypeEnum.Single)
                    {
                        retVal.Add(column.ColumnName);
                    }
                }
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Uses the same type and visibility rule as the quantity list, so both methods return the
        /// same names.
        /// </summary>
        public static string[] GetValidValueColumnNames(SuperCaseView caseView)
        {
            var retVal = new List<string>();
            foreach (var column in caseView.CaseTable.Log.EventTable.ColumnList)
            {
                if (column.ColumnName != null && !column.Hidden)
                {
                    if (column.DataType == TypeEnum.Double)
                    {
                        retVal.Add(column.ColumnName);
                    }
                    else if (column.DataType == TypeEnum.Int32)
                    {
                        retVal.Add(column.ColumnName);
                    }
                    else if (column.DataType == TypeEnum.Int64)
                    {
                        retVal.Add(column.ColumnName);
                    }
                    else if (column.DataType == TypeEnum.Single)
                    {
                        retVal.Add(column.ColumnName);
                    }
                }
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Values count as the same when they differ by strictly less than the tolerance: 0.01 when
        /// ValueThreshold is 0, otherwise ValueThreshold. With a threshold of 0.5, 3 and 3.4 match
        /// but 3 and 3.5 do not.
        /// </summary>
        private bool IsSame(double v1, double v2)
        {
            double difference = Math.Abs(v1 - v2);
            if (ValueThreshold == 0)
            {
                if (difference < 0.01)
                {
                    return true;
                }
                return false;
            }
            else
            {
                if (difference < ValueThreshold)
                {
                    return true;
                }
                return false;
            }
        }

        private ThreeWayCompareEnum GetWrongIndex(double value0, double value1, double value2, out double diffValue)
        {
            // The three pairwise checks are not transitive: with the default tolerance, 0, 0.006
            // and 0.012 give value01 and value12 true but value02 false, which falls through to
            // ActivityWrong3 with a difference of 0.012.
            bool value01 = IsSame(value0, value1);
            bool value02 = IsSame(value0, value2);
            bool value12 = IsSame(value1, value2);

            if ((value01 == true) && (value02 == true) && (value12 == true))
            {
                diffValue = 0;
                return ThreeWayCompareEnum.Same;
            }
            else if ((value01 == false) && (value12 == true))
            {
                // We can't do an all wrong calculation, because that would give us the Absolute value change
                // We want to know what the actual value change was.
                diffValue = value2 - value0;
                // Chosen when the first value differs while the second and third agree; 90, 100,
                // 100 gives ActivityWrong1 with a difference of 10.
                return ThreeWayCompareEnum.ActivityWrong1;
            }
            else if ((value01 == false) && (value02 == true))
            {
                // Chosen when the first and third values agree and the second differs; 100, 120,
                // 100 gives ActivityWrong2 with a difference of 20.
                diffValue = value1 - value0;
                return ThreeWayCompareEnum.ActivityWrong2;
            }
            else if ((value02 == false) && (value01 == true))
            {
                // Chosen when the first two values agree and the third differs; 100, 100, 80 gives
                // ActivityWrong3 with a difference of -20.
                diffValue = value2 - value0;
                return ThreeWayCompareEnum.ActivityWrong3;
            }
            // Reached only when no two values agree. The difference is the mean of the three
            // pairwise absolute gaps, so 10, 20 and 40 give (20 + 30 + 10) / 3 = 20.
            diffValue = Math.Abs(value2 - value1);
            diffValue += Math.Abs(value2 - value0);
            diffValue += Math.Abs(value1 - value0);
            diffValue /= 3.0;
            return ThreeWayCompareEnum.AllWrong;
        }

        /// <summary>
        /// Gives the row label for a category: empty for Same, "Wrong" followed by the activity
        /// name for one odd activity, "All wrong" when all three differ, and an ArgumentException
        /// for any other enum value.
        /// </summary>
        private string GetWrongText(ThreeWayCompareEnum index)
        {
            switch (index)
            {
                case ThreeWayCompareEnum.Same:
                    return string.Empty;

                case ThreeWayCompareEnum.ActivityWrong1:
                    return "Wrong " + Activity1Name;

                case ThreeWayCompareEnum.ActivityWrong2:
                    return "Wrong " + Activity2Name;

                case ThreeWayCompareEnum.ActivityWrong3:
                    return "Wrong " + Activity3Name;

                case ThreeWayCompareEnum.AllWrong:
                    return "All wrong";

                default:
                    throw new ArgumentException(null, "index");
            }
        }
    }
}
