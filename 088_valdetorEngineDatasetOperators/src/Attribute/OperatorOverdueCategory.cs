using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// To create a new Enrichment operator, please create a class that inherits from IEnrichmentOperator interface.
    /// At minimum the Execute, Name, OperatorName need to be implemented but in most cases you will need the other methods.
    /// </summary>
    public class OperatorOverdueCategory: IEnrichmentOperator
    {

        /// <summary>
        /// Band width in days. With 30 the bands are 1 - 30, 31 - 60, 61 - 90 and 91 - 120.
        /// </summary>
        public int CategoryLength { get; set; } = 30;
        /// <summary>
        /// Cases more than this many days overdue get MaxName instead of a numbered band.
        /// </summary>
        public int MaxValue { get; set; } = 120;
        public string NoneName { get; set; } = "Not Overdue";
        public string PostFix { get; set; } = "Days Overdue";
        /// <summary>
        /// This text is fixed and is not derived from MaxValue, so it must be edited by hand when
        /// MaxValue changes.
        /// </summary>
        public string MaxName { get; set; } = "More Than 120 Days Overdue";

        public string DaysTillDueDateColumnName { get; set; } = "DaysTillDueDate";
        public string NewAttributeName { get; set; } = "OverdueCategory";
        public string NewDisplayName { get; set; } = "Overdue Category";

        /// <summary>
        /// This operator needs to match the operator name that is in the enrichment engine dot net assembly
        /// </summary>
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Execute the log file with the current Operator
        /// </summary>
        /// <param name="log">The log file to process.</param>
        /// <param name="enrichmentBlockId">The id of the current enrichment block being executed.</param>
        /// <returns>The updated log file with the new column and calculations.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Data, null, null, NewDisplayName, DisplayFormatEnum.Text);

            // The column type decides how the raw case value is converted into a number of days.
            var column = log.GetColumn(DaysTillDueDateColumnName);

            foreach (var trace in log.CaseView.Rows)
            {
                var value = trace.GetValue(DaysTillDueDateColumnName);
                double? days = null;
                if (value != null)
                {
                    // Date-time values produce no day count, so those cases, like any unlisted
                    // type, get no category.
                    switch (column.DataType)
                    {
                        case TypeEnum.Int32:
                        case TypeEnum.Double:
                        case TypeEnum.Int64:
                            days = (double)value;
                            break;
                        case TypeEnum.DateTime:
                            break;
                    }

                    if (days != null)
                    {
                        // Zero or more days left, including the due day itself, counts as not
                        // overdue.
                        if (days >= 0)
                        {
                            trace.SetValue(NewAttributeName, NoneName);
                        }
                        else if (days < -MaxValue)
                        {
                            trace.SetValue(NewAttributeName, MaxName);
                        }
                        else
                        {
                            // Converts overdue days into band units. For example, 45 days overdue
                            // with a length of 30 gives 1.5.
                            double dayCategory = (-days.Value / CategoryLength);
                            int categoryNumber;
                            // Whole multiples stay in their own band, so 30 days gives band 1 and
                            // not 2; any fraction rounds up, so 1.5 becomes band 2.
                            if (dayCategory % 1 == 0)
                            {
                                categoryNumber = (int) dayCategory;
                            }
                            else
                            {
                                categoryNumber = (int) dayCategory + 1;
                            }

                            // Band 2 with a length of 30 gives the label "31 - 60 Days Overdue".
                            var low = (categoryNumber - 1) * CategoryLength + 1;
                            var high = categoryNumber * CategoryLength;
                            var categoryName = $"{low} - {high} {PostFix}";
                            trace.SetValue(NewAttributeName, categoryName);
                        }

                    }
                }
            }
            return log;
        }

        /// <summary>
        /// Checks if the current log already has been updated with this enrichment block.  No need to repeat.
        /// </summary>
        /// <param name="log">The log to check for modification</param>
        /// <returns>True if the log contains the case attribute already.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Load the operators settings from the json text block passed into the operator
        /// </summary>
        /// <param name="text">The text that was created by SaveSettingsToString()</param>
        public void LoadSettingsFromText(string text)
        {
            var operatorObject = JsonConvert.DeserializeObject<OperatorOverdueCategory>(text);
            CategoryLength = operatorObject.CategoryLength;
            MaxValue = operatorObject.MaxValue;
            NoneName = operatorObject.NoneName;
            PostFix = operatorObject.PostFix;
            MaxName = operatorObject.MaxName;
            DaysTillDueDateColumnName = operatorObject.DaysTillDueDateColumnName;
            NewAttributeName = operatorObject.NewAttributeName;
            NewDisplayName = operatorObject.NewDisplayName;
            NewAttributeName = operatorObject.NewAttributeName;
            NewDisplayName = operatorObject.NewDisplayName;
        }

        /// <summary>
        /// Save the settings of this block into a string that can be place into the data table and plugged back in with 
        /// </summary>
        /// <returns>
        /// A string that can be passed to LoadSettingsFromText()
        /// </returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

    }
}
