using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// This enrichment must be created with a process attribute selected to create a attribute that is added to the Cases table
    /// </summary>
    public class OperatorFormatString : IEnrichmentOperator
    {
        /// <inheritdoc/>
        [JsonIgnore]
        public string OperatorName { get { return this.GetType().Name; } }

        public string[] ColumnNames { get; set; }
        public string FormatString { get; set; }

        public string NewAttributeName { get; set; }
        public string NewAttributeDisplayName { get; set; }

        public bool Hidden { get; set; }
        public DisplayFormatEnum DisplayFormat { get; set; } = DisplayFormatEnum.Text;

        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();
        public string FilterListSettings { get; set; }
        /// <summary>
        /// Runs the format string enrichment and returns the updated log.
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrEmpty(FormatString))
            {
                throw new EnrichmentErrorException("FormatString is empty");
            }

            if (ColumnNames == null)
            {
                throw new EnrichmentErrorException("ColumnNames variable is empty");
            }

            // The limit of 10 matches the number of placeholders a format text can use here, {0}
            // to {9}; an eleventh attribute is rejected rather than silently ignored.
            if (ColumnNames.Length > 10)
            {
                throw new EnrichmentErrorException("Operator only supports 10 attributes");
            }

            // A missing source attribute skips the whole enrichment and returns the log unchanged,
            // with no error, so a renamed attribute makes this step do nothing.
            foreach (var column in ColumnNames)
            {
                if (!log.HasColumn(column))
                {
                    return log;
                }
            }

            if (string.IsNullOrEmpty(this.NewAttributeName))
            {
                throw new EnrichmentErrorException("NewAttributeName is empty");
            }

            // If no display name chosen, use the attribute name
            if (this.NewAttributeDisplayName == null)
            {
                this.NewAttributeDisplayName = this.NewAttributeName;
            }

            // Create the new cases attribute we are going to create
            if (!log.HasColumn(NewAttributeName))
            {
                var newColumn = log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, Hidden, SuperColumnType.Calculated, null, null,
                    this.NewAttributeDisplayName, this.DisplayFormat);

                // Check for error and throw if we had one.
                if (newColumn == null)
                {
                    throw new EnrichmentErrorException("Couldn't create the new case attribute: " + NewAttributeName);
                }
            }

            var caseView = log.CaseView;

            // With an empty filter list every case is written; otherwise only cases that pass the
            // filter get a value and the rest keep whatever they had.
            if (this.FilterList.List.Count > 0)
            {
                caseView = this.FilterList.Execute(log.CaseView);
            }

            foreach (var row in caseView.Rows)
            {
                var value = this.GetCaseValue(row);
                // GetCaseValue returns null only when the settings are incomplete, and a null
                // value leaves the case untouched instead of clearing it.
                if (value != null)
                {
                    row.SetValue(NewAttributeName, value);
                }
            }

            // Return the log back as we are done enriching it
            return log;
        }

        /// <summary>
        /// Calculate the value for an individual case and column within the log.
        /// </summary>
        /// <param name="caseRow"></param>
        /// <returns></returns>
        public string GetCaseValue(SuperCaseRow caseRow)
        {
            if (string.IsNullOrEmpty(this.FormatString) || this.ColumnNames == null)
            {
                return null;
            }

            var values = new List<dynamic>();

            foreach (var attributeName in this.ColumnNames)
            {
                values.Add(caseRow.GetValue(attributeName));
            }

            // The values fill placeholders by position: {0} is the first entry in ColumnNames, {1}
            // the second. A placeholder index beyond the number of columns makes string.Format
            // throw a FormatException. For example, "{0}-{1}" with values "A" and 7 gives "A-7".
            return string.Format(this.FormatString, values.ToArray());
        }

        /// <summary>
        /// This returns all of the valid columns that can be selected in this enrichment type 
        /// </summary>
        /// <returns></returns>
        public static SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            //only the non hidden attributes are valid here
            var validColumns = caseView.CaseTable.ColumnList.Where(column => column.Hidden == false).ToArray();

            return validColumns;
        }

        /// <summary>
        /// Checks to see if the current filter has already been calculated.  Return true if the attribute name being created is already present.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always run this operator.  You can execute it many times with the same attribute name to reset the attribute.
            return false;
        }

        /// <summary>
        /// Returns an array of the valid display formats for this process attribute enrichment operator.
        /// </summary>
        /// <returns></returns>
        public DisplayFormatEnum[] GetValidDisplayFormats()
        {
            return new DisplayFormatEnum[] { DisplayFormatEnum.Text, DisplayFormatEnum.Text };
        }

        /// <summary>
        /// Instructs the enrichment operator to load all of the operator settings from the provided string.  Should be the string
        /// generated by the SaveSettingsToString function.
        /// </summary>
        /// <param name="text">The string holding the serialized settings to be loaded, generated from the SaveSettingsToString function.</param>
        public void LoadSettingsFromText(string text)
        {
            // Each setting is copied from a temporary instance onto this one, so a text that is
            // null or deserializes to null leaves the current settings unchanged.
            var loaded = JsonConvert.DeserializeObject<OperatorFormatString>(text);
            if (loaded != null)
            {
                this.NewAttributeName = loaded.NewAttributeName;
                this.NewAttributeDisplayName = loaded.NewAttributeDisplayName;
                this.ColumnNames = loaded.ColumnNames;
                this.FormatString = loaded.FormatString;
                this.DisplayFormat = loaded.DisplayFormat;
                this.Hidden = loaded.Hidden;

                // The filter list is JsonIgnore, so it travels as its own text in
                // FilterListSettings and has to be rebuilt from that text here.
                if (loaded.FilterListSettings != null)
                {
                    this.FilterList.LoadSettingsFromText(loaded.FilterListSettings);
                }
            }
        }

        /// <summary>
        /// Save the internal settings of this operator and return them as a string.  These can be loaded back into another identical
        /// enrichment operator to make it exact.
        /// </summary>
        /// <returns>This returns a multi-line string of text that can be loaded into another like operator</returns>
        public string SaveSettingsToString()
        {
            // FilterListSettings is refreshed before serializing, because the filter list itself
            // is excluded from the JSON.
            this.FilterListSettings = this.FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
