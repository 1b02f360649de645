/*
 * Builds a new calculated string attribute holding at most the last Length characters of a text
 * attribute. It writes either case rows or every event, depending on which table the source column
 * belongs to. Missing names throw, an unknown source column leaves the log as is, and non-string
 * values are skipped. GetValidAttributeName and GetValidAttributeNameSuperColumns apply the same
 * filter, returning names or the column objects.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

/// <summary>
/// For extracting N right most characters from the input text
/// </summary>

namespace valdetor.Engine.Enrichment
{
    public class OperatorTextRight : IEnrichmentOperator
    {
        public string ColumnName { get; set; }

        /// <summary>
        /// Number of trailing characters kept; 0 yields an empty string.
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

            if (!log.HasColumn(ColumnName))
            {
                return log;
            }

            var column = log.GetColumn(ColumnName);
            // A column reported present but not returned is treated like a missing one.
            if (column == null)
            {
                return log;
            }

            if (column.Source == SourceEnum.Case)
            {
                // Registered only when absent, so repeated runs write into the same column; it is
                // calculated from the source column and keeps its display format.
                if (!log.CaseTable.HasColumn(NewAttributeName))
                {
                    log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated,
                        new[] { ColumnName }, null, NewAttributeName, column.DisplayFormat);
                }
                foreach (var c in log.CaseView.Rows)
                {
                    // Values that are not strings become null through the as cast, and those rows
                    // get no new value.
                    var text = c.GetValue(ColumnName) as string;
                    if (text != null)
                    {
                        // The start index is text.Length - Length: with Length 3 and "ABCDE" the
                        // start is 5 - 3 = 2, giving "CDE". Text no longer than Length, such as
                        // "AB", is copied whole.
                        if (Length < text.Length)
                        {
                            var val = text.Substring(text.Length - Length, Length);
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
                // Same trimming as for cases, applied to each event whose source value is a
                // string.
                foreach (var e in log.CaseView.GetAllEvents())
                {
                    var text = e.GetValue(ColumnName) as string;
                    if (text != null)
                    {
                        if (Length < text.Length)
                        {
                            var val = text.Substring(text.Length - Length, Length);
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
            return (from column in caseView.Log.GetAllColumns()
                    where column.DataType == TypeEnum.String &&
                        !column.Hidden
                    select column.ColumnName).ToArray();
        }

        /// <summary>
        /// Uses the same filter as GetValidAttributeName but returns the columns themselves, so
        /// callers also get DisplayName and the other column details.
        /// </summary>
        public static SuperColumn[] GetValidAttributeNameSuperColumns(SuperCaseView caseView)
        {
            return (from column in caseView.Log.GetAllColumns()
                    where column.DataType == TypeEnum.String &&
                        !column.Hidden
                    select column).ToArray();
        }

        /// <summary>
        /// Always false, so the operator is never skipped as already calculated.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // Restores ColumnName, Length and NewAttributeName together; a null result, as from
            // the text "null", leaves them unchanged.
            var settingsNode = JsonConvert.DeserializeObject<OperatorTextRight>(text);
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
