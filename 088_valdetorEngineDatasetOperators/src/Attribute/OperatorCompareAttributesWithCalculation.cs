/*
 * Adds a calculated Single attribute measuring how far a stored result differs from a calculation
 * over two other columns: (Operator1 op Operator2) − Result, where op is add, subtract, multiply
 * or divide. Execute resolves the three columns and returns if they are not all on the same table,
 * case or event. It registers the new column on that table and dispatches to CaseOperation or
 * EventOperation. These read each row's values and pass them to CalculateDifference. Rows where
 * CalculateDifference returns null are left without a value, and differences within
 * SetToZeroThreshold are snapped to zero.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCompareAttributesWithCalculation : IEnrichmentOperator
    {
        public string Operator1ColumnName { get; set; }

        public string Operator2ColumnName { get; set; }

        /// <summary>
        /// Selects which of the four arithmetic cases CalculateDifference applies before
        /// subtracting the result value.
        /// </summary>
        public OperatorationTypeEnum OperatorationType { get; set; }

        public string ResultColumnName { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        /// <summary>
        /// Skip the calculation of the new attribute values, if any of the 3 values is 0.
        /// By default no new values are calculated, if the inut values are 0.  This makes sense beause to get a
        /// good value you need to use different calculations based on the source data, this is more oriented toward the summary data.
        /// </summary>
        public bool SkipIfAnyValueIsZero { get; set; } = true;

        /// <summary>
        /// Set a new attribute value to zero, if its within 0.01 of zero.  This allows us to fix the rounding errors.
        /// If value set to zero, no values will be set to zero.
        /// </summary>
        public double SetToZeroThreshold { get; set; } = 0.01;


        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var operator1Column = log.GetColumn(Operator1ColumnName);
            var operator2Column = log.GetColumn(Operator2ColumnName);
            var resultColumn = log.GetColumn(ResultColumnName);

            // A missing column stops the operator with ArgumentNullException before any table is
            // touched.
            ArgumentNullException.ThrowIfNull(operator1Column, "operator1Column");
            ArgumentNullException.ThrowIfNull(operator2Column, "operator2Column");
            ArgumentNullException.ThrowIfNull(resultColumn, "resultColumn");

            // This operator can't mix columns that are case columns and event columns.  So if this operator is called in this way we will exit.
            if (operator1Column.Source != operator2Column.Source || operator1Column.Source != resultColumn.Source)
            {
                // Returning here leaves the log untouched and adds no column, so
                // IsAlreadyCalculated still reports false afterwards.
                return log;
            }

            ArgumentNullException.ThrowIfNull(NewAttributeName, "NewAttributeName");
            ArgumentNullException.ThrowIfNull(Operator1ColumnName, "Operator1ColumnName");
            ArgumentNullException.ThrowIfNull(Operator2ColumnName, "Operator2ColumnName");
            ArgumentNullException.ThrowIfNull(ResultColumnName, "ResultColumnName");

            // The result column's source decides the target table; the check above guarantees the
            // two operator columns share it.
            if (resultColumn.Source == SourceEnum.Case)
            {
                var newColumn = log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated, [Operator1ColumnName, Operator2ColumnName, ResultColumnName], null, NewAttributeName, DisplayFormatEnum.Number2);
                this.CaseOperation(log, operator1Column, operator2Column, resultColumn);
            }
            else
            {
                var newColumn = log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated, [Operator1ColumnName, Operator2ColumnName, ResultColumnName], null, NewAttributeName, DisplayFormatEnum.Number2);
                this.EventOperation(log, operator1Column, operator2Column, resultColumn);
            }

            return log;
        }

        void CaseOperation(SuperLog log, SuperColumn operator1Column, SuperColumn operator2Column, SuperColumn resultColumn)
        {
            foreach (var caseRow in log.CaseView.Rows)
            {
                // If any of the three values comes back null, CalculateDifference returns null and
                // this case row is left unset.
                var operator1Value = caseRow.ForceToDouble(operator1Column);
                var operator2Value = caseRow.ForceToDouble(operator2Column);
                var resultValue = caseRow.ForceToDouble(resultColumn);

                var newValue = this.CalculateDifference(operator1Value, operator2Value, resultValue);
                if (newValue.HasValue)
                {
                    // Narrowed to float to match the Single column type registered in Execute.
                    caseRow.SetValue(NewAttributeName, (float)newValue.Value);
                }
            }
        }

        void EventOperation(SuperLog log, SuperColumn operator1Column, SuperColumn operator2Column, SuperColumn resultColumn)
        {
            foreach (var caseRow in log.CaseView.Rows)
            {
                // Every event of every case is visited, so the new event column is filled row by
                // row with the same rule as the case branch.
                foreach (SuperEventRow eventRow in caseRow.Events)
                {
                    var operator1Value = eventRow.ForceToDouble(operator1Column);
                    var operator2Value = eventRow.ForceToDouble(operator2Column);
                    var resultValue = eventRow.ForceToDouble(resultColumn);

                    var newValue = this.CalculateDifference(operator1Value, operator2Value, resultValue);
                    if (newValue.HasValue)
                    {
                        eventRow.SetValue(NewAttributeName, (float)newValue.Value);
                    }
                }
            }
        }

        private double? CalculateDifference(double? operator1Value,
            double? operator2Value,
            double? resultValue)
        {
            // Starts as null, so missing inputs or a Divide with a non-positive divisor fall
            // through and return null.
            double? difference = default;

            if (operator1Value.HasValue && operator2Value.HasValue && resultValue.HasValue)
            {
                if (SkipIfAnyValueIsZero)
                {
                    // With the default true setting, a zero anywhere, including a zero stored
                    // result, yields null instead of a difference.
                    if (operator1Value.Value == 0 || operator2Value.Value == 0 || resultValue.Value == 0)
                    {
                        return null;
                    }
                }
                switch (this.OperatorationType)
                {
                    case OperatorationTypeEnum.Add:
                        var plusResult = operator1Value.Value + operator2Value.Value;
                        // Example: 3 + 4 against a stored 8 gives 7 − 8 = −1; a negative value
                        // means the stored result is higher than the calculation.
                        difference = plusResult - resultValue.Value;
                        break;

                    case OperatorationTypeEnum.Subtract:
                        var minusResult = operator1Value.Value - operator2Value.Value;
                        difference = minusResult - resultValue.Value;
                        break;

                    case OperatorationTypeEnum.Multiply:
                        var multiplyResult = operator1Value.Value * operator2Value.Value;
                        difference = multiplyResult - resultValue.Value;
                        break;

                    case OperatorationTypeEnum.Divide:
                        // Only positive divisors are used; a zero or negative Operator2 leaves
                        // difference null and the row unset.
                        if (operator2Value.Value > 0)
                        {
                            var divideResult = operator1Value.Value / operator2Value.Value;
                            difference = divideResult - resultValue.Value;
                        }
                        break;
                }
            }

            if (difference.HasValue && SetToZeroThreshold > 0)
            {
                // Example with the default 0.01: 4 × 2.5 = 10 against 9.995 gives 0.005, below the
                // threshold, so 0 is stored; a threshold of 0 or less turns snapping off.
                if (Math.Abs(difference.Value) < SetToZeroThreshold)
                {
                    difference = 0;
                }
            }
            return difference;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializes a separate instance and copies its seven settings onto this one, so
            // settings absent from the JSON take the property initializers' defaults.
            var operatorData = JsonConvert.DeserializeObject<OperatorCompareAttributesWithCalculation>(text);
            this.Operator1ColumnName = operatorData!.Operator1ColumnName;
            this.Operator2ColumnName = operatorData.Operator2ColumnName;
            this.ResultColumnName = operatorData.ResultColumnName;
            this.OperatorationType = operatorData.OperatorationType;
            this.SkipIfAnyValueIsZero = operatorData.SkipIfAnyValueIsZero;
            this.SetToZeroThreshold = operatorData.SetToZeroThreshold;
            this.NewAttributeName = operatorData.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
