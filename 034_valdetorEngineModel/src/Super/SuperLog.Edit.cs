using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using valdetor.Engine.Types;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// Changes made to a finished log: removing events, activities and cases, and reshaping its
    /// columns.
    /// </summary>
    public partial class SuperLog
    {
        public const string StandardCaseIdColumnName = "CaseId";
        public const string StandardActivityColumnName = "ActivityName";
        public const string StandardTimeColumnName = "ActivityTime";
        public const string StandardResourceColumnName = "Resource";
        public const string StandardStartTimeColumnName = "ActivityStartTime";
        public const string StandardExpectedOrderColumnName = "ExpectedOrder";

        /// <summary>
        /// Takes the events of these event table rows out of their cases; the rows stay in the
        /// table, hidden (internal case id -1).
        /// </summary>
        public void RemoveEvents(IEnumerable<int> eventRowIndexes)
        {
            ArgumentNullException.ThrowIfNull(eventRowIndexes, nameof(eventRowIndexes));
            var remove = new HashSet<int>(eventRowIndexes);
            if (remove.Count == 0)
            {
                return;
            }

            foreach (var eventRowIndex in remove)
            {
                new SuperEventRow(EventTable, eventRowIndex).HideThisEvent();
            }

            GenerateCaseView(false);
        }

        /// <summary>
        /// Removes every event of the activity from the log.
        /// </summary>
        public void DeleteActivity(string activityName)
        {
            var rows = CaseView.Rows.SelectMany(c => c.Events).Where(e => e.Activity == activityName).Select(e => e.RowIndex).ToArray();
            RemoveEvents(rows);
        }

        /// <summary>
        /// A new log without the cases of these case ids.
        /// </summary>
        public SuperLog RemoveCasesAndCreateNewLog(IEnumerable<string> caseIds)
        {
            ArgumentNullException.ThrowIfNull(caseIds, nameof(caseIds));
            var remove = new HashSet<string>(caseIds, StringComparer.Ordinal);
            return CreateNewLogFromCases(CaseView.Rows.Where(c => !remove.Contains(c.CaseIdString)));
        }

        /// <summary>
        /// Gives the special columns the standard names (CaseId, ActivityName, ActivityTime,
        /// Resource, ActivityStartTime, ExpectedOrder); the old name stays as the display name.
        /// </summary>
        public void RenameSpecialColumns()
        {
            CaseTable.CaseIdColumnName = RenameSpecialColumn(CaseTable, CaseTable.CaseIdColumnName, StandardCaseIdColumnName);
            EventTable.ActivityColumnName = RenameSpecialColumn(EventTable, EventTable.ActivityColumnName, StandardActivityColumnName);
            var startIsTime = EventTable.StartTimeColumnName == EventTable.TimeColumnName;
            EventTable.TimeColumnName = RenameSpecialColumn(EventTable, EventTable.TimeColumnName, StandardTimeColumnName);
            EventTable.ResourceColumnName = RenameSpecialColumn(EventTable, EventTable.ResourceColumnName, StandardResourceColumnName);
            EventTable.StartTimeColumnName = startIsTime ? EventTable.TimeColumnName : RenameSpecialColumn(EventTable, EventTable.StartTimeColumnName, StandardStartTimeColumnName);
            EventTable.ExpectedOrderColumnName = RenameSpecialColumn(EventTable, EventTable.ExpectedOrderColumnName, StandardExpectedOrderColumnName);
        }

        private string RenameSpecialColumn(SuperTable table, string columnName, string standardName)
        {
            if (string.IsNullOrEmpty(columnName) || columnName == standardName)
            {
                return columnName;
            }

            if (HasColumn(standardName))
            {
                throw new ArgumentException($"The column {columnName} cannot be renamed to {standardName}: that name is taken.");
            }

            var column = table.GetColumn(columnName);
            if (string.IsNullOrEmpty(column.DisplayName))
            {
                column.DisplayName = columnName;
            }
            table.RenameColumn(columnName, standardName);
            return standardName;
        }

        /// <summary>
        /// Changes a stored column to another type, converting each value; a value that does not
        /// convert becomes empty.
        /// </summary>
        public void ConvertColumnDataType(string columnName, TypeEnum dataType)
        {
            var table = GetStoredTable(columnName);
            var column = table.GetColumn(columnName);
            if (column.DataType == dataType)
            {
                return;
            }

            var values = new object[table.RowCount];
            for (int row = 0; row < values.Length; row++)
            {
                values[row] = table.GetValue(row, columnName);
            }

            column.ChangeType(dataType);
            var targetType = column.GetLanguageType();
            for (int row = 0; row < values.Length; row++)
            {
                var converted = ConvertValue(values[row], targetType);
                if (converted != null)
                {
                    table.SetValue(row, columnName, converted);
                }
            }

            CaseView.ClearCachedValues();
        }

        private static object ConvertValue(object value, Type targetType)
        {
            if (value == null)
            {
                return null;
            }

            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }

            try
            {
                if (targetType == typeof(string))
                {
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                }

                if (targetType == typeof(TimeSpan))
                {
                    return value is string text ? TimeSpan.Parse(text, CultureInfo.InvariantCulture) : null;
                }

                if (targetType == typeof(Guid))
                {
                    return value is string text ? Guid.Parse(text) : null;
                }

                return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces each distinct value of a text or whole-number column by "&lt;column&gt; 0001",
        /// "&lt;column&gt; 0002"... in order of first appearance; empty values stay empty.
        /// </summary>
        public void AnonymizeColumn(string columnName)
        {
            var table = GetStoredTable(columnName);
            var column = table.GetColumn(columnName);
            if (column.DataType != TypeEnum.String && column.DataType != TypeEnum.Int32 && column.DataType != TypeEnum.Int64)
            {
                throw new ArgumentException($"The column {columnName} of type {column.DataType} cannot be anonymized.");
            }

            if (column.DataType != TypeEnum.String)
            {
                ConvertColumnDataType(columnName, TypeEnum.String);
            }

            var numbers = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int row = 0; row < table.RowCount; row++)
            {
                if (table.GetValue(row, columnName) is not string value)
                {
                    continue;
                }

                if (!numbers.TryGetValue(value, out var number))
                {
                    number = numbers.Count + 1;
                    numbers.Add(value, number);
                }
                table.SetValue(row, columnName, $"{columnName} {number:0000}");
            }

            CaseView.ClearCachedValues();
        }

        /// <summary>
        /// Moves to the case table every event attribute that has one value in all the events of
        /// each case. The special event columns stay.
        /// </summary>
        public void ConvertEventColumnsToCaseColumnsWherePossible()
        {
            var special = new HashSet<string>(new[]
            {
                SuperEventTable.InternalCaseIdColumnName, EventTable.ActivityColumnName, EventTable.TimeColumnName,
                EventTable.ResourceColumnName, EventTable.StartTimeColumnName, EventTable.ExpectedOrderColumnName
            }.Where(n => n != null));

            var candidates = EventTable.ColumnList
                .Where(c => !c.IsCalculated && !special.Contains(c.ColumnName) && !CaseTable.HasColumn(c.ColumnName))
                .ToArray();

            foreach (var column in candidates)
            {
                var caseValues = new object[_cases.Count];
                bool sameInEachCase = true;
                for (int i = 0; i < _cases.Count && sameInEachCase; i++)
                {
                    var events = _cases[i].Events;
                    if (events.Length == 0)
                    {
                        continue;
                    }

                    object first = events[0].GetValue(column.ColumnName);
                    for (int e = 1; e < events.Length; e++)
                    {
                        if (!Equals(first, (object)events[e].GetValue(column.ColumnName)))
                        {
                            sameInEachCase = false;
                            break;
                        }
                    }
                    caseValues[i] = first;
                }

                if (!sameInEachCase)
                {
                    continue;
                }

                EventTable.RemoveColumn(column.ColumnName);
                var caseColumn = CaseTable.AddColumnLater(column.ColumnName, column.DataType, column.Hidden, column.ColumnType,
                    column.DerivedColumnNames, column.DerivedActivityNames, column.DisplayName, column.DisplayFormat);
                caseColumn.Description = column.Description;
                for (int i = 0; i < _cases.Count; i++)
                {
                    if (caseValues[i] != null)
                    {
                        _cases[i].SetValue(column.ColumnName, (dynamic)caseValues[i]);
                    }
                }
            }

            CaseView.ClearCachedValues();
        }

        private SuperTable GetStoredTable(string columnName)
        {
            var caseColumn = CaseTable.GetColumnOrNull(columnName);
            if (caseColumn != null && !caseColumn.IsCalculated)
            {
                return CaseTable;
            }

            if (EventTable.GetColumnOrNull(columnName) != null)
            {
                return EventTable;
            }

            throw new ArgumentException($"The column {columnName} is not a stored column of the log.");
        }
    }
}
