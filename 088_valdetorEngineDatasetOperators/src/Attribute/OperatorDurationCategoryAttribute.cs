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
    /// Represents an operator that categorizes each case as long or short compared to the median case duration.
    /// </summary>
    public class OperatorDurationCategoryAttribute : IEnrichmentOperator
    {
        /// <summary>
        /// Is the name of the attribute that contains the case duration category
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
            // The median is taken only over cases that have a calculated case duration. Cases
            // without one do not shift the split point.
            TimeSpan durationTimeSpanMedian = SuperStatistics.Median(
                    (from sCase in log.CaseView.Rows
                        select new
                            {caseRow = sCase, duration = sCase.GetValue("~calc~CaseDuration") as TimeSpan?}
                         into c
                        where c.duration.HasValue select c.duration.Value).ToArray());

            // The column has the object type because the values written to it are the strings Long
            // and Short.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Unknown, false, SuperColumnType.Data, new string[] { "ActivityTime" }, null, NewAttributeName, DisplayFormatEnum.Text);

            foreach (var sCase in log.CaseView.Rows)
            {
                // Cases without a duration get no category and their value stays empty.
                if ((sCase.GetValue("~calc~CaseDuration") as TimeSpan?).HasValue)
                {
                    // Only durations strictly greater than the median count as Long. A duration
                    // equal to the median is Short, so Short can hold more than half of the cases.
                    if ((sCase.GetValue("~calc~CaseDuration") as TimeSpan?) > durationTimeSpanMedian)
                    {
                        sCase.SetValue(NewAttributeName, "Long");
                    }
                    else
                    {
                        sCase.SetValue(NewAttributeName, "Short");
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
            return log.CaseTable.HasColumn(NewAttributeName);
        } // IsAlreadyCalculated


        /// <summary>
        /// Loads settings for the operator from a text string
        /// </summary>
        /// <param name="text">Is the settings string to be loaded</param>
        public void LoadSettingsFromText(string text)
        {
            // Set settings for the operator 
            OperatorGreaterThanActivityAttribute settings = JsonConvert.DeserializeObject<OperatorGreaterThanActivityAttribute>(text);
            // The text is read into another operator type and only NewAttributeName is copied, so
            // that type must keep a property with the same JSON name.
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
