using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using valdetor.Engine.Types;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// A filter operator which computes a boolean which is present on a combitnation of cases and events, and count the number of time it is true.
    /// </summary>
    public class OperatorBooleanCount : IEnrichmentOperator
    {
        /// <summary>
        /// The type of attribute.
        /// </summary>
        public SourceEnum AttributeType { get; set; }

        /// <summary>
        /// The list of attributes to test.
        /// </summary>
        public string[] AttributeNames { get; set; }

        /// <summary>
        /// A value which determines if you are looking for true or false values.
        /// </summary>
        public bool CountIfValue { get; set; }

        /// <summary>
        /// The name of the new calculated attribute.
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The list of filters to be applied before computing the new attribute.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// Settings for the filter lists attached to this operator.
        /// We need this one to save the Filter List Settings inside the Json class
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Gets the name of the operator which is generating the name for the calculated attribute
        /// </summary>
        [JsonIgnore]
        public string OperatorName => this.GetType().Name;

        /// <summary>
        /// Execute the enrichment operator
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns></returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName is null");
            if (AttributeNames == null)
                throw new EnrichmentErrorException("AttributeNames is null");

            //create a list of columns which should be counted ...
            var columns = new List<SuperColumn>();
            // Any value other than Case is treated as the event table, so this branch and the
            // later ones must stay in step on the same test.
            if (AttributeType == SourceEnum.Case)
            {
                // Only columns that exist on the case table and are typed Boolean are counted;
                // names that are missing or of another type are silently dropped, so a misspelt
                // name lowers the count instead of failing.
                columns = ((SuperTable)log.CaseTable).ColumnList.Where(x => AttributeNames.Contains(x.ColumnName) && x.DataType == TypeEnum.Boolean).ToList();
            }
            else
            {
                columns = ((SuperTable)log.EventTable).ColumnList.Where(x => AttributeNames.Contains(x.ColumnName) && x.DataType == TypeEnum.Boolean).ToList();
            }

            //if there were no boolean columns selected ... we just quit
            if (columns.Count == 0)
                return log;

            //add the attribute

            if (AttributeType == SourceEnum.Case)
            {
                // An existing column of that name is reused as is, so running the operator again
                // overwrites the earlier counts rather than adding a second column.
                if (!((SuperTable)log.CaseTable).HasColumn(NewAttributeName))
                {

                    log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Derived, AttributeNames, null, NewAttributeName, DisplayFormatEnum.Number);
                }
            }
            else
            {
                if (!((SuperTable)log.EventTable).HasColumn(NewAttributeName))
                {
                    log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Derived, AttributeNames, null, NewAttributeName, DisplayFormatEnum.Number);
                }
            }
            // Modification for a filter on the calculation
            var caseViewToUse = log.CaseView;

            // Filters narrow only which rows get a value; rows left out keep whatever the new
            // column held before, which is nothing on a first run.
            if (FilterList.List.Count > 0)
            {
                // The filter runs on the full case view, not on a previously filtered one, so each
                // execution starts from the same set of cases.
                caseViewToUse = FilterList.Execute(log.CaseView);
            }


            //loop through the cases and calculate the values .

            if (AttributeType == SourceEnum.Case)
            {
                //we just need to fix every case record
                foreach (var row in caseViewToUse.Rows)
                {
                    int count = 0;
                    foreach (var column in columns)
                    {
                        // A missing value or one that does not cast to bool? is skipped, never
                        // counted as false. With CountIfValue false and three columns holding
                        // true, false and null, the count is 1.
                        var value = row.GetValue(column.ColumnName) as bool?;
                        if (value.HasValue && value.Value == CountIfValue)
                            count++;
                    }
                    // The count ranges from 0 to the number of matched columns, and a case with no
                    // matches still gets an explicit 0.
                    row.SetValue(NewAttributeName, count);
                }
            }
            else
            {
                //for every case we need to fix every event .

                var events = caseViewToUse.GetAllEvents();

                // Events come from the filtered cases only, so events of excluded cases are left
                // untouched.
                foreach (var row in events)
                {
                    int count = 0;
                    foreach (var column in columns)
                    {
                        var value = row.GetValue(column.ColumnName) as bool?;
                        if (value.HasValue && value.Value == CountIfValue)
                            count++;
                    }
                    row.SetValue(NewAttributeName, count);
                }
            }

            return log;
        }

        /// <summary>
        /// Checks to see if the optor has already been calculated on the log
        /// </summary>
        /// <param name="log">The log we need to tetest for existing values</param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always false, so the caller always reruns this operator.
            return false;
        }

        /// <summary>
        /// Fetch the list of valid attributes from a case view
        /// </summary>
        /// <param name="caseView"></param>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        public static SuperColumn[] GetValidAttributes(SuperCaseView caseView, SourceEnum attributeType)
        {
            IEnumerable<SuperColumn> results;
            if (attributeType == SourceEnum.Case)
            {
                // Hidden columns are left out so the selection offered matches what Execute will
                // accept as Boolean.
                results = ((SuperTable)caseView.CaseTable).ColumnList.Where(column => column.Hidden == false && column.DataType == TypeEnum.Boolean);
            }
            else
            {
                results = ((SuperTable)caseView.Log.EventTable).ColumnList.Where(column => column.Hidden == false && column.DataType == TypeEnum.Boolean);
            }
            return results.ToArray();
        }

        /// <summary>
        /// Load Settings the String Text passed to it 
        /// </summary>
        /// <param name="text">The joson string containing all information about the plugin</param>
        public void LoadSettingsFromText(string text)
        {
            // The filter settings travel as a nested string, since FilterList itself is excluded
            // from JSON.
            var op = JsonConvert.DeserializeObject<OperatorBooleanCount>(text);
            if (op != null)
            {
                // When no filter settings are stored the current FilterList is kept, not cleared.
                if (op.FilterListSettings != null)
                    this.FilterList.LoadSettingsFromText(op.FilterListSettings);
                this.AttributeType = op.AttributeType;
                this.AttributeNames = op.AttributeNames;
                this.CountIfValue = op.CountIfValue;
                this.NewAttributeName = op.NewAttributeName;
            }
        }

        /// <summary>
        /// Save the Settings to Text
        /// </summary>
        /// <returns>A string containing the settings from the function</returns>
        public string SaveSettingsToString()
        {
            // FilterListSettings must be refreshed before serializing, or the saved JSON would
            // carry stale filters.
            this.FilterListSettings = this.FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
