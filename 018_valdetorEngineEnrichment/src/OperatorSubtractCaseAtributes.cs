using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Discovery;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// This enrichment operator lets the user subtract one attribute value from another.
    /// </summary>
    public class OperatorSubtractCaseAtributes: IEnrichmentOperator
    {
        #region ColumnName - Name of the column to subtract from

        /// <summary>
        /// The column name of the value to subtract from.
        /// </summary>
        public string ColumnName { get; set; }

        #endregion

        #region MinusColumnName - Name of the column to subtract

        /// <summary>
        /// The column name of the value to subtract.
        /// </summary>
        public string MinusColumnName { get; set; }

        #endregion

        #region NewAttributeName - New attribute name

        /// <summary>
        /// New case attribute name.
        /// </summary>
        public string NewAttributeName { get; set; }

        #endregion

        #region NumberOfDecimals - the number of decimals to round to or null if not rounding.

        /// <summary>
        /// Number of decimals. If null, no rounding takes place.
        /// </summary>
        public int? NumberOfDecimals { get; set; }
        #endregion

        /// <summary>
        /// The filter list Settings used by this operator
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// The name of the operator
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
        /// Invokes the enrichment operator to update a new enriched log
        /// </summary>
        /// <param name="log">The log to enrich with the difference value</param>
        /// <param name="enrichmentBlockId">The block id of the enrichment operator block</param>
        /// <param name="executionSettings">Enrichment execution settings passed on the invocation of the operator</param>
        /// <returns>The log with the difference calculated for each case</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrWhiteSpace(ColumnName) == true)
            {
                throw new EnrichmentErrorException("ColumnName == null");
            }

            if (string.IsNullOrWhiteSpace(MinusColumnName) == true)
            {
                throw new EnrichmentErrorException("MinusColumnName == null");
            }

            if (string.IsNullOrWhiteSpace(NewAttributeName) == true)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }

            // Defaults to Int when both columns are whole numbers; any floating-point column makes
            // the result Double, and two dates or two durations give a Time result. A date or
            // duration paired with any other type is rejected.
            TypeEnum resultType = TypeEnum.Int32;
            // Both columns must exist; their types are read before any row is touched.
            SuperColumn column1 = log.CaseTable.GetColumn(ColumnName);
            SuperColumn column2 = log.CaseTable.GetColumn(MinusColumnName);
            if ((column1.DataType == TypeEnum.DateTime || column1.DataType == TypeEnum.TimeSpan || column2.DataType == TypeEnum.DateTime || column2.DataType == TypeEnum.TimeSpan) && column1.DataType != column2.DataType)
            {
                throw new EnrichmentErrorException("ColumnName and MinusColumnName types do not match");
            }
            if (column1.DataType == TypeEnum.Double || column1.DataType == TypeEnum.Single || column2.DataType == TypeEnum.Double || column2.DataType == TypeEnum.Single)
            {
                resultType = TypeEnum.Double;
            }
            else if (column1.DataType == TypeEnum.DateTime && column2.DataType == TypeEnum.DateTime)
            {
                resultType = TypeEnum.TimeSpan;
            }
            else if (column1.DataType == TypeEnum.TimeSpan && column2.DataType == TypeEnum.TimeSpan)
            {
                resultType = TypeEnum.TimeSpan;
            }
            

            if (!log.HasColumn(NewAttributeName))
            {
                // The display format is taken from the first column, so the difference shows like
                // the value it was subtracted from.
                log.CaseTable.AddColumnLater(NewAttributeName, resultType, false, Model.SuperColumnType.Calculated, new string[] {ColumnName, MinusColumnName}, null, 
                    NewAttributeName, column1.DisplayFormat);
            }

            SuperCaseView caseView = log.CaseView;

            if (FilterList.List.Count > 0)
            {
                caseView = FilterList.Execute(log.CaseView);
            }


            // now we do the calculations
            if (resultType == TypeEnum.Int32)
            {
                foreach (var caseRow in caseView.Rows)
                {
                    dynamic value1 = caseRow.GetValue(ColumnName);
                    dynamic value2 = caseRow.GetValue(MinusColumnName);

                    if ((value1 != null) && (value2 != null))
                    {
                        // Subtracted in long, then narrowed to int on storage, so a difference
                        // outside the int range wraps.
                        long result = (long)value1 - (long)value2;
                        caseRow.SetValue(NewAttributeName, (int)result);
                    }
                    else
                    {
                        // A missing value on either side writes an explicit null, overwriting any
                        // earlier result for that case.
                        caseRow.SetValue(NewAttributeName, null);
                    }
                }
            }
            else if (resultType == TypeEnum.TimeSpan)
            {
                // Two dates subtract to a duration, for example the 5th minus the 2nd gives three
                // days.
                if ((column1.DataType == TypeEnum.DateTime) && (column2.DataType == TypeEnum.DateTime))
                {
                    foreach (var caseRow in caseView.Rows)
                    {
                        // A value that is not a DateTime reads as null here and the result is
                        // null.
                        DateTime? value1 = caseRow.GetValue(ColumnName) as DateTime?;
                        DateTime? value2 = caseRow.GetValue(MinusColumnName) as DateTime?;

                        if ((value1.HasValue) && (value2.HasValue))
                        {
                            TimeSpan? result = value1 - value2;
                            caseRow.SetValue(NewAttributeName, result);
                        }
                        else
                        {
                            caseRow.SetValue(NewAttributeName, null);
                        }
                    }
                }
                else if ((column1.DataType == TypeEnum.TimeSpan) && (column2.DataType == TypeEnum.TimeSpan))
                {
                    foreach (var caseRow in caseView.Rows)
                    {
                        TimeSpan? value1 = caseRow.GetValue(ColumnName) as TimeSpan?;
                        TimeSpan? value2 = caseRow.GetValue(MinusColumnName) as TimeSpan?;

                        if ((value1.HasValue) && (value2.HasValue))
                        {
                            TimeSpan? result = value1 - value2;
                            caseRow.SetValue(NewAttributeName, result);
                        }
                        else
                        {
                            caseRow.SetValue(NewAttributeName, null);
                        }
                    }
                }
            }
            else
            {
                foreach (var caseRow in caseView.Rows)
                {
                    dynamic value1 = caseRow.GetValue(ColumnName);
                    dynamic value2 = caseRow.GetValue(MinusColumnName);

                    if ((value1 != null) && (value2 != null))
                    {
                        double result = (double)value1 - (double)value2;
                        // Rounds before the float narrowing: 2.345 with 2 decimals gives 2.35, or
                        // 2.34 depending on the rounding rule Rounding.Round applies.
                        if (NumberOfDecimals != null)
                        {
                            caseRow.SetValue(NewAttributeName, (float)Rounding.Round(result, NumberOfDecimals.Value));
                        }
                        else
                        {
                            caseRow.SetValue(NewAttributeName, (float)result);
                        }
                    }
                    else
                    {
                        caseRow.SetValue(NewAttributeName, null);
                    }
                }
            }

            return log;
        }

        /// <summary>
        /// Gets all of the valid attribute names that will work with this enrichment operator
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static string[] GetValidAttributeNames(SuperCaseView caseView)
        {
            // Dates and times are offered as well as numbers, because this operator can subtract
            // them into durations.
            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Single || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.TimeSpan || column.DataType == TypeEnum.DateTime) && !column.Hidden).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Checks to see if this Enrichment operator is already calculated on the data set.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }


        /// <summary>
        /// Loads the operator settings from a string.
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            OperatorSubtractCaseAtributes serialized = JsonConvert.DeserializeObject<OperatorSubtractCaseAtributes>( text);
            if ( serialized != null)
            {
                ColumnName = serialized.ColumnName;
                MinusColumnName = serialized.MinusColumnName;
                NewAttributeName = serialized.NewAttributeName;
                NumberOfDecimals = serialized.NumberOfDecimals;
                if (serialized.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(serialized.FilterListSettings);
                }
            }
        }


        /// <summary>
        /// Serializes the operator settings to a string.
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        #region FilterList - The filter list used to select cases for the operator

        /// <summary>
        /// The filter list of criteria used to select the cases for the operator
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        #endregion
    }
}
