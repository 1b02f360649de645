/*
 * Copies the values of one existing log attribute into a new calculated attribute, placing it on
 * the case table or the event table depending on where the source column lives. Execute first
 * checks the settings. It then registers the target column once and, when filters exist, narrows
 * the cases through the filter list. Finally it writes each non-null source value into the new
 * attribute. Settings round-trip as JSON, and the filter list travels inside them as its own
 * nested settings string, so SaveSettingsToString must refresh that string before serializing.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment
{
    public class OperatorCopyAttribute : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// The new attribute name that should be added to the log. 
        /// If the new attribute is added as an event attribute.
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The name of the attribute of the log that should be copied.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// String holder used for loading and saving the filter list.
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// List of filters that should satisfy the values saves to create the new attribute.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// Returns the same log instance it was given, after adding the column and filling values
        /// into it.
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrEmpty(ColumnName))
            {
                throw new EnrichmentErrorException("ColumnName is empty");
            }

            // A missing source column returns here, before NewAttributeName is checked, so an
            // empty target name goes unreported while the source is absent.
            if (!log.HasColumn(ColumnName))
            {
                // this attribute is missing, do a soft failover, don't add new attributes to the log
                return log;
            }

            if (string.IsNullOrEmpty(NewAttributeName))
            {
                throw new EnrichmentErrorException("NewAttributeName is empty");
            }

            var column = log.GetColumn(ColumnName);
            if (column == null)
            {
                throw new ArgumentException("Column: " + ColumnName + " is not a valid column");
            }

            // The target table follows the source: a case attribute yields a case column, anything
            // else an event column. The column is registered only when absent and lists ColumnName
            // as its dependency, so repeat runs reuse it.
            if (column.Source == SourceEnum.Case)
            {
                if (!log.CaseTable.HasColumn(NewAttributeName))
                {
                    var newColumn = log.CaseTable.AddColumnLater(NewAttributeName,
                                                                    column.DataType,
                                                                    false,
                                                                    SuperColumnType.Calculated,
                                                                    new string[] { ColumnName },
                                                                    null,
                                                                    NewAttributeName,
                                                                    column.DisplayFormat);
                    // DisplayFormat is assigned again on the returned column; when AddColumnLater
                    // returns null nothing more is done.
                    if (newColumn != null)
                    {
                        newColumn.DisplayFormat = column.DisplayFormat;
                    }
                }
            }
            else
            {
                if (!log.EventTable.HasColumn(NewAttributeName))
                {
                    var newColumn = log.EventTable.AddColumnLater(NewAttributeName,
                                                                    column.DataType,
                                                                    false,
                                                                    SuperColumnType.Calculated,
                                                                    new string[] { ColumnName },
                                                                    null,
                                                                    NewAttributeName,
                                                                    column.DisplayFormat);
                    if (newColumn != null)
                    {
                        newColumn.DisplayFormat = column.DisplayFormat;
                    }
                }
            }

            var caseView = log.CaseView;

            // With an empty filter list every case in log.CaseView is processed; otherwise only
            // the cases the filters keep are processed, and the others get no value.
            if (FilterList.List.Count > 0)
            {
                caseView = FilterList.Execute(log.CaseView);
            }

            if (column.Source == SourceEnum.Case)
            {
                foreach (var row in caseView.Rows)
                {
                    var value = row.GetValue(ColumnName);
                    // Null source values are skipped rather than copied, so those rows keep
                    // whatever the new attribute already held.
                    if (value != null)
                    {
                        row.SetValue(NewAttributeName, value);
                    }
                }
            }
            else
            {
                // Events come from the possibly filtered case view, so only events of kept cases
                // receive the copied value.
                var events = caseView.GetAllEvents();
                foreach (var row in events)
                {
                    var value = row.GetValue(ColumnName);
                    if (value != null)
                    {
                        row.SetValue(NewAttributeName, value);
                    }
                }
            }

            return log;
        }

        /// <summary>
        /// Always false, so this operator never reports its column as already present.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var operatorCalculateAttributeCopy = JsonConvert.DeserializeObject<OperatorCopyAttribute>(text);
            if (operatorCalculateAttributeCopy != null)
            {
                NewAttributeName = operatorCalculateAttributeCopy.NewAttributeName;
                ColumnName = operatorCalculateAttributeCopy.ColumnName;
                // When the saved JSON has no FilterListSettings, the current FilterList is left as
                // it was; a null deserialization result changes no property at all.
                if (operatorCalculateAttributeCopy.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(operatorCalculateAttributeCopy.FilterListSettings);
                }
            }
        }

        public string SaveSettingsToString()
        {
            // FilterList is excluded from JSON, so its state must be copied into
            // FilterListSettings first; otherwise the saved text would carry a stale or missing
            // filter.
            this.FilterListSettings = FilterList.SaveSettingsToString();

            return ValdetorJson.SerializeObject(this);
        }
    }
}
