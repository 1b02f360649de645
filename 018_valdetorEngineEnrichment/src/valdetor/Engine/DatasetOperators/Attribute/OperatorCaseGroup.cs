/*
 * Creates a derived attribute that marks which cases or events pass a filter list. In Boolean
 * mode, matches get true, and a newly created column gets false everywhere else. In string mode,
 * matches get GroupName and other rows stay unset. IsEventAttribute chooses the event table or the
 * case table. The filter list is persisted through the FilterListSettings string:
 * SaveSettingsToString fills that string before serializing, and LoadSettingsFromText feeds it
 * back into FilterList. After Execute, GetOutputText or GetErrorText reports the outcome;
 * exceptions are logged, recorded and rethrown.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCaseGroup : IEnrichmentOperator
    {
        /// <summary>
        /// Excluded from JSON and carried through FilterListSettings instead. It is created up
        /// front so LoadSettingsFromText has an instance to load into.
        /// </summary>
        [JsonIgnore]
        public valdetor.Engine.FilterAndCalculator.Filter.SuperFilterList FilterList { get; set; } = new valdetor.Engine.FilterAndCalculator.Filter.SuperFilterList();

        public bool TrueFalseGroup { get; set; } = true;

        /// <summary>
        /// Name of the attribute to create or fill. Null makes Execute return the log unchanged.
        /// </summary>
        public string NewAttributepName { get; set; }

        /// <summary>
        /// Written to matches only when TrueFalseGroup is false.
        /// </summary>
        public string GroupName { get; set; }

        public bool IsEventAttribute { get; set; }

        /// <summary>
        /// Serialized form of FilterList. It is refreshed only by SaveSettingsToString, so it can
        /// lag behind FilterList between saves.
        /// </summary>
        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Status of the most recent Execute. It is cleared at its start and read through the
        /// getters below.
        /// </summary>
        [JsonIgnore]
        private string _errorText;

        [JsonIgnore]
        private string _outputText;

        public string GetErrorText() => _errorText;

        public string GetOutputText() => _outputText;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Cleared so that text from an earlier run can't be mistaken for this run's result.
            _errorText = null;
            _outputText = null;

            valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Starting with settings - NewAttributepName={NewAttributepName}, IsEventAttribute={IsEventAttribute}, TrueFalseGroup={TrueFalseGroup}, GroupName={GroupName}");

            // A null name only logs a warning; no error text is set and no exception is thrown.
            if (NewAttributepName == null)
            {
                valdetor.SuperLogging.Log.Warning("OperatorCaseGroup.Execute: NewAttributepName is null, returning without changes");
                return log;
            }

            try
            {
                if (IsEventAttribute)
                {
                    valdetor.SuperLogging.Log.Information("OperatorCaseGroup.Execute: Creating EVENT attribute '" + NewAttributepName + "'");
                    bool hasColumn = log.HasColumn(NewAttributepName);
                    valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Column '{NewAttributepName}' exists={hasColumn}, EventTable.HasColumn={log.EventTable.HasColumn(NewAttributepName)}, CaseTable.HasColumn={log.CaseTable.HasColumn(NewAttributepName)}");

                    // Defaults are written only when the column is newly created. On a rerun with
                    // an existing column, matches are overwritten but non-matching rows keep their
                    // earlier values, so a narrower filter leaves old true values in place.
                    if (!hasColumn)
                    {
                        if (TrueFalseGroup)
                        {
                            valdetor.SuperLogging.Log.Information("OperatorCaseGroup.Execute: Adding Boolean column to EventTable");
                            log.EventTable.AddColumnLater(NewAttributepName, TypeEnum.Boolean, false, SuperColumnType.Derived, null, null, NewAttributepName, Types.DisplayFormatEnum.TrueFalse);
                            // Set default value of false for all events
                            valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Setting default value (false) on {log.CaseView.GetAllEvents().Length} events");
                            int count = 0;
                            foreach (var evt in log.CaseView.GetAllEvents())
                            {
                                evt.SetValue(NewAttributepName, false);
                                count++;
                            }
                            valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Set default value on {count} events");
                        }
                        else
                        {
                            valdetor.SuperLogging.Log.Information("OperatorCaseGroup.Execute: Adding String column to EventTable");
                            // String mode writes no defaults, so events outside the filter result
                            // stay unset.
                            log.EventTable.AddColumnLater(NewAttributepName, TypeEnum.String, false, SuperColumnType.Derived, null, null, NewAttributepName, Types.DisplayFormatEnum.TrueFalse);
                        }
                    }
                    valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Executing filter with {FilterList.List.Count} filters");
                    // The filter runs against the log's current case view, and values are set on
                    // the rows of the view it returns.
                    var superCaseView = FilterList.Execute(log.CaseView);
                    valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Filter returned {superCaseView.Rows.Count} cases");

                    var eventCount = 0;
                    // Each event that GetAllEvents returns from the filtered view is marked, so
                    // events are marked per case that passes the filter.
                    foreach (var caseRow in superCaseView.GetAllEvents())
                    {
                        if (TrueFalseGroup)
                        {
                            caseRow.SetValue(NewAttributepName, true);
                        }
                        else
                        {
                            caseRow.SetValue(NewAttributepName, GroupName);
                        }
                        eventCount++;
                    }
                    valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Set matched value on {eventCount} filtered events");
                }
                else
                {
                    valdetor.SuperLogging.Log.Information("OperatorCaseGroup.Execute: Creating CASE attribute '" + NewAttributepName + "'");
                    bool hasColumn = log.HasColumn(NewAttributepName);
                    valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Column '{NewAttributepName}' exists={hasColumn}");

                    if (!hasColumn)
                    {
                        if (TrueFalseGroup)
                        {
                            valdetor.SuperLogging.Log.Information("OperatorCaseGroup.Execute: Adding Boolean column to CaseTable");
                            log.CaseTable.AddColumnLater(NewAttributepName, TypeEnum.Boolean, false, SuperColumnType.Derived, null, null, NewAttributepName, Types.DisplayFormatEnum.TrueFalse);
                            // Set default value of false for all cases
                            valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Setting default value (false) on {log.CaseView.Rows.Count} cases");
                            // Default false on every case row, so after the loop below each case
                            // is either true or false.
                            foreach (var caseRow in log.CaseView.Rows)
                            {
                                caseRow.SetValue(NewAttributepName, false);
                            }
                        }
                        else
                        {
                            valdetor.SuperLogging.Log.Information("OperatorCaseGroup.Execute: Adding String column to CaseTable");
                            log.CaseTable.AddColumnLater(NewAttributepName, TypeEnum.String, false, SuperColumnType.Derived, null, null, NewAttributepName, Types.DisplayFormatEnum.TrueFalse);
                        }
                    }
                    valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Executing filter with {FilterList.List.Count} filters");
                    var superCaseView = FilterList.Execute(log.CaseView);
                    valdetor.SuperLogging.Log.Information($"OperatorCaseGroup.Execute: Filter returned {superCaseView.Rows.Count} cases");

                    // Case mode marks each case row in the filtered view.
                    foreach (var caseRow in superCaseView.Rows)
                    {
                        if (TrueFalseGroup)
                        {
                            caseRow.SetValue(NewAttributepName, true);
                        }
                        else
                        {
                            caseRow.SetValue(NewAttributepName, GroupName);
                        }
                    }
                }

                // Set only after all values are written; a failure leaves it null.
                _outputText = "Successfully created attribute '" + NewAttributepName + "'";
                valdetor.SuperLogging.Log.Information("OperatorCaseGroup.Execute: " + _outputText);
            }
            catch (valdetor.Engine.FilterAndCalculator.Filter.FilterWarningException ex)
            {
                // Filter warnings keep their detailed message as error text. The rethrow lets the
                // caller still see the failure.
                _errorText = ex.GetDetailedMessage();
                valdetor.SuperLogging.Log.Error(ex, "OperatorCaseGroup.Execute: FilterWarningException - " + _errorText);
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are recorded with the operator name as a prefix and then rethrown.
                _errorText = "Error in " + OperatorName + ": " + ex.Message;
                valdetor.SuperLogging.Log.Error(ex, "OperatorCaseGroup.Execute: Exception - " + _errorText + "\nStack trace: " + ex.StackTrace);
                throw;
            }
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log) => false;

        public void LoadSettingsFromText(string text)
        {
            var operatorCaseGroup = JsonConvert.DeserializeObject<OperatorCaseGroup>(text);
            if (operatorCaseGroup != null)
            {
                // Without stored filter settings, the current FilterList is kept, not cleared.
                if (operatorCaseGroup.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(operatorCaseGroup.FilterListSettings);

                NewAttributepName = operatorCaseGroup.NewAttributepName;
                TrueFalseGroup = operatorCaseGroup.TrueFalseGroup;
                GroupName = operatorCaseGroup.GroupName;
                IsEventAttribute = operatorCaseGroup.IsEventAttribute;
            }
        }

        public string SaveSettingsToString()
        {
            // Refreshes the serialized filter list first so the JSON carries the current filters.
            // This overwrites the FilterListSettings property.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
