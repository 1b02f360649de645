/*
 * Computes, for each row of a log, the product of a constant and several attributes, and stores it
 * in a new derived attribute. Execute first works out whether the named attributes belong to cases
 * or to events. It then creates the result column in the matching table if that column does not
 * yet exist, and narrows the rows with the optional filter list. Finally it hands off to the
 * case-level or the event-level multiplication loop. Settings travel as JSON, with the filter list
 * carried separately as its own text.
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
    public class OperatorMultiplyCaseAtributes : IEnrichmentOperator
    {
        /// <summary>
        /// Not serialized directly; its state is saved into and restored from FilterListSettings by
        /// the settings methods below.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public string[] AttributeNames { get; set; }
        public string NewAttributeName { get; set; }

        /// <summary>
        /// Starting factor for every product; with the default of 1 the result is just the product
        /// of the attribute values.
        /// </summary>
        public float Constant { get; set; } = 1;

        public string OperatorName => GetType().Name;

        //Added for json settings so file can be open in the operator wizard
        public string FilterListSettings { get; set; }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId,
            EnrichmentExecutionSettings executionSettings)
        {
            // Stays null when none of the names match a column of the log, and in that case the
            // code below takes the event-table path.
            SourceEnum? attributeSource = null;

            if (NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName is null");

            if (AttributeNames == null)
                throw new EnrichmentErrorException("AttributeNames is null");

           // Names missing from the log are skipped. Among the columns found, the first one fixes
           // the source, and any later column from a different source stops the operator with an
           // error.
           foreach (var name in AttributeNames)
           {
               if (log.HasColumn(name))
               {
                   var column = log.GetColumn(name);
                   if (column != null)
                   {
                       if (!attributeSource.HasValue)
                       {
                           attributeSource = column.Source;
                       }
                       else if (attributeSource != column.Source)
                       {
                           throw new EnrichmentErrorException("All attributes must have the same source");
                       }
                   }
               }
           }


            // The result column is typed Double and lists AttributeNames as its inputs; if a
            // column of that name already exists, it is reused and its values are overwritten.
            if (!log.HasColumn(NewAttributeName))
            {
                if (attributeSource == SourceEnum.Case)
                {
                    log.CaseTable.AddColumnLater(NewAttributeName,
                        TypeEnum.Double, false, SuperColumnType.Derived, AttributeNames,
                        null, NewAttributeName,
                        DisplayFormatEnum.Text);
                }
                else
                {
                    log.EventTable.AddColumnLater(NewAttributeName,
                        TypeEnum.Double, false, SuperColumnType.Derived, AttributeNames,
                        null, NewAttributeName,
                        DisplayFormatEnum.Text);
                }
            }

            var filteredCaseView = log.CaseView;

            // With an empty filter list, every case of the log is processed.
            if (FilterList.List.Count > 0)
                filteredCaseView = FilterList.Execute(log.CaseView);

            if (attributeSource == SourceEnum.Case)
                MultiplyCaseValues(filteredCaseView);
            else
                MultiplyEventValues(filteredCaseView);

            return log;
        }

        private void MultiplyEventValues(SuperCaseView filteredCaseView)
        {
            ArgumentNullException.ThrowIfNull(NewAttributeName, nameof(NewAttributeName));
            ArgumentNullException.ThrowIfNull(AttributeNames, nameof(AttributeNames));

            foreach (var row in filteredCaseView.GetAllEvents())
            {
                // A null value is skipped, so it acts like a factor of 1: with Constant 2 and
                // values 3, null and 4 the stored total is 24, and a row whose values are all null
                // gets Constant itself.
                var total = Constant;
                foreach (var column in AttributeNames)
                {
                    if (row.GetValue(column) is not null)
                        total *= Convert.ToSingle(row.GetValue(column));
                }

                row.SetValue(NewAttributeName, total);
            }
        }

        private void MultiplyCaseValues(SuperCaseView filteredCaseView)
        {
            ArgumentNullException.ThrowIfNull(NewAttributeName, nameof(NewAttributeName));
            ArgumentNullException.ThrowIfNull(AttributeNames, nameof(AttributeNames));

            // Computes the same product as MultiplyEventValues, but writes it once per case row
            // instead of once per event.
            foreach (var row in filteredCaseView.Rows)
            {
                var total = Constant;
                foreach (var column in AttributeNames)
                {
                    if (row.GetValue(column) is not null)
                        total *= Convert.ToSingle(row.GetValue(column));
                }

                row.SetValue(NewAttributeName, total);
            }
        }

        /// <summary>
        /// Lists non-hidden attributes of Int64, Double, String or Int32 type: from the whole log
        /// when no source is given, from the event table for Event, and from the case table for any
        /// other source.
        /// </summary>
        public static SuperColumn[] GetValidAttributeName(SuperCaseView caseView, SourceEnum? sourceEnum = null)
        {
            if (sourceEnum == null)
                return
                    caseView.Log.GetAllColumns().Where(column => (column.DataType == TypeEnum.Int64 ||
                                                              column.DataType == TypeEnum.Double ||
                                                              column.DataType == TypeEnum.String ||
                                                              column.DataType == TypeEnum.Int32 ) && !column.Hidden).ToArray();

                
            if (sourceEnum == SourceEnum.Event)
                return caseView.Log.EventTable.ColumnList.Where(column => (column.DataType == TypeEnum.Int64 ||
                                                                       column.DataType == TypeEnum.Double ||
                                                                       column.DataType == TypeEnum.String ||
                                                                       column.DataType == TypeEnum.Int32 ) && !column.Hidden).ToArray();

            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Int64 ||
                                                              column.DataType == TypeEnum.Double ||
                                                              column.DataType == TypeEnum.String ||
                                                              column.DataType == TypeEnum.Int32 ) && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Looks for the result column in the case table only.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        //load settings of the operator from JSON
        public void LoadSettingsFromText(string text)
        {
            // Deserializes into a separate instance and copies its fields across, so a null result
            // leaves the current settings untouched.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorMultiplyCaseAtributes>(text);

            if (operatorSettings != null)
            {
                AttributeNames = operatorSettings.AttributeNames;
                NewAttributeName = operatorSettings.NewAttributeName;
                Constant = operatorSettings.Constant;

                if (operatorSettings.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(operatorSettings.FilterListSettings);
            }
        }

        //save setting of the parameter to a json string
        public string SaveSettingsToString()
        {
            // FilterList itself is ignored by the serializer, so its settings must be copied into
            // FilterListSettings before this object is serialized.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
