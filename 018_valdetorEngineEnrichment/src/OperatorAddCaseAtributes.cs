using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Discovery;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// This enrichment operator adds up case attributes. The sum is then stored in the new case attribute that you specify.
    /// </summary>
    public class OperatorAddCaseAtributes: IEnrichmentOperator
    {
        #region AttributeNames - Name of attributes

        /// <summary>
        /// A list of case attributes to add up
        /// </summary>
        public string[] AttributeNames { get; set; }

        #endregion

        #region NewAttributeName - New attribute name

        /// <summary>
        /// New case attribute name.
        /// </summary>
        public string NewAttributeName { get; set; }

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
        /// Executes the operator
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns></returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrWhiteSpace(NewAttributeName) == true)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }

            if (AttributeNames == null)
            {
                throw new EnrichmentErrorException("AttributeNames == null");
            }

            // The result is a whole number unless any source column is floating point, in which
            // case the whole sum becomes floating point.
            TypeEnum resultType = TypeEnum.Int64;
            foreach (string columnName in AttributeNames)
            {
                SuperColumn superColumn = log.CaseTable.GetColumn(columnName);
                // A name not present in the case table gives a column that is dereferenced here,
                // so every listed attribute must exist.
                if (superColumn.DataType == TypeEnum.Double || superColumn.DataType == TypeEnum.Single)
                {
                    resultType = TypeEnum.Double;
                }
            }

            // The existence check is on the log, and the column records the source attributes it
            // was derived from.
            if ( ! log.HasColumn(NewAttributeName))
            {
                log.CaseTable.AddColumnLater(NewAttributeName, resultType, false, Model.SuperColumnType.Calculated, AttributeNames, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Number);
            }

            SuperCaseView caseView = log.CaseView;

            // Unfiltered cases are skipped and keep the column default rather than getting a sum.
            if (FilterList.List.Count > 0)
            {
                caseView = FilterList.Execute(log.CaseView);
            }

            if (resultType == TypeEnum.Int64)
            {
                // now we do the calculations
                foreach (var caseRow in caseView.Rows)
                {
                    long value = 0;
                    foreach (string columnName in AttributeNames)
                    {
                        // Null attributes count as zero, so a case with all values missing gets 0,
                        // not null.
                        if (caseRow.GetValue(columnName) != null)
                        {
                            dynamic number = caseRow.GetValue(columnName);
                            // The runtime type decides the addition; Int and Long values add into
                            // the long total, for example 3 + 4 gives 7.
                            value += number;
                        }
                    }
                    caseRow.SetValue(NewAttributeName, value);
                }
            }
            else
            {
                // now we do the calculations
                foreach (var caseRow in caseView.Rows)
                {
                    double value = 0;
                    foreach (string columnName in AttributeNames)
                    {
                        if (caseRow.GetValue(columnName) != null)
                        {
                            dynamic number = caseRow.GetValue(columnName);
                            // Accumulated as double, matching the Double column type.
                            value += (double)number;
                        }
                    }
                    caseRow.SetValue(NewAttributeName, value);
                }
            }

            return log;
        }

        /// <summary>
        /// Gets all of the valid column names that will work with this enrichment operator
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static string[] GetValidAttributeNames(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Single || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64) && !column.Hidden).Select(column => column.ColumnName).ToArray();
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
            OperatorAddCaseAtributes serialized = JsonConvert.DeserializeObject< OperatorAddCaseAtributes > (text);
            if ( serialized != null)
            {
                AttributeNames = serialized.AttributeNames;
                NewAttributeName = serialized.NewAttributeName;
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
