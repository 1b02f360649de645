/*
 * Adds a boolean case column that is true when all listed attributes present in the log share one
 * value for a case, and false when any of them differs. Execute first narrows CaseColumnNames to
 * the columns that exist and needs at least two of them. It creates the target column if absent,
 * then asks CompareCaseValues for each row and writes only non-null answers. The settings
 * round-trip through JSON as the name array and the target name.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCaseCompareMultipleAttributes : IEnrichmentOperator
    {
        public string[] CaseColumnNames { get; set; }
        public string NewAttributeName { get; set; }

        [JsonIgnore]
        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // A null name list is an error, whereas a null target name quietly returns the log
            // unchanged.
            if (CaseColumnNames == null)
            {
                throw new EnrichmentErrorException($"{nameof(CaseColumnNames)} == null");
            }

            if (NewAttributeName == null)
            {
                return log;
            }

            // Names missing from the case table are dropped and the given order is kept; a name
            // listed twice stays twice and is simply compared with itself.
            List<string> usedColumnNames = new List<string>();
            foreach (var columnName in CaseColumnNames)
            {
                if (log.CaseTable.HasColumn(columnName))
                {
                    usedColumnNames.Add(columnName);
                }
            }

            // Needs two existing columns to compare: names [A, X, B] with X missing leave [A, B]
            // and go on, while [A, X] leaves [A] and returns without adding a column.
            if (usedColumnNames.Count < 2)
            {
                return log;
            }

            // An existing target column is reused, and rows whose comparison yields null keep
            // whatever value they already had.
            if (!log.CaseTable.HasColumn(NewAttributeName))
            {
                log.CaseTable.AddColumnLater(NewAttributeName, valdetor.Engine.Model.TypeEnum.Boolean, false, valdetor.Engine.Model.SuperColumnType.Data, null, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);
            }

            foreach (var caseRow in log.CaseView.Rows)
            {
                var answer = CompareCaseValues( usedColumnNames, caseRow );
                if (answer != null)
                {
                    caseRow.SetValue( NewAttributeName, answer );
                }
            }

            return log;
        }

        /// <summary>
        /// Compares each later column with the first column's value, not with its neighbour, and
        /// returns null as soon as any value is null. Because the loop keeps going after a
        /// mismatch, values 1, 2, null give null, while 1, 2, 1 give false.
        /// </summary>
        private static bool? CompareCaseValues(List<string> usedColumnNames, valdetor.Engine.Model.Super.SuperCaseRow caseRow)
        {
            bool answer = true;
            var columnName = usedColumnNames[0];

            var baseValue = caseRow.GetValue(columnName);

            if (baseValue == null)
            {
                return null;
            }

            for (int attributeCount = 1; attributeCount < usedColumnNames.Count; attributeCount++)
            {
                columnName = usedColumnNames[attributeCount];
                var compareValue = caseRow.GetValue(columnName);
                if (compareValue == null)
                {
                    return null;
                }

                if ((dynamic)compareValue != baseValue)
                {
                    answer = false;
                }
            }

            return answer;
        }

        /// <summary>
        /// Only the presence of the target column is checked.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Takes over the deserialized array reference as is; a null result leaves the current
        /// settings in place.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            OperatorCaseCompareMultipleAttributes settings = JsonConvert.DeserializeObject<OperatorCaseCompareMultipleAttributes>(text);
            if (settings != null)
            {
                this.CaseColumnNames = settings.CaseColumnNames;
                this.NewAttributeName = settings.NewAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
