/*
 * Saves the attribute filter's settings as JSON and loads them back. It also answers which
 * columns, compare methods, activity infos and existing values can be used to set up the filter.
 * Before serializing, SaveSettingsToString records the types of CompareValue and CompareArray in
 * CompareValueType and CompareArrayType. LoadSettingsFromText then uses those stored types to
 * convert the loaded values. Column lookups check the case table first and fall back to the log's
 * event table. Progress reports go through a wrapper that caps the percentage and logs any handler
 * errors instead of letting them propagate.
 */
using Microsoft.CSharp.RuntimeBinder;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    /// <summary>
    /// FilterAttribute is a specific filter on a column.
    /// </summary>
    public partial class FilterAttributeEvents : IFilter
    {
        /// <summary>
        /// The time unit to be used for the comparisons (only applied to time periods)
        /// </summary>
        public TimeSpanDurationTypeEnum TimeSpanUnits { get; set; } = TimeSpanDurationTypeEnum.Seconds;

        /// <summary>
        /// Deserializes into a temporary instance and copies its fields onto this one, so a null
        /// result throws FilterErrorException before any field changes. CompareValue and
        /// CompareArray are converted with the type fields read from temp rather than from this
        /// instance, because this instance's type fields are only overwritten afterwards.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            FilterAttributeEvents temp = JsonConvert.DeserializeObject<FilterAttributeEvents>(text);
            if (temp == null)
            {
                throw new FilterErrorException("Failed to deserialize FilterAttributeEvents settings");
            }
            ColumnName = temp.ColumnName;
            CompareMethod = temp.CompareMethod;
            RemoveFilter = temp.RemoveFilter;
            TimeSpanUnits = temp.TimeSpanUnits;
            CompareValue = JsonHelper.ConvertToProperType(temp.CompareValue, temp.CompareValueType);
            CompareArray = JsonHelper.ConvertToProperType(temp.CompareArray, temp.CompareArrayType);
            CompareArrayType = temp.CompareArrayType;
            CompareValueType = temp.CompareValueType;
        }

        /// <summary>
        /// Saves the settings for the filter
        /// </summary>
        public string SaveSettingsToString()
        {
            // The type fields are refreshed on every save, so a value changed since the last load
            // is written with its current type. This call therefore changes the instance as well
            // as serializing it.
            CompareArrayType = JsonHelper.GetJsonType(CompareArray);
            CompareValueType = JsonHelper.GetJsonType(CompareValue);

            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Returns true for the listed scalar types, including Unknown, and false for any other
        /// TypeEnum.
        /// </summary>
        private static bool IsValidType(TypeEnum typeEnum)
        {
            if (typeEnum == TypeEnum.String)
                return true;
            if (typeEnum == TypeEnum.Int32)
                return true;
            if (typeEnum == TypeEnum.Double)
                return true;
            if (typeEnum == TypeEnum.DateTime)
                return true;
            if (typeEnum == TypeEnum.Int64)
                return true;
            if (typeEnum == TypeEnum.TimeSpan)
                return true;
            if (typeEnum == TypeEnum.Boolean)
                return true;
            if (typeEnum == TypeEnum.Unknown)
                return true;
            if (typeEnum == TypeEnum.Double)
                return true;
            return false;
        }

        /// <summary>
        /// True only for Equal and IsOneOf; every other method, including the Day comparisons,
        /// counts as a non-exact match.
        /// </summary>
        public bool IsExactMatchCompareMethod()
        {
            return (CompareMethod == CompareMethodEnum.Equal) || (CompareMethod == CompareMethodEnum.IsOneOf);
        }

        /// <summary>
        /// Keeps non-hidden columns whose data type is String, Boolean, Int32, Int64, TimeSpan,
        /// Double or DateTime, sorted by display name; hidden columns and columns of other types
        /// are left out.
        /// </summary>
        public static SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where((column) => ((column.Hidden == false) &&
                ((column.DataType == TypeEnum.String) ||
                (column.DataType == TypeEnum.Boolean) ||
                (column.DataType == TypeEnum.Int32) ||
                (column.DataType == TypeEnum.Int64) ||
                (column.DataType == TypeEnum.TimeSpan) ||
                (column.DataType == TypeEnum.Double) ||
                (column.DataType == TypeEnum.Double) ||
                (column.DataType == TypeEnum.DateTime)))).OrderBy((p) => p.DisplayName).ToArray();
        }

        /// <summary>
        /// Returns the valid compare methods for the specific column
        /// </summary>
        public static CompareMethodEnum[] GetValidCompareMethods(SuperCaseView caseView, string columnName)
        {
            List<CompareMethodEnum> results = new List<CompareMethodEnum>();
            TypeEnum type;
            // The case table is checked first, so a name present in both tables resolves to the
            // case column's type. If the name is in the case table, the event table is not
            // consulted.
            if (caseView.CaseTable.HasColumn(columnName))
            {
                type = caseView.CaseTable.GetColumn(columnName).DataType;
            }
            else
            {
                type = caseView.CaseTable.Log.EventTable.GetColumn(columnName).DataType;
            }

            // Any type without a case here yields an empty array. Numeric and TimeSpan columns get
            // Equal plus the four ordering comparisons, and only DateTime adds the Day variants.
            // For example, a DateTime column returns ten methods and a Boolean column returns only
            // Equal.
            switch (type)
            {
                case TypeEnum.String:
                    results.Add( CompareMethodEnum.Equal);
                    results.Add( CompareMethodEnum.BeginsWith);
                    results.Add( CompareMethodEnum.EndsWith);
                    results.Add( CompareMethodEnum.Contains);
                    break;
                case TypeEnum.Int32:
                case TypeEnum.Int64:
                    results.Add( CompareMethodEnum.Equal);
                    results.Add( CompareMethodEnum.GreaterThan);
                    results.Add( CompareMethodEnum.GreaterThanOrEqual);
                    results.Add( CompareMethodEnum.LessThan);
                    results.Add( CompareMethodEnum.LessThanOrEqual);
                    break;
                case TypeEnum.Double:
                case TypeEnum.TimeSpan:
                    results.Add( CompareMethodEnum.Equal);
                    results.Add( CompareMethodEnum.GreaterThan);
                    results.Add( CompareMethodEnum.GreaterThanOrEqual);
                    results.Add( CompareMethodEnum.LessThan);
                    results.Add( CompareMethodEnum.LessThanOrEqual);
                    break;
                case TypeEnum.DateTime:
                    results.Add( CompareMethodEnum.Equal);
                    results.Add( CompareMethodEnum.GreaterThan);
                    results.Add( CompareMethodEnum.GreaterThanOrEqual);
                    results.Add( CompareMethodEnum.LessThan);
                    results.Add( CompareMethodEnum.LessThanOrEqual);
                    results.Add( CompareMethodEnum.DayEqual);
                    results.Add( CompareMethodEnum.DayGreaterThan);
                    results.Add( CompareMethodEnum.DayGreaterThanOrEqual);
                    results.Add( CompareMethodEnum.DayLessThan);
                    results.Add( CompareMethodEnum.DayLessThanOrEqual);

                    break;
                case TypeEnum.Boolean:
                    results.Add( CompareMethodEnum.Equal);
                    break;
                case TypeEnum.Unknown:
                    results.Add( CompareMethodEnum.Equal);
                    break;
            }

            return results.ToArray();
        }

        /// <summary>
        /// Get the valid activity infos
        /// </summary>
        public static SuperActivityInfo[] GetValidActivityInfos(SuperCaseView caseView)
        {
            return caseView.GetAllActivityInfos();
        }

        /// <summary>
        /// Returns the values listed by a frequency calculator built with maxRows, reading the
        /// first column of the first result table as strings. Case columns take priority over event
        /// columns, and a name found in neither table throws ArgumentException.
        /// </summary>
        public static object[] GetExistingValues(SuperCaseView caseView, string columnName, int maxRows)
        {
            if (caseView.CaseTable.HasColumn(columnName))
            {
                var calculator = new CalculatorCaseFrequencyByCaseColumn(columnName, maxRows);
                return (from row in calculator.Calculate(caseView).GetFirstTable().AsEnumerable() select row.Field<string>(0)).ToArray();
            }
            if (caseView.CaseTable.Log.EventTable.HasColumn(columnName))
            {
                var calculator = new CalculatorEventFrequencyByEventColumn(columnName, maxRows);
                return (from row in calculator.Calculate(caseView).GetFirstTable().AsEnumerable() select row.Field<string>(0)).ToArray();
            }
            throw new ArgumentException("columnName");
        }

        /// <summary>
        /// Safely fires the progress event to let consumers know where we are in calculating the metrics
        /// </summary>
        public void SafelyFireProgressEvent( int percent)
        {
            try
            {
                // Only values above 100 are capped, so 150 is reported as 100; negative values
                // pass through unchanged.
                if (percent > 100)
                {
                    percent = 100;
                }
                if (ProgressEvent != null)
                {
                    ProgressEvent.Invoke(this, percent);
                }
            }
            catch (Exception err)
            {
                // Any exception raised inside the try, including one thrown by a subscriber, is
                // logged and swallowed, so progress reporting does not interrupt the calculation
                // that called it.
                Log.Error(err, err.Message ?? "");
            }
        }
    }
}
