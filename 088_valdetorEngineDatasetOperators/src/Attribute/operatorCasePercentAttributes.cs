/*
 * Derives a case attribute that holds the numerator column as a percentage of the denominator
 * column, row by row. Execute first checks that both columns exist and that the numerator is
 * Int32, Single or Double, and throws ArgumentException otherwise. It then registers the new
 * Double column and fills it for each case. Rows with a null numerator or denominator get no value
 * from this loop. Settings round-trip through JSON, and IsAlreadyCalculated reports whether the
 * target column is already on the case table.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCasePercentAttributes : IEnrichmentOperator
    {
        public string NumeratorColumnName { get; set; }

        public string DenominatorColumnName { get; set; }

        public string NewAttributeName { get; set; }

        public int? NumberOfDecimals { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (!log.HasColumn(NumeratorColumnName))
            {
                throw new ArgumentException($"Numerator Column: {NumeratorColumnName} doesn't exist");
            }
            if (!log.HasColumn(DenominatorColumnName))
            {
                throw new ArgumentException($"Denominator Column: {DenominatorColumnName} doesn't exist");
            }

            var numeratorColumn = log.CaseTable.GetColumn(NumeratorColumnName);

            // Any numerator type other than the three numeric ones below stops the operator before
            // any column is added.
            switch (numeratorColumn.DataType)
            {
                case TypeEnum.Int32:
                case TypeEnum.Single:
                case TypeEnum.Double:
                    break;

                default:
                    throw new ArgumentException($"Numerator Column: {NumeratorColumnName} has the wrong data type: {numeratorColumn.DataType}");
            }

            var sourceColumns = new string[] { NumeratorColumnName, DenominatorColumnName };

            // Both input columns are recorded as sources of the new column; no source activities
            // are given.
            var newPercentColumn = log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Double, false, SuperColumnType.Derived, sourceColumns, null, NewAttributeName, DisplayFormatEnum.Number2);

            foreach (var caseRow in log.CaseView.Rows)
            {
                var numerator = caseRow.GetValue(NumeratorColumnName);

                var denominator = caseRow.GetValue(DenominatorColumnName);

                if (numerator != null && denominator != null)
                {
                    // A zero or negative denominator gives null rather than a percentage.
                    if (denominator > 0)
                    {
                        double x = 100;
                        // Example: numerator 1 and denominator 3 give 100 * 1 / 3 = 33.333...,
                        // which is stored as 33.33 when NumberOfDecimals is 2.
                        var percent = (x * (double)numerator) / (double)denominator;
                        if (NumberOfDecimals != null)
                        {
                            caseRow.SetValue(NewAttributeName, Rounding.Round((double)percent, (int)NumberOfDecimals));
                        }
                        else
                        {
                            // With no NumberOfDecimals, the unrounded percentage is stored as a
                            // float.
                            caseRow.SetValue(NewAttributeName, (float)percent);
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

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }


        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorCasePercentAttributes>(text);
            // Every setting, NumberOfDecimals included, is replaced by the parsed value, so a
            // field absent from the text becomes null.
            NumeratorColumnName = settings.NumeratorColumnName;
            DenominatorColumnName = settings.DenominatorColumnName;
            NewAttributeName = settings.NewAttributeName;
            NumberOfDecimals = settings.NumberOfDecimals;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
