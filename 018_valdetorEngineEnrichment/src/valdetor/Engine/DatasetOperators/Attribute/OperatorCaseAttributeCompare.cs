/*
 * Adds a Boolean derived case attribute that records, for each case, how one existing case column
 * compares against a fixed value. Execute checks the settings and converts CompareValue once to
 * the source column's data type. It then registers the new column and walks every case row,
 * writing each comparison result through SafeCompare. The settings round-trip as JSON through
 * LoadSettingsFromText and SaveSettingsToString, and IsAlreadyCalculated reports whether the
 * target column already exists.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using Filter = valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCaseAttributeCompare : IEnrichmentOperator
    {
        public string ColumnName { get; set; }

        public dynamic CompareValue { get; set; }

        /// <summary>
        /// Used when the settings leave the method unset; a row is marked true when its column
        /// value is greater than CompareValue.
        /// </summary>
        public Filter.CompareMethodEnum CompareMethod { get; set; } = Filter.CompareMethodEnum.GreaterThan;

        public string NewAttributeName { get; set; }

        [JsonIgnore]
        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Each failed check only logs and returns the log unchanged, so no partial column is
            // ever added.
            if (ColumnName == null)
            {
                SuperLogging.Log.Error("OperatorCaseAttributeCompare.Execute: ColumnName is null");
                return log;
            }

            if (NewAttributeName == null)
            {
                SuperLogging.Log.Error("OperatorCaseAttributeCompare.Execute: NewAttributeName is null");
                return log;
            }

            if (!log.CaseTable.HasColumn(ColumnName))
            {
                SuperLogging.Log.Error("OperatorCaseAttributeCompare.Execute: !log.CaseTable.HasColumn(" + ColumnName + ")");
                return log;
            }

            var column = log.CaseTable.GetColumn(ColumnName);

            // The value is converted once here rather than per row. A text "42" against an Int32
            // column becomes the integer 42, so later comparisons act on numbers instead of
            // strings.
            var temporaryValue = ConvertToDataType(CompareValue, column);

            if (temporaryValue == null)
            {
                SuperLogging.Log.Error(string.Format("Couldn't convert CompareValue: {0} to datatype: {1}", CompareValue, column.DataType));
                return log;
            }

            // The converted value replaces the property itself. SafeCompare reads it from there,
            // and a later SaveSettingsToString writes the typed value.
            CompareValue = temporaryValue;

            // The new column is Boolean, has the source column as its dependency, and is
            // registered with false as an argument before any row is written.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Derived, new[] { ColumnName }, null, NewAttributeName, DisplayFormatEnum.Text);

            var errors = 0;

            foreach (SuperCaseRow row in log.CaseView.Rows)
            {
                try
                {
                    bool? result = null;
                    dynamic value = row.GetValue(ColumnName);
                    if (CompareValue == null)
                    {
                        if (CompareMethod == Filter.CompareMethodEnum.Equal && value == null)
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        if (value == null)
                        {
                            if (CompareMethod == Filter.CompareMethodEnum.Equal && CompareValue == null)
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            // A row whose source value is null is skipped by this branch and keeps
                            // no value written. Non-null values go through the dynamic comparison.
                            result = SafeCompare(value);
                        }
                    }

                    // A null result, from an unhandled compare method or a null row value, writes
                    // nothing for that row.
                    if (result != null)
                    {
                        row.SetValue(NewAttributeName, result);
                    }
                }
                catch (Exception e)
                {
                    // Every failing row is counted, but only the first 1000 are logged, which
                    // keeps a bad setting from flooding the log on large logs.
                    if (errors < 1000)
                    {
                        SuperLogging.Log.Error(e, "OperatorCaseAttributeCompare.Execute error");
                    }
                    errors++;
                }
            }

            return log;
        }

        private object ConvertToDataType(dynamic compareValue, SuperColumn column)
        {
            if (compareValue == null)
            {
                return null;
            }

            // Values that are not text, such as numbers produced by JSON deserialization, are
            // passed through unconverted and left for dynamic binding to reconcile.
            if (compareValue.GetType() != typeof(string))
            {
                return compareValue;
            }

            // Text is parsed with the parser matching the column type. A failed parse, or a type
            // with no case here, falls through to null, which makes Execute stop.
            switch (column.DataType)
            {
                case TypeEnum.String:
                    return string.Format("{0}", CompareValue);

                case TypeEnum.Int32:
                    if (int.TryParse(CompareValue, out int intValue))
                    {
                        return intValue;
                    }
                    break;

                case TypeEnum.DateTime:
                    if (DateTime.TryParse(CompareValue, out DateTime dateTimeValue))
                    {
                        return dateTimeValue;
                    }
                    break;

                case TypeEnum.Boolean:
                    if (bool.TryParse(CompareValue, out bool boolValue))
                    {
                        return boolValue;
                    }
                    break;

                case TypeEnum.Single:
                    if (float.TryParse(CompareValue, out float floatValue))
                    {
                        return floatValue;
                    }
                    break;

                case TypeEnum.Int64:
                    if (long.TryParse(CompareValue, out long longValue))
                    {
                        return longValue;
                    }
                    break;

                case TypeEnum.Guid:
                    if (Guid.TryParse(CompareValue, out Guid guidValue))
                    {
                        return guidValue;
                    }
                    break;

                // A TimeSpan column holds System.TimeSpan values, so the text is parsed as one.
                case TypeEnum.TimeSpan:
                    if (TimeSpan.TryParse(CompareValue, out TimeSpan timespanValue))
                    {
                        return timespanValue;
                    }
                    break;
            }
            return null;
        }

        private bool? SafeCompare(dynamic columnValue)
        {
            // The operators are bound at run time, so a column value and CompareValue of
            // incompatible types throw here. Execute then catches this per row.
            switch (CompareMethod)
            {
                case Filter.CompareMethodEnum.Equal:
                    return columnValue == CompareValue;

                case Filter.CompareMethodEnum.GreaterThan:
                    return columnValue > CompareValue;

                case Filter.CompareMethodEnum.GreaterThanOrEqual:
                    return columnValue >= CompareValue;

                case Filter.CompareMethodEnum.LessThan:
                    return columnValue < CompareValue;

                case Filter.CompareMethodEnum.LessThanOrEqual:
                    return columnValue <= CompareValue;

                default:
                    // Compare methods other than these five yield null, so no row receives a
                    // value.
                    return null;
            }
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Only the presence of the target column name is checked, not which operator or
            // settings produced it.
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // A fresh instance is deserialized and only the four settings are copied over. When
            // the text deserializes to null, the current settings stay untouched.
            var settings = JsonConvert.DeserializeObject<OperatorCaseAttributeCompare>(text);
            if (settings != null)
            {
                ColumnName = settings.ColumnName;
                CompareMethod = settings.CompareMethod;
                CompareValue = settings.CompareValue;
                NewAttributeName = settings.NewAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
