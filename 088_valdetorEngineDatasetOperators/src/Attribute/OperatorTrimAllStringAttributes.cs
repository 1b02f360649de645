/*
 * Trims leading and trailing whitespace from stored string attribute values across the whole log,
 * and stores values that become empty as null. Execute walks every case row and offers each column
 * to FixValueIfNeeded. That method reads case-sourced columns from the case row and all other
 * columns from each of that case's events. Because IsAlreadyCalculated returns false, the operator
 * is reported as not yet calculated every time it is checked.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorTrimAllStringAttributes : IEnrichmentOperator
    {
        public string OperatorName { get { return GetType().Name; } }

        public string AttributeName { get; set; }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // The column list is fetched once and reused for every case row.
            var columnList = log.GetAllColumns();

            foreach (SuperCaseRow row in log.CaseView.Rows)
            {
                foreach (var column in columnList)
                {
                    FixValueIfNeeded(row, column);
                }
            }

            return log;
        }

        private static void FixValueIfNeeded(SuperCaseRow row, SuperColumn column)
        {
            // Only visible, non-calculated string columns are touched; any other column returns
            // without a change.
            if (column.Hidden == false && column.IsCalculated == false && column.DataType == TypeEnum.String)
            {
                if (column.Source == SourceEnum.Case)
                {
                    var value = row.GetValue(column.ColumnName) as string;

                    if (value != null)
                    {
                        var newValue = value.Trim();
                        // A value is written only when trimming changed it. For example, "  abc "
                        // becomes "abc", while "   " trims to empty and is stored as null instead
                        // of an empty string.
                        if (newValue != value)
                        {
                            if (newValue == string.Empty)
                            {
                                row.SetValue(column.ColumnName, null);
                            }
                            else
                            {
                                row.SetValue(column.ColumnName, newValue);
                            }
                        }
                    }
                }
                else
                {
                    // Columns not sourced from the case are handled per event, so each event of
                    // the case is trimmed by the same rules.
                    foreach (var eventRow in row.Events)
                    {
                        var value = eventRow.GetValue(column.ColumnName) as string;

                        if (value != null)
                        {
                            var newValue = value.Trim();

                            if (newValue != value)
                            {
                                if (newValue == string.Empty)
                                {
                                    eventRow.SetValue(column.ColumnName, null);
                                }
                                else
                                {
                                    eventRow.SetValue(column.ColumnName, newValue);
                                }
                            }
                        }
                    }
                }
            }
        }
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// The text is ignored, so loading leaves the properties as they are.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
