/*
 * Divides one numeric column by another, can scale the quotient by a factor, and stores the result
 * as a new Double column. The new column goes into the event table if either operand comes from
 * events, and into the case table otherwise. An optional filter list narrows which cases are
 * processed, and cases it leaves out get no value. Values are read through ForceToDouble with Days
 * as the unit for TimeSpan data. The filter is saved as a nested settings string inside this
 * operator's JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Types;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using valdetor.Engine.SuperMath;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator;



namespace valdetor.Engine.Enrichment.Operators.Case.Math
{
    public class OperatorDivideAtributes : IEnrichmentOperator
    {
        #region CalculatorSettings

        public string NumeratorColumnName { get; set; }

        public string DenominatorColumnName { get; set; }

        /// <summary>
        /// When null, the quotient is stored unscaled. For example, 10 / 4 with a factor of 100
        /// gives 250.
        /// </summary>
        public double? MultFactor { get; set; }

        public string NewAttributeName { get; set; }

        /// <summary>
        /// A simple version of the filter settings string, this is the actual filter
        /// </summary>
        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        #endregion


        public string OperatorName => GetType().Name;
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
			// Blank names are treated as configuration errors and throw, while columns that are
			// missing from the log simply leave the log unchanged further down.
			if (string.IsNullOrWhiteSpace(NewAttributeName))
				throw new EnrichmentErrorException("NewAttributeName == null");


            if (string.IsNullOrWhiteSpace(NumeratorColumnName))
                throw new EnrichmentErrorException("NumeratorColumnName == null");


            if (string.IsNullOrWhiteSpace(DenominatorColumnName))
                throw new EnrichmentErrorException("DenominatorColumnName == null");


            //Checks if the columns exist
            if (!log.HasColumn(NumeratorColumnName))
                return log;


            if (!log.HasColumn(DenominatorColumnName))
                return log;


            var numerator = log.GetColumn(NumeratorColumnName);
            var denominator = log.GetColumn(DenominatorColumnName);

            if (numerator == null || denominator == null)
                return log;

            // Only the numerator's type is checked here. A wrong type raises ArgumentException
            // rather than EnrichmentErrorException.
            switch (numerator.DataType)
            {
                case TypeEnum.Double:
                case TypeEnum.Int32:
                case TypeEnum.Int64:
                case TypeEnum.TimeSpan:
                    break;

                default:
                    throw new ArgumentException($"Numerator Column: {NumeratorColumnName} has the wrong data type: {numerator.DataType}");
            }

            string[] sourceColumns = new string[] { NumeratorColumnName, DenominatorColumnName };

            var caseView = log.CaseView;

            // An empty filter list means every case in the log is processed.
            if (FilterList.List.Count > 0)
                caseView = FilterList.Execute(log.CaseView);

            // When either operand is event-level, the result is stored per event. A case-level
            // operand is read from the owning case and reused for each of that case's events.
            if (numerator.Source == SourceEnum.Event || denominator.Source == SourceEnum.Event)
            {
                //Adds a new column if one does not exist
                if (!log.HasColumn(NewAttributeName))
                    log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Double, false, SuperColumnType.Data, sourceColumns, null, NewAttributeName, DisplayFormatEnum.Number);

                foreach (var row in caseView.Rows)
                {
                    foreach (var e in row.Events)
                    {
                        double? numeratorValue;

                        if (numerator.Source == SourceEnum.Event)
                            numeratorValue = e.ForceToDouble(numerator, TimeSpanDurationTypeEnum.Days);
                        else
                            numeratorValue = row.ForceToDouble(numerator, TimeSpanDurationTypeEnum.Days);

                        double? denominatorValue;

                        if (denominator.Source == SourceEnum.Event)
                            denominatorValue = e.ForceToDouble(denominator, TimeSpanDurationTypeEnum.Days);
                        else
                            denominatorValue = row.ForceToDouble(denominator, TimeSpanDurationTypeEnum.Days);

                        // An event whose numerator or denominator is missing, or whose division
                        // yields null, keeps no value.
                        if (numeratorValue.HasValue && denominatorValue.HasValue)
                        {
                            var value = DivideSafely(numeratorValue.Value, denominatorValue.Value);
                            if (value != null)
                                e.SetValue(NewAttributeName, value.Value);
                        }
                    }
                }
            }
            else
            {
                //Adds a new column if one does not exist
                if (!log.HasColumn(NewAttributeName))
                    log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Double, false, SuperColumnType.Data, sourceColumns, null, NewAttributeName, DisplayFormatEnum.Number);

                // Both operands are case-level here, so there is one result per case.
                foreach (var row in caseView.Rows)
                {
                    var numeratorValue = row.ForceToDouble(numerator, TimeSpanDurationTypeEnum.Days);

                    var denominatorValue = row.ForceToDouble(denominator, TimeSpanDurationTypeEnum.Days);

                    if (numeratorValue.HasValue && denominatorValue.HasValue)
                    {
                        var value = DivideSafely(numeratorValue.Value, denominatorValue.Value);
                        if (value != null)
                            row.SetValue(NewAttributeName, value.Value);
                    }
                }
            }


            return log;
        }

        /// <summary>
        /// Returns null for a zero denominator, so callers skip that row instead of storing
        /// infinity or NaN. The division and scaling are done in double, and the result is narrowed
        /// to float only at the end.
        /// </summary>
        private float? DivideSafely(double numerator, double denominator)
        {
            if (denominator == 0)
                return null;

            double value = numerator / denominator;

            if (MultFactor.HasValue)
				value = value * MultFactor.Value;
            

            return (float)value;
        }


        /// <summary>
        /// Lists visible Double, Int32 and Int64 columns as operand choices. With no source this
        /// covers all tables, with Event only the event table, and with any other value the case
        /// table.
        /// </summary>
        public static SuperColumn[] GetValidAttributes(SuperCaseView caseView, SourceEnum? sourceEnum = null)
        {
            if (sourceEnum == null)
                return caseView.Log.GetAllColumns().Where(column => (column.DataType == TypeEnum.Double ||
                                                                    column.DataType == TypeEnum.Double ||
                                                                    column.DataType == TypeEnum.Int32 ||
                                                                    column.DataType == TypeEnum.Int64) && column.Hidden == false).ToArray();

            if (sourceEnum == SourceEnum.Event)
                return caseView.Log.EventTable.ColumnList.Where(column => (column.DataType == TypeEnum.Double ||
                                                                           column.DataType == TypeEnum.Double ||
                                                                           column.DataType == TypeEnum.Int32 ||
                                                                           column.DataType == TypeEnum.Int64) && column.Hidden == false).ToArray();

            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Double ||
                                                                  column.DataType == TypeEnum.Double ||
                                                                  column.DataType == TypeEnum.Int32 ||
                                                                  column.DataType == TypeEnum.Int64) && column.Hidden == false).ToArray();
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Looks only at the case table, so a result that was written to the event table is not
            // seen here.
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // MultFactor is copied even when it is null, which clears any scale factor that was
            // set before. The filter is reloaded only when a filter string was saved.
            var operatorDivide = JsonConvert.DeserializeObject<OperatorDivideAtributes>(text);
            if (operatorDivide != null)
            {
                NumeratorColumnName = operatorDivide.NumeratorColumnName;
                DenominatorColumnName = operatorDivide.DenominatorColumnName;
                NewAttributeName = operatorDivide.NewAttributeName;
                MultFactor = operatorDivide.MultFactor;

                if (operatorDivide.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(operatorDivide.FilterListSettings);
            }
        }

        public string SaveSettingsToString()
        {
            // Brings the settings string up to date with the live filter before serializing, so
            // the saved JSON reflects the current filter.
            FilterListSettings = FilterList.SaveSettingsToString();

            return ValdetorJson.SerializeObject(this);
        }

    }
}
