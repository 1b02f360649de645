using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.Enrichment.Operators.Attributes
{
    /// <summary>
    /// <para>EnrichmentSetAttributeValue</para>
    /// <para>This operator sets cases attribute to a new value</para>
    /// </summary>
    public class EnrichmentSetAttributeValue :IEnrichmentOperator
    {
        /// <summary>
        /// Get and set the Attribute name.
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// Get and set the attributeValue attribute name.
        /// </summary>
        public object AttributeValue { get; set; }

        /// <summary>
        /// The filter list is not serialized directly; its settings travel as the
        /// FilterListSettings text so they survive a save and load round trip.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Get the string value that describes the operator.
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
        /// Execute the operator.
        /// </summary>
        /// <param name="log">The event log containing the data.</param>
        /// <returns>The updated event log containing the new column.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // add the AttributeValue to cases with filter specified
            ArgumentNullException.ThrowIfNull(AttributeName, nameof(AttributeName));
            var column = log.GetColumn(AttributeName);
            if (column == null)
            {
                throw new Exception($"The column {AttributeName} does not exist in the event log");
            }

            if (AttributeValue != null)
            {
                Type desiredType = TypeHelper.GetType(column.DataType);
                // The configured value is coerced once to the column's CLR type before any row is
                // written, so every row receives the same already-converted object; this also
                // overwrites AttributeValue, so a later save stores the converted value.
                AttributeValue = ConvertToType(AttributeValue, desiredType);
            }
            var activeCaseView = log.CaseView;
            // An empty filter list means the step applies to every case in the log.
            if (FilterList.List.Count > 0)
            {
                activeCaseView = FilterList.Execute(log.CaseView);
            }
            // Event attributes are set on each event of the selected cases, case attributes on the
            // case rows themselves.
            if (column.Source == valdetor.Engine.Model.Super.SourceEnum.Event)
            {
                foreach (var superEventRow in activeCaseView.GetAllEvents())
                {
                    superEventRow.SetValue(AttributeName, AttributeValue);
                }
            }
            else
            {
                foreach (var caseRow in activeCaseView.Rows)
                {
                    caseRow.SetValue(AttributeName, AttributeValue);
                }
            }

            return log;
        }

        /// <summary>
        /// Value types need no conversion when they already match; otherwise Convert does the work,
        /// so for example the string "42" becomes 42 for an Int32 column, and a value it cannot
        /// parse throws. TimeSpan values are parsed from the value's text form.
        /// </summary>
        object ConvertToType(object attributeValue, Type desiredType)
        {
            Type attributeType = attributeValue.GetType();

            if (attributeType == desiredType)
            {
                return attributeValue;
            }

            if (desiredType == typeof(int))
            {
                return Convert.ToInt32(attributeValue);
            }

            if (desiredType == typeof(long))
            {
                return Convert.ToInt64(attributeValue);
            }

            if (desiredType == typeof(string))
            {
                return Convert.ToString(attributeValue);
            }

            if (desiredType == typeof(float))
            {
                return Convert.ToSingle(attributeValue);
            }

            if (desiredType == typeof(double))
            {
                return Convert.ToDouble(attributeValue);
            }

            if (desiredType == typeof(DateTime))
            {
                return Convert.ToDateTime(attributeValue);
            }

            if (desiredType == typeof(bool))
            {
                return Convert.ToBoolean(attributeValue);
            }

            if (desiredType == typeof(TimeSpan))
            {
                return TimeSpan.Parse(Convert.ToString(attributeValue));
            }

            // Any target type not handled above stops the step instead of writing a value of the
            // wrong type.
            throw new Exception($"The attribute value {attributeValue} cannot be converted to the desired type {desiredType}");
        }

        public static SuperColumn[] GetValidValueColumns(SuperCaseView caseView)
        {
            // Lists only visible event-table columns whose data types the step can hold, TimeSpan
            // included.
            return caseView.Log.EventTable.ColumnList
            .Where(column => (
                            // is double
                            (column.DataType == TypeEnum.Double ||
                            // is int
                             column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.Int32 ||
                            // is string
                             column.DataType == TypeEnum.String ||
                            // is DateTime
                             column.DataType == TypeEnum.DateTime ||
                            // is Bool
                             column.DataType == TypeEnum.Boolean ||
                            // is float
                             column.DataType == TypeEnum.Single ||
                             column.DataType == TypeEnum.TimeSpan) &&
                             //isHidden == false
                             (column.Hidden == false)))
            .ToArray();
        }

        /// <summary>
        /// Check to see if the results for this block of enrichment have already been calculated.
        /// No need to recalculate, the results of this enrichment will be loaded from the resulting event log.
        /// </summary>
        /// <returns>If already calculated then return true.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Load the configuration settings for the operator.
        /// </summary>
        /// <param name="text">The configuration text</param>
        public void LoadSettingsFromText(string text)
        {
            EnrichmentSetAttributeValue operatorData = (EnrichmentSetAttributeValue)JsonConvert.DeserializeObject(text, typeof(EnrichmentSetAttributeValue));
            if (operatorData != null)
            {
                AttributeName = operatorData.AttributeName;
                AttributeValue = operatorData.AttributeValue;
                FilterListSettings = operatorData.FilterListSettings;
                // The filter list is rebuilt only when saved filter settings exist; otherwise it
                // keeps whatever filters it already has.
                if (operatorData.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(operatorData.FilterListSettings);
                }
            }
        }

        /// <summary>
        /// Save the settings for the operator.
        /// </summary>
        /// <returns>The serialized configuration text.</returns>
        public string SaveSettingsToString()
        {
            // The filter list is serialized into its string property first, because FilterList
            // itself is skipped by JSON.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
