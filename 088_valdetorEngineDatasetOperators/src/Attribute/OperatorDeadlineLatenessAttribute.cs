using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Types;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using valdetor.Engine.Standards;
using valdetor.SuperLogging;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Represents an Enrichment operator that adds an attribute that shows the lateness to an activity with an attribute that contains a deadline date value
    /// </summary>
    public class OperatorDeadlineLatenessAttribute : IEnrichmentOperator
    {
        /// <summary>
        /// Determines whether the first or last occurrence of the deadline activity is used
        /// </summary>
        public FirstOrLastEnum DeadlineActivityFirstOrLast { get; set; }

        /// <summary>
        /// Is the name of the activity that contains the deadline attribute
        /// </summary>
        public string DeadlineActivityName { get; set; }

        /// <summary>
        /// Is the name of the attribute that contains the deadline
        /// </summary>
        public string DeadlineActivityAttributeName { get; set; }

        /// <summary>
        /// Is the name of the execution activity earliest activity
        /// </summary>
        public string ExecutionActivityName { get; set; }

        /// <summary>
        /// Is the execution time stamp used
        /// </summary>
        public FirstOrLastEnum ExecutionActivityFirstOrLast { get; set; }

        /// <summary>
        /// Is the name of the attribute that will contain the deadline late value in days
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// Is a human readable name for the operator
        /// </summary>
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
        /// <param name="log">The Super Log dataset to run the operator against</param>
        /// <param name="enrichmentBlockId">Is the enrichment block identifier that called this operator.</param>
        /// <param name="executionSettings">Are the dataset calculation settings</param>
        /// <returns>Returns the Super Log after the operator has been applied</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Only cases that contain at least one event of the deadline activity are visited, so
            // every other case keeps an empty value in the new column.
            var cases = from c in log.CaseView.Rows where c.Events.Where(p => p.Activity == DeadlineActivityName).Any() select c;
            // The column is registered before the loop, so each SetValue below writes into a
            // column that is already declared as a double attribute.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Double, false, SuperColumnType.Data, new string[] {DeadlineActivityAttributeName }, new string[] {DeadlineActivityName, ExecutionActivityName }, NewAttributeName, DisplayFormatEnum.Unknown);

            foreach (var sCase in cases)
            {
                // A case whose deadline attribute is null on every event is skipped, leaving the
                // new value empty for that case.
                object deadline = null;
                if (DeadlineActivityFirstOrLast == FirstOrLastEnum.First)
                {
                    // First reads the earliest non-null event value, Last the latest.
                    deadline = sCase.Events.Select(p => p.GetValue(DeadlineActivityAttributeName)).FirstOrDefault(v => v != null);
                }
                else
                {
                    deadline = sCase.GetLatestEventValueNotNull(DeadlineActivityAttributeName);
                }
                if (deadline != null)
                {
                    DateTime? executionStarted = null;
                    // First picks the earliest time of the execution activity and Last picks the
                    // latest, which sets where lateness is measured from.
                    if (ExecutionActivityFirstOrLast == FirstOrLastEnum.First)
                        executionStarted = sCase.GetFirstActivityTime(ExecutionActivityName);
                    else
                        executionStarted = sCase.GetLatestActivityTime(ExecutionActivityName);
                   
                    if (executionStarted.HasValue)
                    {
                        // A positive result means the execution came after the deadline. For
                        // example, an execution on the 12th at noon against a deadline on the 10th
                        // at midnight gives 2.5 days. The dynamic cast throws at run time if the
                        // stored deadline is not a DateTime.
                        double timeDifference = (executionStarted.Value - (DateTime)(dynamic) deadline).TotalDays;
                        // The value is stored as a float, so fractions of a day keep only single
                        // precision.
                        sCase.SetValue(NewAttributeName, (float) timeDifference );
                    }
                }
            }

            return log;
        }

        /// <summary>
        /// Determines if the operator has already been calculated, and if so, returns true and does not perform the calculation
        /// </summary>
        /// <param name="log">The Super Log dataset to run the operator against</param>
        /// <returns>Returns a boolean if the operator has already been calculated</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // The check looks only at the column name, so any existing column with that name stops
            // the operator from running again.
            return log.CaseTable.HasColumn(NewAttributeName);
        } // IsAlreadyCalculated


        /// <summary>
        /// Loads settings for the operator from a text string
        /// </summary>
        /// <param name="text">Is the settings string to be loaded</param>
        public void LoadSettingsFromText(string text)
        {
            // Set settings for the operator 
            OperatorDeadlineLatenessAttribute settings = JsonConvert.DeserializeObject<OperatorDeadlineLatenessAttribute>(text);
            // The fields are copied one by one into this instance, so any new setting has to be
            // added here too or it will be lost on load.
            this.DeadlineActivityAttributeName = settings.DeadlineActivityAttributeName;
            this.DeadlineActivityFirstOrLast = settings.DeadlineActivityFirstOrLast;
            this.DeadlineActivityName = settings.DeadlineActivityName;
            this.ExecutionActivityFirstOrLast = settings.ExecutionActivityFirstOrLast;
            this.ExecutionActivityName = settings.ExecutionActivityName;
            this.NewAttributeName = settings.NewAttributeName;
        }

        /// <summary>
        /// Saves the operator settings to a string
        /// </summary>
        /// <returns>Returns the JSON string with the settings saved in it</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
