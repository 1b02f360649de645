/*
 * Adds to each case a derived attribute that holds the sum of one event attribute over that case's
 * events. Execute validates the settings and returns the log unchanged when the event attribute is
 * absent. It then picks the result type from the source column and registers the case column.
 * Last, it sums the non-null event values of every case that passes the optional filter list.
 * Settings are saved and loaded as JSON, with the filter list stored as a separate text field.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment.Operators.Case.Math
{
    public  class OperatorSumEventsAtribute : IEnrichmentOperator
    {
        /// <summary>
        /// Excluded from JSON; it is persisted through FilterListSettings instead.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();
       
        public string EventAttributeName { get; set; }
        public string NewAttributeName { get; set; }
        //Added for json settings so file can be open in the operator wizard
        public string FilterListSettings { get; set; }
        
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId,
            EnrichmentExecutionSettings executionSettings)
        {
            if (String.IsNullOrWhiteSpace(NewAttributeName))
                throw new EnrichmentErrorException("NewAttributeName == null");

            if (EventAttributeName == null)
                throw new EnrichmentErrorException("EventAttributeName == null");

            if (!log.EventTable.HasColumn(EventAttributeName))
                return log;

            // Int32 and String sources give an Int32 result; only Double and Int64 sources widen
            // it to Double, so Int64 values 3 and 4 become the Double 7.
            TypeEnum columnType = TypeEnum.Int32;

            var column = log.EventTable.GetColumn(EventAttributeName);
            if (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int64)
                columnType = TypeEnum.Double;

            // The new case column records EventAttributeName as its only input.
            log.CaseTable.AddColumnLater(NewAttributeName, columnType, false, SuperColumnType.Derived, new[] { EventAttributeName },
                null, NewAttributeName,
                DisplayFormatEnum.Text);

            var filteredCaseView = log.CaseView;

            if (FilterList.List.Count > 0)
                filteredCaseView = FilterList.Execute(log.CaseView);
            
            foreach (var row in filteredCaseView.Rows)
            {
                // Events whose value is null are dropped first; a case with no events left is
                // skipped, and its result cell is never written.
                var events = row.GetEventArray().Where(p => p.GetValue(EventAttributeName) != null).ToArray();

                if (events.Length != 0)
                {
                    double total = 0;
                    foreach (var e in events)
                    {
                        if (e.GetValue(EventAttributeName) is not null)
                            total += Convert.ToDouble(e.GetValue(EventAttributeName));
                    }

                    // An Int32 result truncates the fractional part, so 9.5 is stored as 9; a
                    // Double64 result is written as double.
                    if (columnType == TypeEnum.Int32)
                        row.SetValue(NewAttributeName, (Int32) total);
                    else
                        row.SetValue(NewAttributeName, (double) total);
                }
            }

            return log;
        }

        public static string[] GetValidEventAttributeName(SuperCaseView caseView)
        {
           // Returns only the names of non-hidden event columns of Int64, Double, String or Int32
           // type.
           return caseView.Log.EventTable.ColumnList.Where(column => (column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.String || column.DataType == TypeEnum.Int32  ) && !column.Hidden).Select(column => column.ColumnName ).ToArray();
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        //load settings of the operator from JSON
        public void LoadSettingsFromText(string text)
        {
            // A null deserialization result leaves the current settings as they are; when
            // FilterListSettings is present, it rebuilds the filter list.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorSumEventsAtribute>(text);

            if (operatorSettings != null)
            {
                EventAttributeName = operatorSettings.EventAttributeName;
                NewAttributeName = operatorSettings.NewAttributeName;

                if (operatorSettings.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(operatorSettings.FilterListSettings);
            }
        }

        //save setting of the parameter to a json string
        public string SaveSettingsToString()
        {
            // FilterListSettings must be refreshed first because FilterList itself is not
            // serialized.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
