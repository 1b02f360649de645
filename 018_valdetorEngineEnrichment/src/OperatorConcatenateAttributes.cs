using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using valdetor.Engine.Types;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// A filter operator which computes a concatenated string from a list of attributes.
    /// </summary>
    public class OperatorConcatenateAttributes : IEnrichmentOperator
    {
        /// <summary>
        /// The list of attributes to use in the concatenation
        /// </summary>
        public string[] AttributeNames { get; set; }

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
            // Set when any chosen attribute lives on events; then the result is written per event
            // and case attributes are looked up through each event's case.
            var hasEvent = false;

            var columns = new List<SuperColumn>();

            if (AttributeNames != null)
            {
                foreach (var columnName in AttributeNames)
                {
                    // Unknown names are skipped without error, and the order of AttributeNames
                    // decides the order of the joined parts.
                    if (log.HasColumn(columnName))
                    {
                        var column = log.GetColumn(columnName);
                        if (column != null)
                        {
                            if (column.Source == SourceEnum.Event)
                                hasEvent = true;
                            columns.Add(column);
                        }
                    }
                }
            }

            // This check runs after the column scan, so an invalid AttributeNames list never
            // throws before NewAttributeName is validated.
            if (NewAttributeName == null)
                throw new ArgumentNullException("NewAttributeName == null");

            if (hasEvent)
            {
                // An existing column of that name is reused whatever its table or type, and its
                // values get overwritten.
                if (!log.HasColumn(NewAttributeName))
                    log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Derived, AttributeNames, null, NewAttributeName, DisplayFormatEnum.Text);

            }
            else
            {
                if (!log.HasColumn(NewAttributeName))
                    log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Derived, AttributeNames, null, NewAttributeName, DisplayFormatEnum.Text);
            }

            // Modification for a filter on the calculation
            var caseViewToUse = log.CaseView;

            if (FilterList.List.Count > 0)
            {
                // Rows outside the filter keep their previous value in the new column.
                caseViewToUse = FilterList.Execute(caseViewToUse);
            }


            if (hasEvent)
            {
                var events = caseViewToUse.GetAllEvents();
                foreach (var row in events)
                {
                    // If no chosen attribute was found, the joined text is empty, not null, and
                    // empty text is still written.
                    var result = EventColumnsToString(row, columns.ToArray());
                    if (result != null)
                        row.SetValue(NewAttributeName, result);
                }
            }
            else
            {
                foreach (var row in caseViewToUse.Rows)
                {
                    var result = CaseColumnsToString(row, columns.ToArray());
                    // This tests the row, not the result; CaseColumnsToString never returns null,
                    // so every filtered case gets a value.
                    if (row != null)
                        row.SetValue(NewAttributeName, result);
                }
            }
            return log;
        }

        private string CaseColumnsToString(SuperCaseRow c, SuperColumn[] columns)
        {
            var result = new StringBuilder();
            foreach (var column in columns)
            {
                // The separator is added only between parts, so "A", null and 3 give "A | No Value
                // | 3".
                if (result.Length > 0)
                    result.Append(" | ");
                var value = c.GetValue(column.ColumnName);
                // Null values are written as the literal "No Value", so they cannot be told apart
                // from a real value with that text.
                if (value != null)
                    result.Append($"{value}");
                else
                    result.Append("No Value");
            }
            return result.ToString();
        }

        private string EventColumnsToString(SuperEventRow e, SuperColumn[] columns)
        {
            var result = new StringBuilder();
            foreach (var column in columns)
            {
                if (result.Length > 0)
                    result.Append(" | ");
                object value = null;
                if (column.ColumnName != null)
                {
                    if (column.Source == SourceEnum.Case)
                    {
                        // A case attribute read through an event needs the event's case; an event
                        // without one throws here instead of yielding "No Value".
                        System.ArgumentNullException.ThrowIfNull(e.Case);
                        value = e.Case.GetValue(column.ColumnName);
                    }
                    else
                        value = e.GetValue(column.ColumnName);
                }
                if (value != null)
                    result.Append($"{value}");
                else
                    result.Append("No Value");
            }
            return result.ToString();
        }

        /// <summary>
        /// Fetch the list of valid attributes from a case view
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static SuperColumn[] GetValidAttributes(SuperCaseView caseView)
        {
            // Only case table columns are offered, even though Execute also accepts event
            // attributes by name.
            return ((SuperTable)caseView.CaseTable).ColumnList.Where(column =>
                (column.DataType == TypeEnum.String || column.DataType == TypeEnum.Boolean ||
                column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double ||
                column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double) &&
                column.Hidden == false).ToArray();
        }

        /// <summary>
        /// Checks to see if the optor has already been calculated on the log
        /// </summary>
        /// <param name="log">The log we need to tetest for existing values</param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always false, so this operator is always recomputed.
            return false;
        }

        /// <summary>
        /// Load Settings the String Text passed to it 
        /// </summary>
        /// <param name="text">The joson string containing all information about the plugin</param>
        public void LoadSettingsFromText(string text)
        {
            var op = JsonConvert.DeserializeObject<OperatorConcatenateAttributes>(text);
            if (op != null)
            {
                this.AttributeNames = op.AttributeNames;
                this.NewAttributeName = op.NewAttributeName;
                // A missing FilterListSettings keeps the current filters.
                if (op.FilterListSettings != null)
                    this.FilterList.LoadSettingsFromText(op.FilterListSettings);
            }
        }
        /// <summary>
        /// Save the Settings to Text
        /// </summary>
        /// <returns>A string containing the settings from the function</returns>
        public string SaveSettingsToString()
        {
            // Copies the live filters into the serialized string field first, since FilterList is
            // not written to JSON.
            this.FilterListSettings = this.FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
