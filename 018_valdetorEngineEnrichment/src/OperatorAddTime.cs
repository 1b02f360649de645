using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.Enrichment
{
	/// <summary>
	/// Adds or subtracts time from the attribute
	/// </summary>
	public class OperatorAddTime : IEnrichmentOperator
    {
		/// <summary>
		/// How many units of the selected time type are going to be added
		/// </summary>
        public int AddValue { get; set; }

		/// <summary>
		/// What time type the value is added in
		/// </summary>
        public TimeSpanDurationTypeEnum AddType { get; set; } = TimeSpanDurationTypeEnum.Days;

		/// <summary>
		/// The names of the attributes to have the time added. If null, we will enrich all valid attributes
		/// </summary>
        public string[] AttributeNames { get; set; }

		/// <summary>
		/// The name of the enrichment operator. This is based upon the class name. Do not set this.
		/// </summary>
		[JsonIgnore]
        public string OperatorName => this.GetType().Name;

        /// <summary>
        /// The list of filters to be applied during the execution of this operator
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// The serialized string that defines the settings for the filter list.  This is used for JSON serialization.
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Execute the enrichment calculation to add the configured time value to the selected date time attributes.
        /// </summary>
        /// <param name="log">The log to be enriched. The log is modified during the enrichment settings.</param>
        /// <param name="enrichmentBlockId">Do not use. This is reserved for future use to allow reliability in the execution</param>
        /// <param name="executionSettings">Do no use. This will be the settings for the execution of the enrichment operator</param>
        /// <returns>The enriched log</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // None and Total are not time units. Rejecting them here keeps AddTime from reaching
            // its default branch, where every value would be left unchanged.
            if (AddType == TimeSpanDurationTypeEnum.None || AddType == TimeSpanDurationTypeEnum.Total)
                throw new EnrichmentErrorException($"AddType is not valid: {AddType}");

            // The scanned list is stored on the operator. Later runs and SaveSettingsToString then
            // reuse it instead of scanning the log again.
            if (this.AttributeNames == null)
                AttributeNames = GetValidAttributes(log.CaseView);

            if (this.AttributeNames == null)
                return log;

            var columns = new List<SuperColumn>();

            foreach (var attributeName in this.AttributeNames)
            {
                // Names that are not in the log are skipped without error, so a saved list still
                // works after a column is removed.
                if (log.HasColumn(attributeName))
                {
                    var column = log.GetColumn(attributeName);
                    if (column != null)
                        columns.Add(column);
                }
            }

            var caseView = log.CaseView;

            // With no filters, every case is changed. Otherwise only cases that pass the filters
            // are changed, and the rest keep their original times.
            if (FilterList.List.Count > 0)
                caseView = this.FilterList.Execute(log.CaseView);


            foreach (var column in columns)
            {
                if(column.ColumnName != null)
                {
                    // Case attributes are read from the case row. Any other source is treated as
                    // an event attribute, and every event of each selected case is changed.
                    if (column.Source == SourceEnum.Case)
                        AddTimeToCaseAttribute(caseView, column.ColumnName);
                    else
                        AddTimeToEventAttribute(caseView, column.ColumnName);
                }
            }

            return log;
        }

        private void AddTimeToEventAttribute(SuperCaseView caseView, string columnName)
        {
            foreach (var eventRow in caseView.GetAllEvents())
            {
                // Values that are not DateTime, including nulls, become null here and are left as
                // they are.
                var newTime = AddTime(eventRow.GetValue(columnName) as DateTime?);
                if (newTime != null)
                    eventRow.SetValue(columnName, newTime);
            }
        }

        private void AddTimeToCaseAttribute(SuperCaseView caseView, string columnName)
        {
            foreach (var row in caseView.Rows)
            {
                var newTime = AddTime(row.GetValue(columnName) as DateTime?);
                if (newTime != null)
                    row.SetValue(columnName, newTime);
            }
        }


        /// <summary>
        /// A null input returns null, so the caller writes nothing. A result outside the DateTime
        /// range throws, which ends Execute with earlier columns already changed.
        /// </summary>
        private DateTime? AddTime(DateTime? value)
        {
            if (value == null)
                return null;

            switch (AddType)
            {
                case TimeSpanDurationTypeEnum.Second:
                    return value.Value.AddSeconds(AddValue);
                case TimeSpanDurationTypeEnum.Minute:
                    return value.Value.AddMinutes(AddValue);
                case TimeSpanDurationTypeEnum.Hour:
                    return value.Value.AddHours(AddValue);
                case TimeSpanDurationTypeEnum.Days:
                    return value.Value.AddDays(AddValue);
                case TimeSpanDurationTypeEnum.Weeks:
                    // Weeks are converted to days, so an AddValue of 3 gives AddDays(21).
                    return value.Value.AddDays(AddValue * 7);
                case TimeSpanDurationTypeEnum.Months:
                    // Month and year steps keep the day of the month where it exists and clamp it
                    // otherwise. For example, 31 January plus one month gives the last day of
                    // February.
                    return value.Value.AddMonths(AddValue);
                case TimeSpanDurationTypeEnum.Year:
                    return value.Value.AddYears(AddValue);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Check to see if the enrichment has already been executed on the given log object
        /// </summary>
        /// <param name="log">The log to be checked to see if the enrichment has already been executed</param>
        /// <returns>True if the enrichment has already been executed on the log, False is not</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// The add types that the time is moved by.
        /// </summary>
        public static TimeSpanDurationTypeEnum[] GetValidAddTypes()
        {
            return new[] { TimeSpanDurationTypeEnum.Second, TimeSpanDurationTypeEnum.Minute, TimeSpanDurationTypeEnum.Hour, TimeSpanDurationTypeEnum.Days, TimeSpanDurationTypeEnum.Weeks, TimeSpanDurationTypeEnum.Months, TimeSpanDurationTypeEnum.Year };
        }

        /// <summary>
        /// This will return all valid attributes from a given log object. The only valid attributes are Date Time attributes that are not hidden or calculated.
        /// </summary>
        /// <param name="caseView">The case view to be checked for the list of attributes</param>
        /// <returns>The list of valid attributes that can be used on the case view</returns>
        public static string[] GetValidAttributes(SuperCaseView caseView)
        {
            // Hidden and calculated columns are left out, so a null AttributeNames never shifts
            // them.
            var columns = from column in caseView.Log.GetAllColumns()
                          where column.DataType == Model.TypeEnum.DateTime && !column.Hidden && !column.IsCalculated
                          select column;

            return columns.Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Load the operator settings in this object from the provided text.  Used in conjunction with the SaveSettingsToString function
        /// </summary>
        /// <param name="text">Serialized string from a previous SaveSettingsToString</param>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorAddTime>(text);
            // AddType, AddValue and AttributeNames are taken from the text. The filters are
            // loaded only when FilterListSettings is present.
            if (settings != null)
            {
                this.AddType = settings.AddType;
                this.AddValue = settings.AddValue;
                this.AttributeNames = settings.AttributeNames;

                if (settings.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(settings.FilterListSettings);

            }
        }

        /// <summary>
        /// Save the settings from this object to a string.  Used for serialization of this operator
        /// </summary>
        /// <returns>A string that represents the settings within this object. Used for serialization.</returns>
        public string SaveSettingsToString()
        {
            // FilterList is excluded from JSON. Its settings must be copied into
            // FilterListSettings before serializing, or the saved text would carry old filters.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
