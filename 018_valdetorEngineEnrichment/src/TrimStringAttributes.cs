using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Trim off any white space from the start and end of a string. 
    /// </summary>
    public class TrimStringAttributes : IEnrichmentOperator
    {
        /// <summary>
        /// The name of the enrichment operator used to execute it.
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
        /// The business logic of the enrichment operator.  It takes a SuperLog as the open log, does enrichment, then returns the log for subsequent processor. 
        /// The architectural intent is not to modify the input SuperLog rather create a new log to return to keep immute semantics.  
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns>A SuperLog - This can be the same instance as the one provided as input. </returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {

            // Columns are fetched once and reused for every case row, so the same column list and
            // the same skip rules apply to all rows in one run.
            var columns = log.GetAllColumns();
            // Every case row is visited, and event-sourced columns are then walked per event of
            // that row, so cost grows with cases times columns plus events.
            foreach (var row in log.CaseView.Rows)
            {
                foreach (var column in columns)
                {
                    FixValueIfNeeded(row, column);
                }
            }

            // The same log instance is returned, with its values changed in place.
            return log;
        }

        /// <summary>
        /// Trims one column for one case row. Case columns are read from the row itself, while
        /// event columns are read from each event of the row. Values that trim to nothing become
        /// null rather than an empty string.
        /// </summary>
        private static void FixValueIfNeeded(SuperCaseRow row, SuperColumn column)
        {
            // Hidden and calculated columns are left untouched, as are values that are not
            // strings.
            if (column.Hidden == true)
            {
                // no point fixing a hidden column.
                return;
            }

            if (column.IsCalculated == true)
            {
                // no point fixing a calculated column
                return;
            }

            if (column.DataType == Engine.Model.TypeEnum.String)
            {
                if (column.Source == SourceEnum.Case)
                {
                    // this is a case attribute therefore the current row is the case.
                    var value = row.GetValue(column.ColumnName) as string;
                    // A null or non-string value is skipped, so only actual strings are ever
                    // rewritten.
                    if (value != null)
                    {
                        var trimmedValue = value.Trim();
                        // The value is written back only when trimming changed it. For example
                        // "abc" is left as is, while " abc " becomes "abc".
                        if (trimmedValue != value)
                        {
                            // the value was trimmed.
                            if (trimmedValue == string.Empty)
                            {
                                // if the value was an empty string we need to set it to null
                                ArgumentNullException.ThrowIfNull(column.ColumnName);
                                // A value made only of spaces, such as "   ", is stored as null so
                                // that blank text and missing text look the same.
                                row.SetValue(column.ColumnName, null);
                                // Returning here is harmless because a case column has exactly one
                                // value per row.
                                return;
                            }

                            ArgumentNullException.ThrowIfNull(column.ColumnName);
                            row.SetValue(column.ColumnName, trimmedValue);
                            return;
                        }
                    }
                }
                else
                {
                    // the source for this column was from the Event table. Have to loop across all events trimming the attributes.
                    foreach (var eventRow in row.Events)
                    {
                        var value = eventRow.GetValue(column.ColumnName) as string;
                        if (value != null)
                        {
                            var trimmedValue = value.Trim();
                            // Unlike the case branch there is no early return here, because every
                            // event of the row must be checked.
                            if (trimmedValue != value)
                            {
                                // the value was trimmed.
                                if (trimmedValue == string.Empty)
                                {
                                    // if the value was an empty string we need to set it to null
                                    ArgumentNullException.ThrowIfNull(column.ColumnName);
                                    eventRow.SetValue(column.ColumnName, null);
                                }
                                else
                                {
                                    ArgumentNullException.ThrowIfNull(column.ColumnName);
                                    eventRow.SetValue(column.ColumnName, trimmedValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return true if the calculation is already performed on the log and would not have to be performed again.
        /// Some operators can't be run a second time and will need to return false all the time. If the operator can be used on a log that has already been 
        /// enriched to perform the operator on the previously enriched results, it must return true to prevent the operation from being executed twice. 
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always false, so this step runs again on every pass. A second run does nothing
            // because the values are already trimmed.
            return false;
        }

        /// <summary>
        /// Load the information from the enrichment configuration. 
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            // Trim string attributes has nothing that can be configured. So no elements to load. 
        }

        /// <summary>
        /// Save the configuration specific to the enrichment operator. 
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            // Trim string attributes has nothing that can be configured. So no elements to save. 
            return string.Empty;
        }
    }
}
