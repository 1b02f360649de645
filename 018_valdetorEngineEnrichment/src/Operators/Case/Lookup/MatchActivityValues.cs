/*
 * Sets a Yes/No case attribute that says whether the Attribute1 values on a case's Activity1
 * events equal the Attribute2 values on its Activity2 events, in any order. Execute validates the
 * settings, adds the boolean column if it is absent, and optionally filters the cases. For each
 * case it then compares two strings built by CreateText. UseDistinctValues decides whether
 * repeated values matter in that comparison. Settings are stored as JSON, with the filter list
 * nested as a string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System.Text;

namespace valdetor.Engine.Enrichment.Operators.Case.Lookup
{
    public class MatchActivityValues : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName
        {
            get => GetType().Name;
        }

        /// <summary>
        /// Left out of the JSON; its state is carried through FilterListSettings instead.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();
        
        public string Activity1 { get; set; }
        public string Attribute1 { get; set; }
        public string Activity2 { get; set; }
        public string Attribute2 { get; set; }
        public string NewAttributeName { get; set; }

        /// <summary>
        /// When true, repeated values count once, so A,A on one side and A on the other match; when
        /// false, they do not.
        /// </summary>
        public bool UseDistinctValues { get; set; }
        
        public string FilterListSettings { get; set; }
        
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (Activity1 == null)
                throw new EnrichmentErrorException("Activity1 is null");
            if (Attribute1 == null)
                throw new EnrichmentErrorException("Attribute1 is null");
            if (Activity2 == null)
                throw new EnrichmentErrorException("Activity2 is null");
            if (Attribute2 == null)
                throw new EnrichmentErrorException("Attribute2 is null");
            if (NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName is null");

            if (!log.CaseTable.HasColumn(NewAttributeName))
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Data, null, null, NewAttributeName, DisplayFormatEnum.YesNo);

            var caseView = log.CaseView;
            if (FilterList.List.Count > 0)
            {
                caseView = FilterList.Execute(log.CaseView);
            }
            
            foreach (var caseRow in caseView.Rows)
            {
                var activity1Events = caseRow.Events.Where(eventRow => eventRow.Activity == Activity1);
                var activity2Events = caseRow.Events.Where(eventRow => eventRow.Activity == Activity2);
                // Cases with neither activity keep their existing column value. A case with only
                // one of the two compares an empty string with a non-empty one and gets false.
                if (activity1Events.Count() == 0 && activity2Events.Count() == 0)
                    continue;

                var text1 = CreateText(activity1Events, Attribute1);
                var text2 = CreateText(activity2Events, Attribute2);
                
                caseRow.SetValue(NewAttributeName, (text1 == text2));
            }

            return log;
        }
        
        /// <summary>
        /// Joins the attribute values sorted by value, each one prefixed by a bar, so values B then
        /// A become |A|B. The sorting makes equal collections of values give equal strings whatever
        /// order the events are in.
        /// </summary>
        private string CreateText(IEnumerable<SuperEventRow> events, string attribute)
        {
            var sb = new StringBuilder();
            var orderedEvents = events.OrderBy(x => x.GetValue(attribute));
            if (UseDistinctValues)
            {
                // Removes duplicate values before sorting, and replaces the plain sorted sequence
                // built just above.
                orderedEvents = events.DistinctBy(x => x.GetValue(attribute)).OrderBy(x => x.GetValue(attribute));
            }
            foreach (var eventRow in orderedEvents)
            {
                sb.Append($"|{eventRow.GetValue(attribute)}");
            }
            return sb.ToString();
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the event table's columns that are not marked hidden.
        /// </summary>
        public static SuperColumn[] GetValidAttributes(SuperCaseView caseView)
        {
            return caseView.Log.EventTable.ColumnList.Where(column => !column.Hidden).ToArray();
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<MatchActivityValues>(text);
            // A null result leaves all current settings unchanged.
            if (settings != null)
            {
                if (settings.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(settings.FilterListSettings);
                
                Activity1 = settings.Activity1;
                Attribute1 = settings.Attribute1;
                Activity2 = settings.Activity2;
                Attribute2 = settings.Attribute2;
                NewAttributeName = settings.NewAttributeName;
                UseDistinctValues = settings.UseDistinctValues;
            }
        }
        
        public string SaveSettingsToString()
        {
            // Refreshed first so the serialized JSON includes the current filters.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
