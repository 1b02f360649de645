/*
 * Reads typed column values out of a SuperCaseView and reduces them to a count, a minimum or a
 * maximum. GetAttributeValues collects values from rows or from all events, depending on the
 * column's source. GetValuesFromEventAttribue takes one chosen event per row. The Count, Min and
 * Max helpers wrap these two. A column whose data type differs from T yields no values, so counts
 * come back as 0 and Min or Max throw ValdetorEngineException.
 */
using System;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Types;

namespace valdetor.Model.SuperExtension
{
    public static class SuperCaseViewStatisticsExtensions
    {
        public static T[] GetAttributeValues<T>(this SuperCaseView caseView, string columnName)
        {

            var column = caseView.Log.GetColumn(columnName);
            // Runs before the null check, so an unsupported T throws ArgumentException from
            // GetTypeEnum even when the column is missing.
            var neededType = Engine.Model.TypeHelper.GetTypeEnum(typeof(T));

            ArgumentNullException.ThrowIfNull(column, "column is null. ColumnName: " + columnName);

            if (column.DataType != neededType)
            {
                return Array.Empty<T>();
            }

            // Case-source columns are read once from each row, and other columns from every event
            // returned by GetAllEvents. Null values are skipped, and the (T) cast unboxes, so the
            // stored object must be exactly of type T.
            if (column.Source == SourceEnum.Case)
            {
                return caseView.Rows.Select(c => new { c, value = c.GetValue(columnName) })
                    .Where(a => a.value is not null)
                    .Select(a => (T)a.value)
                    .ToArray();
            }

            return caseView.GetAllEvents()
                .Select(e => new { e, value = e.GetValue(columnName) })
                .Where(a => a.value is not null)
                .Select(a => (T)a.value)
                .ToArray();
        }

        public static int GetCountFromAttribute<T>(this SuperCaseView caseView, string columnName)
        {
            var values = caseView.GetAttributeValues<T>(columnName);
            return values.Length;
        }

        public static T GetMinFromAttribute<T>(this SuperCaseView caseView, string columnName)
        {
            var values = caseView.GetAttributeValues<T>(columnName);

            // Enumerable.Min would otherwise throw InvalidOperationException for an empty array of
            // a value type; this check raises ValdetorEngineException naming the column instead.
            if (values.Length == 0)
            {
                throw new ValdetorEngineException("There are no values for column: " + columnName + " to use for calculation");
            }

            return values.Min(p => p);
        }

        public static T GetMaxFromAttribute<T>(this SuperCaseView caseView, string columnName)
        {
            var values = caseView.GetAttributeValues<T>(columnName);

            if (values == null)
            {
                throw new ValdetorEngineException("There are no values for column: " + columnName + " to use for calculation");
            }

            if (values.Length == 0)
            {
                throw new ValdetorEngineException("There are no values for column: " + columnName + " to use for calculation");
            }

            return values.Max(p => p);
        }

        public static T[] GetValuesFromEventAttribue<T>(this SuperCaseView caseView,
            string columnName, string activityName, EventSelectionType selectionType)
        {
            var column = caseView.Log.GetColumn(columnName);
            var neededType = Engine.Model.TypeHelper.GetTypeEnum(typeof(T));

            // Unlike GetAttributeValues, a missing column raises ValdetorEngineException rather
            // than ArgumentNullException.
            if (column == null)
            {
                throw new ValdetorEngineException("Column: " + columnName + " doesn't exist");
            }

            if (column.DataType != neededType)
            {
                return Array.Empty<T>();
            }

            // Case-source columns give an empty result, because only event values are selected
            // here.
            if (column.Source == SourceEnum.Case)
            {
                return Array.Empty<T>();
            }

            // For each row, GetFirstOrLastEvent picks one event by activity name and selection
            // type. Rows without such an event, and events whose value is null, are dropped, so
            // the result has at most one value per row.
            var result = caseView.Rows.Select(c => new { c, dateEvent = c.GetFirstOrLastEvent(activityName, selectionType) })
                .Where(a => a.dateEvent is not null)
                .Select(a => a.dateEvent)
                .ToArray()
                .Select(e => new { e, value = e.GetValue(columnName) })
                .Where(a => a.value is not null)
                .Select(a => (T)a.value)
                .ToArray();

            return result;
        }

        public static int GetCountFromFromEventAttribue<T>(this SuperCaseView caseView, string columnName, string activityName, EventSelectionType selectionType)
        {
            var values = caseView.GetValuesFromEventAttribue<T>(columnName, activityName, selectionType);
            return values.Length;
        }

        public static T GetMinFromFromEventAttribue<T>(this SuperCaseView caseView, string columnName, string activityName, EventSelectionType selectionType)
        {
            var values = caseView.GetValuesFromEventAttribue<T>(columnName, activityName, selectionType);

            if (values.Length == 0)
            {
                throw new ValdetorEngineException("There are no values for column: " + columnName + " to use for calculation");
            }

            return values.Min(p => p);
        }

        public static T GetMaxFromFromEventAttribue<T>(this SuperCaseView caseView, string columnName, string activityName, EventSelectionType selectionType)
        {
            var values = caseView.GetValuesFromEventAttribue<T>(columnName, activityName, selectionType);

            if (values.Length == 0)
            {
                throw new ValdetorEngineException("There are no values for column: " + columnName + " to use for calculation");
            }

            return values.Max(p => p);
        }
    }
}
