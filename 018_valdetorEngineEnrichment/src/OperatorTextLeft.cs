/*
 * Builds a new calculated string attribute holding at most the first Length characters of a text
 * attribute, on case rows or on all events depending on the source column's Source. Non-string
 * values are skipped, and missing names throw. A source column the log lacks leaves the log
 * unchanged. The Length setting is saved and restored with the names through the JSON settings.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

/// <summary>
///  Extract N left most characters from the input text.
/// </summary>

namespace valdetor.Engine.Enrichment
{
    public class OperatorTextLeft : IEnrichmentOperator
    {
        public string ColumnName { get; set; }

        /// <summary>
        /// Number of leading characters kept; a value of 0 gives an empty string for every non-null
        /// text.
        /// </summary>
        public int Length { get; set; }

        public string NewAttributeName { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }

            if (ColumnName == null)
            {
                throw new EnrichmentErrorException("ColumnName == null");
            }

            // A missing source column is not an error: the log is returned untouched and no new
            // attribute is created.
            if (!log.HasColumn(ColumnName))
            {
                return log;
            }

            var column = log.GetColumn(ColumnName);

            if (column == null)
            {
                return log;
            }

            if (column.Source == SourceEnum.Case)
            {
                // The new column is added only if the case table lacks it, so a second run
                // overwrites the values in the existing column; the source display format is
                // reused.
                if (!log.CaseTable.HasColumn(NewAttributeName))
                {
                    log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated,
                        new[] { ColumnName }, null, NewAttributeName, column.DisplayFormat);
                }
                foreach (var c in log.CaseView.Rows)
                {
                    // The as cast turns numbers, dates and other non-string values into null, so
                    // those rows are skipped and receive no value.
                    var text = c.GetValue(ColumnName) as string;
                    if (text != null)
                    {
                        // With Length 3, "ABCDE" is cut to "ABC", while "AB" is not longer than 3
                        // and is copied whole.
                        if (text.Length > Length)
                        {
                            var val = text.Substring(0, Length);
                            c.SetValue(NewAttributeName, val);
                        }
                        else
                        {
                            c.SetValue(NewAttributeName, text);
                        }
                    }
                }
            }
            else
            {
                if (!log.EventTable.HasColumn(NewAttributeName))
                {
                    log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated,
                        new[] { ColumnName }, null, NewAttributeName, column.DisplayFormat);
                }
                foreach (var e in log.CaseView.GetAllEvents())
                {
                    var text = e.GetValue(ColumnName) as string;
                    if (text != null)
                    {
                        if (text.Length > Length)
                        {
                            var val = text.Substring(0, Length);
                            e.SetValue(NewAttributeName, val);
                        }
                        else
                        {
                            e.SetValue(NewAttributeName, text);
                        }
                    }
                }
            }
            return log;
        }

        public static string[] GetValidAttributeName(SuperCaseView caseView)
        {
            // Offers the visible string columns, including calculated ones, as inputs.
            return (from column in caseView.Log.GetAllColumns()
                    where column.DataType == TypeEnum.String &&
                        !column.Hidden
                    select column.ColumnName).ToArray();
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // Length is restored together with the names; a null result keeps the current
            // settings.
            var settingsNode = JsonConvert.DeserializeObject<OperatorTextLeft>(text);
            if (settingsNode != null)
            {
                ColumnName = settingsNode.ColumnName;
                Length = settingsNode.Length;
                NewAttributeName = settingsNode.NewAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
