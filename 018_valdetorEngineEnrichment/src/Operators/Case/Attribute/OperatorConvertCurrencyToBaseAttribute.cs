using System;
using valdetor.Engine.Enrichment.Operators;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.Enrichment.Operators.Case.Attribute
{
    /// <summary>
    /// <para>Convert Currency to Base Currency</para>
    /// <para>This operator calculates the equivalent of an attribute in the base currency by multiplying the Currency Conversion and a value.</para>
    /// <para>If the new currency is the already base Currency, the Attribute Value is the same.</para>
    /// </summary>
    public class OperatorConvertCurrencyToBaseAttribute :IEnrichmentOperator
    {
        /// <summary>
        /// Get and set the Attribute name.
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// Get and set the currency attribute name.
        /// </summary>
        public string CurrencyAttributeName { get; set; }
        /// <summary>
        /// Get and set currency the attribute should be converted to
        /// </summary>
        public string NewCurrency { get; set; }
        /// <summary>
        /// Get and set the new attribute name.
        /// </summary>
        public string NewAttributeName { get; set; }
        /// <summary>
        /// Get and set the new description
        /// </summary>
        public string NewAttributeDescription { get; set; }

        /// <summary>
        /// Get the string vale that describes the operator.
        /// </summary>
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
            // NewAttributeDescription is not checked because nothing in Execute reads it; it is
            // only carried through load and save.
            if ( AttributeName == null)
            {
                throw new EnrichmentErrorException("AttributeName == null");
            }
            if (CurrencyAttributeName == null)
            {
                throw new EnrichmentErrorException("CurrencyAttributeName == null");
            }
            if (NewCurrency == null)
            {
                throw new EnrichmentErrorException("NewCurrency == null");
            }
            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }


            // Checked before GetColumn so an unknown name fails with a readable message; the null
            // check below only covers GetColumn returning nothing for a name HasColumn accepts.
            if (!log.HasColumn(AttributeName))
                throw new ArgumentException(AttributeName + " is not a valid Activity or Case attribute");

            var currentColumn = log.GetColumn(AttributeName);
          
            if (currentColumn == null)
                return log;

            // if current column = EventAttribute
            if (currentColumn.Source == valdetor.Engine.Model.Super.SourceEnum.Event)
            {
                // throw exception if dataType to convert != Number
                if (!TypeHelper.IsNumber(currentColumn.DataType))
                    throw new ArgumentException($"{AttributeName} is not a valid DataType: {currentColumn.DataType}");

                // The output column is only added when absent, so running the step again reuses
                // and overwrites the existing column instead of failing on a duplicate name.
                if (!log.HasColumn(NewAttributeName))
                    log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated,
                    new string[] { AttributeName, CurrencyAttributeName }, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);

                // Event attributes are written per event across all cases, while the else branch
                // writes one value per case row.
                foreach (var superEventRow in log.CaseView.GetAllEvents())
                {
                    var currentValue = superEventRow.GetValue(AttributeName);
                    
                    // A missing amount still writes null into the new column, so a value left from
                    // an earlier run never survives for that row.
                    if (currentValue == null)
                    {
                        superEventRow.SetValue(NewAttributeName, null);
                        continue;
                    }
                   
                    dynamic currentCurrency = superEventRow.GetValue(CurrencyAttributeName);
                    // The amount is cast through dynamic so any numeric column type converts to
                    // double at run time; the currency stays dynamic so the comparison and the
                    // rate lookup bind to its runtime type.
                    float? resValue = CalculateCurrency((double)(dynamic)currentValue, currentCurrency, NewCurrency, log);
                    superEventRow.SetValue(NewAttributeName, resValue);
                }
            }
            // if current column = CaseAttribute
            else
            {
                // throw exception if dataType to convert != Number
                if (!TypeHelper.IsNumber(currentColumn.DataType))
                    throw new ArgumentException($"{AttributeName} is not a valid DataType: {currentColumn.DataType}");

                if (!log.HasColumn(NewAttributeName))
                    log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated,
                    new string[] { AttributeName, CurrencyAttributeName }, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);

                foreach (SuperCaseRow superCaseRow in log.CaseView.Rows)
                {
                    var currentValue = superCaseRow.GetValue(AttributeName);
                    
                    if (currentValue == null)
                    {
                        superCaseRow.SetValue(NewAttributeName, null);
                        continue;
                    }
                   
                    dynamic currentCurrency = superCaseRow.GetValue(CurrencyAttributeName);
                    float? resValue = CalculateCurrency((double)(dynamic)currentValue, currentCurrency, NewCurrency, log);
                    superCaseRow.SetValue(NewAttributeName, resValue);
                }
            }

            return log;
        }

        private static float? CalculateCurrency(double curValue, dynamic currentCurrency, string newCurrency, SuperLog log)
        {
            // A missing currency, or one already equal to the target, passes the amount through
            // unchanged, so no exchange rate is needed for those rows.
            if ((currentCurrency == null) || (currentCurrency == newCurrency))
                return (float)curValue;

            else
                return log.CurrencyPairs.CalculateCurrency((float)curValue, currentCurrency, newCurrency);

        }

        /// <summary>
        /// Load the configuration settings for the operator.
        /// </summary>
        /// <param name="text">The configuration text</param>
        public void LoadSettingsFromText(string text)
        {
            // Only the settings properties are copied from the deserialized object, so this
            // instance keeps its identity; text that deserializes to null leaves the current
            // settings unchanged.
            OperatorConvertCurrencyToBaseAttribute operatorData = (OperatorConvertCurrencyToBaseAttribute)JsonConvert.DeserializeObject(text, typeof(OperatorConvertCurrencyToBaseAttribute));
            if (operatorData != null)
            {
                AttributeName = operatorData.AttributeName;
                CurrencyAttributeName = operatorData.CurrencyAttributeName;
                NewCurrency = operatorData.NewCurrency;
                NewAttributeName = operatorData.NewAttributeName;
                NewAttributeDescription = operatorData.NewAttributeDescription;
            }
        }

        /// <summary>
        /// Save the settings for the operator.
        /// </summary>
        /// <returns>The serialized configuration text.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Check to see if the results for this block of enrichment have already been calculated.
        /// No need to recalculate, the results of this enrichment will be loaded from the resulting event log.
        /// </summary>
        /// <returns>If already calculated then return true.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always false, so the conversion runs again on every execution.
            return false;
        }
    }
}
