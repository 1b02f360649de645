/*
 * Assigns each case a category name by testing a numeric or date-time case attribute against an
 * ordered list of value ranges, and stores the name in a new text attribute. Execute checks the
 * settings and the source column and applies the filter. For each case with a value, it asks
 * CategoryText for the first matching range, which uses Compare for each bound. Two static helpers
 * list the columns and compare methods that can be offered, and the filter is carried through JSON
 * as FilterListSettings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.Enrichment.Operators.Lookup
{
    public class OperatorCaseRangeCategory : IEnrichmentOperator
    {
        /// <summary>
        /// The list of ranges that we will use for to set the category values for the attribute.
        /// </summary>
        public List<CategoryRangeItem> CategoryList { get; set; } = new List<CategoryRangeItem>();

        /// <summary>
        /// The name of the source attribute that will be used to calculate the values
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// The name of the new attribute that will be created that will hold the category values
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The filter that can be applied to the case attribute data
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// Serialialized Json filter data
        /// </summary>
        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public string OperatorName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// A missing setting, an absent column, an unsupported column type or an empty category
        /// list each return the log unchanged instead of throwing.
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (NewAttributeName == null)
                return log;

            if (AttributeName == null)
                return log;

            if (!log.HasColumn(AttributeName))
                return log;

            var numericAttribute = log.GetColumn(AttributeName);
            if (numericAttribute == null)
                return log;

            // add check to make sure it is numeric
            if (numericAttribute.DataType != TypeEnum.Int64 &&
                numericAttribute.DataType != TypeEnum.Double &&
                numericAttribute.DataType != TypeEnum.Int32 &&
                numericAttribute.DataType != TypeEnum.DateTime)
                {
                return log;
            }

            if (CategoryList.Count == 0)
                return log;

            // Only rows in the filtered view receive a category; other rows keep whatever the new
            // column holds.
            var filteredCaseView = FilterList.Execute(log.CaseView);

            if (!log.CaseTable.HasColumn(NewAttributeName))
                log.CaseTable.AddColumnLater (NewAttributeName, TypeEnum.String, false, SuperColumnType.Derived, null, null, NewAttributeName, DisplayFormatEnum.Text);

            foreach(var caseRow in filteredCaseView.Rows)
            { 
                var value = caseRow.GetValue(numericAttribute.ColumnName);

                // Cases with no source value are not written, while a value that matches no range
                // is written as null.
                if ( value != null)
                {
                    // The value is passed as a dynamic object to a double parameter, so the
                    // conversion to double happens at run time. A date-time has no such
                    // conversion and is compared by its ticks.
                    dynamic stringValue = CategoryText(value is DateTime dateTime ? dateTime.Ticks : value);
                    caseRow.SetValue(NewAttributeName, stringValue);
                }
            }

            return log;
        }

        /// <summary>
        /// Ranges are tried in list order and the first whose bounds hold wins, so overlapping
        /// ranges resolve to the earlier one. For example, with Low as &gt;= 0 and &lt; 10 followed
        /// by High as &gt;= 10, the value 12 fails Low's second bound, the loop continues and High
        /// is returned. For -5 nothing matches and null is returned.
        /// </summary>
        private string CategoryText(double value)
        {
            foreach (var item in CategoryList)
            {
                if (Compare(value, item.Value1, item.CompareMethod1))
                {
                    // The second bound applies only when both its value and its compare method are
                    // set; a value without a method leaves the first bound to decide alone.
                    if (item.Value2.HasValue)
                    {
                        if (item.CompareMethod2.HasValue)
                        {
                            if (Compare(value, item.Value2.Value, item.CompareMethod2.Value) == false)
                                continue;
                            return item.Name;
                        }
                    }
                    return item.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Compare methods outside these six fall through and yield false, so a range that uses one
        /// never matches. With a NaN value only NotEqual holds.
        /// </summary>
        private bool Compare(double value, double compareValue, CompareMethodEnum compareMethod)
        {
            switch (compareMethod)
            {
                case CompareMethodEnum.Equal:
                    if (value == compareValue)
                        return true;
                    break;
                case CompareMethodEnum.GreaterThan:
                    if (value > compareValue)
                        return true;
                    break;
                case CompareMethodEnum.GreaterThanOrEqual:
                    if (value >= compareValue)
                        return true;
                    break;
                case CompareMethodEnum.LessThan:
                    if (value < compareValue)
                        return true;
                    break;
                case CompareMethodEnum.LessThanOrEqual:
                    if (value <= compareValue)
                        return true;
                    break;
                case CompareMethodEnum.NotEqual:
                    if (value != compareValue)
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Lists visible columns of the four types Execute accepts; Execute itself also accepts
        /// hidden columns.
        /// </summary>
        public static string[] GetValidAttributeName(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => 
                                            (column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.DateTime) &&
                                            column.Hidden == false).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// The compare methods Compare handles.
        /// </summary>
        public static CompareMethodEnum[] GetValidCompareMethods()
        {
            return new[] { CompareMethodEnum.Equal, CompareMethodEnum.NotEqual, CompareMethodEnum.GreaterThan, CompareMethodEnum.GreaterThanOrEqual, CompareMethodEnum.LessThan, CompareMethodEnum.LessThanOrEqual };
        }

        /// <summary>
        /// Always false, since no record of an earlier run is kept.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // The loaded category list replaces the current one as a whole. The filter is loaded
            // into the existing FilterList, because FilterList itself is not read from the JSON.
            var loadedOperator = JsonConvert.DeserializeObject<OperatorCaseRangeCategory>(text);
            if (loadedOperator != null)
            {
                if (loadedOperator.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(loadedOperator.FilterListSettings);
                }

                this.AttributeName = loadedOperator.AttributeName;
                this.NewAttributeName = loadedOperator.NewAttributeName;
                this.CategoryList = loadedOperator.CategoryList;
            }
        }

        public string SaveSettingsToString()
        {
            // Refreshing FilterListSettings first is what carries the filter into the saved text.
            this.FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }


    }
}
