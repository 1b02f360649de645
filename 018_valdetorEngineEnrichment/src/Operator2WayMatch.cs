using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Discovery;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// This enrichment operator adds an atribute that let's the user know if two activites in a case met the specfied criteria. A 2 way (or 3-way match) is a standard
    /// matching operation for comparing transactions with documents like ERP, ordering systems etc.
    /// </summary>
    public class Operator2WayMatch: IEnrichmentOperator
    {
        /// <summary>
        /// The name of the operator
        /// </summary>
        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// The filter list Settings used by this operator
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Executes the operator
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns></returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Fails before anything is added to the log, so a misconfigured operator leaves the
            // case table untouched instead of creating a partial set of columns.
            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }

            if (ActivityNames1 == null)
            {
                throw new EnrichmentErrorException("ActivityNames1 == null");
            }

            if (ActivityNames2 == null)
            {
                throw new EnrichmentErrorException("ActivityNames2 == null");
            }

            if ( ColumnName == null )
            {
                throw new EnrichmentErrorException("ColumnName == null");
            }

            // A missing or null event column is not an error: the log is returned unchanged and no
            // match or difference column is created.
            if ( ! log.EventTable.HasColumn(ColumnName))
            {
                return log;
            }

            if (log.EventTable.GetColumn(ColumnName) == null)
            {
                return log;
            }

            SuperCaseView caseView = log.CaseView;

            // With an empty filter list every case is compared; otherwise only the filtered cases
            // get values and the rest keep the column default.
            if (FilterList.List.Count > 0)
            {
                caseView = FilterList.Execute(log.CaseView);
            }

            // The column is added only once, so running the operator again rewrites values in the
            // existing column instead of failing on a duplicate name.
            if ( ! log.CaseTable.HasColumn(NewAttributeName))
            {
                log.CaseTable.AddColumnLater(NewAttributeName, valdetor.Engine.Model.TypeEnum.Boolean, false, valdetor.Engine.Model.SuperColumnType.Calculated, null, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);
            }

            // A null difference name turns off the difference column entirely; only the boolean
            // match is written.
            if (NewAttributeDifferenceName != null)
            {
                if ( ! log.CaseTable.HasColumn(NewAttributeDifferenceName))
                {
                    log.CaseTable.AddColumnLater(NewAttributeDifferenceName, valdetor.Engine.Model.TypeEnum.Double, false, valdetor.Engine.Model.SuperColumnType.Calculated, null, null, NewAttributeDifferenceName, valdetor.Engine.Types.DisplayFormatEnum.Number);
                }
            }

            // now we compare the values of both activities in each case.
            foreach (var caseRow in caseView.Rows)
            {
                caseRow.GetValue("Case");
                // Each side picks one event among the matching activities, first or last by its
                // own selection mode, so order and repeats in the case decide which value is
                // compared.
                double? value1 = caseRow.CalculateEventValue(ActivityNames1, ColumnName, EventSelection1);
                double? value2 = caseRow.CalculateEventValue(ActivityNames2, ColumnName, EventSelection2);

                // Cases where either activity is missing, or has no value, are left unset rather
                // than marked false, so unset means "not comparable", not "no match".
                if (value1 != null && value2 != null)
                {
                    // Exact double equality: 10.0 and 10.0000001 count as a mismatch, with no
                    // tolerance.
                    if (value1 == value2)
                    {
                        caseRow.SetValue(NewAttributeName, true);
                    }
                    else
                    {
                        caseRow.SetValue(NewAttributeName, false);
                    }

                    if (NewAttributeDifferenceName != null)
                    {
                        // The sign follows the first minus the second: ordered 10, received 8
                        // gives 2, and an over-receipt of 12 gives -2.
                        double? difference = value1 - value2;
                        // Narrowed to float for storage, so large or very precise differences lose
                        // digits.
                        caseRow.SetValue(NewAttributeDifferenceName, (float)difference);
                    }
                }
            }

            return log;
        }

        /// <summary>
        /// Checks to see if this Enrichment opertor is already calculated on the data set.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Only the match column is checked; the difference column plays no part in deciding
            // whether the operator already ran.
            if (log.CaseTable.HasColumn(NewAttributeName))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Gets all of the valid activity names that will work with this enrichment operator
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static string[] GetValidActivityNames(SuperLog log)
        {
            return log.CaseView.GetAllActivities(false);
        }

        /// <summary>
        /// Gets all of the valid column names that will work with this enrichment operator
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static string[] GetValidColumnNames(SuperLog log)
        {
            // Only visible numeric event columns are offered, matching what the value comparison
            // can handle.
            return log.EventTable.ColumnList.Where(column => (column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Single) && ! column.Hidden).Select(column => column.ColumnName).ToArray();
        }


        /// <summary>
        /// Loads the operator settings from a string.
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            // NewAttributeDifferenceName is copied along with the other settings, so a loaded
            // operator takes the difference name from the saved text.
            Operator2WayMatch serialized = JsonConvert.DeserializeObject<Operator2WayMatch>(text);
            if (serialized != null)
            {
                ActivityNames1 = serialized.ActivityNames1;
                EventSelection1 = serialized.EventSelection1;
                ActivityNames2 = serialized.ActivityNames2;
                EventSelection2 = serialized.EventSelection2;
                ColumnName = serialized.ColumnName;
                NewAttributeName = serialized.NewAttributeName;
                NewAttributeDifferenceName = serialized.NewAttributeDifferenceName;
                // The filter is loaded into the existing list only when settings were saved;
                // otherwise the current filters stay as they are.
                if (serialized.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(serialized.FilterListSettings);
                }
            }
        }


        /// <summary>
        /// Serializes the operator settings to a string.
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            // The filter list is ignored by JSON, so its settings are copied into a string
            // property first so they travel with the operator.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }


        #region ActivityNames1 - First set of activity names for the metric calculation

        /// <summary>
        /// The first set of activity names to find in the cases for metric 1 calculation.
        /// </summary>
        public string[] ActivityNames1 { get; set; } = new string[] { "CreatePurchaseOrderLine", "UpdatePurchaseOrderLine"};

        #endregion
        #region EventSelection1 - Mode of performing event selection.

        /// <summary>
        /// Holds if we want to select the first of last event. Indicates how to pick the event in the 
        /// case where we have multiple events
        /// </summary>
        public EventSelectionType EventSelection1 { get; set; } = EventSelectionType.Last;

        #endregion

        #region ActivityNames2 - Second set of activity names for the metric calculation

        /// <summary>
        /// The second list of activity names to find in the cases for metric 2 calculation.
        /// </summary>
        public string[] ActivityNames2 { get; set; } = new string[] { "ProductReceipt"};

        #endregion

        #region EventSelection2 - Mode of performing event selection.

        /// <summary>
        /// Holds if we want to select the first of last event. Indicates how to pick the event in the 
        /// case where we have multiple events
        /// </summary>
        public EventSelectionType EventSelection2 { get; set; } = EventSelectionType.First;

        #endregion



        #region ColumnName - Name of Column we will use in calculation from events

        /// <summary>
        /// Name of column we will use in calculation from events
        /// </summary>
        public string ColumnName { get; set; } = "Quantity";

        #endregion



        #region NewAttributeName - New column name

        /// <summary>
        /// New case column name.
        /// </summary>
        public string NewAttributeName { get; set; } = "Quantity for CreatePurchaseOrderLine = ProductReceipt";

        #endregion


        #region NewAttributeDifferenceName - New column name

        /// <summary>
        /// New case column name.
        /// </summary>
        public string NewAttributeDifferenceName { get; set; } = "Quantity difference CreatePurchaseOrderLine - ProductReceipt";

        #endregion

        #region FilterList - The filter list used to select cases for the operator

        /// <summary>
        /// The filter list of criteria used to select the cases for the operator
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        #endregion
    }
}
