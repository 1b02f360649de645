/*
 * Adds a Boolean case attribute that is true when a chosen string column's value equals any entry
 * of a configured group list. Execute checks the settings and the source column, registers the new
 * column, then writes true or false for every row of the case view. A failure on one row is
 * counted and logged without stopping the loop. The static helpers supply configuration choices:
 * candidate string columns and the distinct values of one column. Settings round-trip as JSON
 * text.
 */
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorAttributeBelongsToGroup : IEnrichmentOperator
    {
        /// <summary>
        /// Property specifying the column to be used to be compared in the test.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Property specifying the list of the groups to which a new column should be calculated on.
        /// </summary>
        public string[] GroupList { get; set; }

        /// <summary>
        /// Property specifying the name of the new column.
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The name of the operator
        /// </summary>
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// The main execution function of the operator.
        /// </summary>
        /// <param name="log">Log to be executed on</param>
        /// <param name="enrichmentBlockId">EnrichmentBlock ID.</param>
        /// <param name="executionSettings">The operator execution settings.</param>
        /// <returns>Returns the updated log file.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Each guard logs an error and returns the log unchanged, so no column is created when
            // the settings or the source column are invalid.
            if (ColumnName == null)
            {
                Log.Error("OperatorCaseAttributeBelongsToGroup.Execute: ColumnName is null");
                return log;
            }

            if (NewAttributeName == null)
            {
                Log.Error("OperatorCaseAttributeBelongsToGroup.Execute: NewAttributeName is null");
                return log;
            }

            if (GroupList == null)
            {
                Log.Error("OperatorCaseAttributeBelongsToGroup.Execute: GroupList is null");
                return log;
            }

            if (!log.CaseTable.HasColumn(ColumnName))
            {
                Log.Error("OperatorCaseAttributeBelongsToGroup.Execute: !log.CaseTable.HasColumn(" + ColumnName + ")");
                return log;
            }

            // Only String columns are accepted, because the values are matched against the string
            // entries of GroupList.
            if (log.CaseTable.GetColumn(ColumnName).DataType != TypeEnum.String)
            {
                Log.Error("OperatorCaseAttributeBelongsToGroup.Execute: column.DataType != TypeEnum.String");
                return log;
            }

            // The Boolean column is registered before any row is written, with ColumnName as the
            // only entry of the column-name array it is given.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Data, new string[] { ColumnName }, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);

            // Counts rows whose evaluation threw. Only the first 100 are logged, so one bad column
            // cannot flood the log.
            int count = 0;
            foreach (var c in log.CaseView.Rows)
            {
                try
                {
                    dynamic columnValue = c.GetValue(ColumnName);

                    // The match uses exact, case-sensitive equality. With GroupList {"A","B"}, a
                    // value of "A" gives true, while "a" or "C" gives false.
                    if (GroupList.Any(p => p == columnValue))
                    {
                        c.SetValue(NewAttributeName, true);
                    }
                    else
                    {
                        c.SetValue(NewAttributeName, false);
                    }
                }
                catch (System.Exception ee)
                {
                    // The counter keeps rising after the hundredth error, even though nothing more
                    // is logged.
                    if (count < 100)
                    {
                        Log.Error(ee, "OperatorCaseAttributeCompare.Execute error");
                    }
                    count++;
                }
            }

            return log;
        }

        public static string[] GetAllGroupValues(SuperCaseView caseView, string columnName)
        {
            // Values are read with an as-string cast, so any non-string value becomes null.
            // Grouping then keeps each distinct value once; for example, rows "A","B","A" give "A"
            // and "B".
            return caseView.Rows.Select(c => new { c, value = c.GetValue(columnName) as string }).GroupBy(a => a.value, a => a.c).Select(grp => grp.Key).ToArray();
        }

        public static SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            // Offers only visible, non-calculated String columns, which matches the String type
            // that Execute requires.
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.String && !column.Hidden && !column.IsCalculated).ToArray();
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Checks only that a column with this name exists, not how it was filled.
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // A null deserialization result leaves the current settings untouched. Only the three
            // settings properties are copied.
            var temp = JsonConvert.DeserializeObject<OperatorAttributeBelongsToGroup>(text);
            if (temp != null)
            {
                ColumnName = temp.ColumnName;
                GroupList = temp.GroupList;
                NewAttributeName = temp.NewAttributeName;
            }
            return;
        }

        public string SaveSettingsToString()
        {
            // This text is what LoadSettingsFromText reads back.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
