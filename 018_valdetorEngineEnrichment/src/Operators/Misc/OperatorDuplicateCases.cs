using System;
using Newtonsoft.Json;
using Serilog;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment.Operators.Misc
{
    /// <summary>
    /// Appends copies of every existing case under new case ids, each with copies of that case's
    /// events; the original cases stay in place.
    /// </summary>
    public class OperatorDuplicateCases : IEnrichmentOperator
    {
        /// <summary>
        /// Gets or sets the number of copies to create for each case.
        /// </summary>
        public int NumberOfCopies { get; set; } = 1;

        /// <summary>
        /// Gets the name of this operator.
        /// </summary>
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Executes this operator against a log.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <param name="enrichmentBlockId">The id of the block that is being executed.</param>
        /// <param name="executionSettings">The execution settings for the enrichment.</param>
        /// <returns>The transformed event log.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            CreateCopiedCasesInLog(log, NumberOfCopies);
            return log;
        }

        /// <summary>
        /// With NumberOfCopies 2 and 10 cases, the case table grows to 30 rows: the 10 originals
        /// plus 2 copies of each. Zero or a negative count adds no cases but still finishes the
        /// tables.
        /// </summary>
        private static void CreateCopiedCasesInLog(SuperLog eventLog, int numberOfCopies)
        {
            ArgumentNullException.ThrowIfNull(eventLog, nameof(eventLog));
            var caseView = eventLog.CaseView;
            // Capacity is reserved once up front for originals plus all copies, so adding rows
            // does not grow the table piece by piece.
            eventLog.CaseTable.ExpandRowCapacity((numberOfCopies + 1) * caseView.Rows.Count);
            var numRowCases = (numberOfCopies + 1) * caseView.GetEventCount();
            eventLog.EventTable.ExpandRowCapacity(numRowCases);
            for (var indexCounter = 1; indexCounter <= numberOfCopies; ++indexCounter)
            {
                // Copies are made in passes of the whole view: first every case with suffix _2,
                // then every case with suffix _3, and so on.
                foreach (var caseRow in caseView.Rows)
                {
                    AddCaseRow(eventLog, caseRow, indexCounter);
                }
            }

            // Runs once after all rows are added, so views and derived columns are rebuilt a
            // single time rather than once per copy.
            eventLog.FinishTables(false);
        }

        /// <summary>
        /// Copies every case column except the built-in activity case count, which comes from the
        /// events. Null source values are left unset.
        /// </summary>
        private static void AddCaseRow(SuperLog log, SuperCaseRow caseRow, int indexCounter)
        {
            var newCaseRow = log.GetNextCase();
            foreach (var column in log.CaseTable.ColumnList)
            {
                if (column.ColumnType != SuperColumnType.Calculated)
                {
                    var value = caseRow.GetValue(column.ColumnName);
                    if (value is not null)
                    {
                        if (column.ColumnName == log.CaseTable.CaseIdColumnName)
                        {
                            ArgumentNullException.ThrowIfNull(column.ColumnName, nameof(column.ColumnName));
                            // Copy number 1 gets suffix _2, so case "A" becomes "A_2", then "A_3";
                            // the unsuffixed original counts as the first. A case id that already
                            // ends in such a suffix can produce a duplicate id.
                            newCaseRow.SetValue(column.ColumnName, $"{value}_{indexCounter + 1}");
                        }
                        else
                        {
                            newCaseRow.SetValue(column.ColumnName, value);
                        }
                    }
                }
            }

            foreach (var eventRow in caseRow.Events)
            {
                AddNewEventRow(log, newCaseRow, eventRow);
            }
        }

        /// <summary>
        /// Hidden columns and the activity case count are skipped, so only visible stored event
        /// values are copied to the new event.
        /// </summary>
        private static void AddNewEventRow(SuperLog log, SuperCaseRow newCaseRow, SuperEventRow eventRow)
        {
            var newEventRow = log.GetNextEventRowForACase(newCaseRow);

            foreach (var column in log.EventTable.ColumnList)
            {
                if (column.ColumnType == SuperColumnType.Calculated || column.Hidden)
                {
                    continue;
                }

                var baseEvent = eventRow.GetValue(column.ColumnName);
                if (baseEvent is not null)
                {
                    newEventRow.SetValue(column.ColumnName, baseEvent);
                }
            }
        }

        /// <summary>
        /// Saves the current settings for this enrichment to text for Json
        /// </summary>
        /// <returns>A string with the Json parameterized settings for this enrichment.</returns>
        public string SaveSettingsToString()
        {
            var settings = JsonSuperConverter.SerializeObject(this);
            return settings;
        }

        /// <summary>
        /// Loads the enrichment settings
        /// </summary>
        /// <param name="text">The Json text as a string with the settings for this enrichment.</param>
        public void LoadSettingsFromText(string text)
        {
            // Only NumberOfCopies is taken from the settings; a null result leaves the current
            // value.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorDuplicateCases>(text);
            if (operatorSettings != null)
            {
                NumberOfCopies = operatorSettings.NumberOfCopies;
            }
        }

        /// <summary>
        /// Provides the ability to check if an operator is already calculated and
        /// has the resulting data stored in the SuperLog.
        /// This is the default which tells the enrichment to always run this operator.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <returns>True if the operator is already calculated and the resulting data is already part of the log.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }
    }
}
