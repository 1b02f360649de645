/*
 * Builds a synthetic event log for tests: a case table with an identifier column and an event
 * table with activity and timestamp columns, filled with random cases and events, then widened
 * with randomly typed attribute columns. CreateRandomTestLog runs the whole flow: declare columns,
 * size both tables, create each case and its events through AddRandomEvents, finish the tables,
 * then add attributes one at a time. Each attribute gets a small pool of candidate values from
 * GetPossibleValues and GetRandomValue, and every case or event is given a random pick from that
 * pool. All randomness comes from one shared seeded generator, so the output depends on the exact
 * order of calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.Model.Factory
{
    public class TestLogFactory
    {
        /// <summary>
        /// A fixed seed makes repeated runs in a fresh process produce the same log, but only while
        /// the calls to this shared generator keep the same order; adding or moving one draw shifts
        /// every later value.
        /// </summary>
        private static readonly Random _random = new(0);
        private static readonly string _caseIdColumnName = "CaseId";
        private static readonly string _activityColumnName = "ActivityName";
        private static readonly string _activityTimeColumnName = "ActivityTime";

        public static SuperLog CreateRandomTestLog(
            int numberOfCases,
            int numberOfEventsPerCase,
            int numberOfActivities,
            int numberOfAttributes,
            int eventDayRange)
        {
            var log = new SuperLog();

            log.CaseTable.AddColumn(_caseIdColumnName, TypeEnum.String, false);
            // Columns are declared before the table is sized, and sizing happens before the first
            // GetNextCase call.
            log.CaseTable.FinishTableSetup(numberOfCases);

            log.EventTable.AddColumn(_activityColumnName, TypeEnum.String, false);
            log.EventTable.AddColumn(_activityTimeColumnName, TypeEnum.DateTime, false);
            // Each case receives at least one and at most numberOfEventsPerCase events when that
            // count is positive, so this product is an upper bound on event rows; for example, 100
            // cases at 5 per case gives 500 rows.
            log.EventTable.FinishTableSetup(numberOfCases * numberOfEventsPerCase);

            // Only the case id, timestamp and activity roles are named here; the remaining three
            // arguments are passed empty.
            log.SetSpecialColumnNames(_caseIdColumnName, _activityTimeColumnName, _activityColumnName, "", "",
                "");

            for (int i = 0; i < numberOfCases; i++)
            {
                var curCase = log.GetNextCase();
                curCase.SetValue(_caseIdColumnName, $"Case {i + 1}");
                AddRandomEvents(curCase, numberOfEventsPerCase, numberOfActivities, eventDayRange);
                // Progress is printed once every 100 cases.
                if ((i + 1) % 100 == 0)
                {
                    Console.WriteLine($"Case {i + 1} created of {numberOfCases}");
                }
            }

            // The attribute pass below reads rows through CaseView and GetAllEvents, so it runs
            // only after all cases and events exist and the tables are finished.
            log.FinishTables();

            // now we add the attributes
            Console.WriteLine($"Adding {numberOfAttributes} attributes");
            for (int i = 0; i < numberOfAttributes; i++)
            {
                AddRandomAttribute(log, i);
            }

            var columns = log.CaseView.Log.GetAllColumns().Where(p => !p.Hidden);
            return log;
        }

        private static void AddRandomAttribute(SuperLog log, int attributeIndex)
        {
            // Next(6) yields 0 to 5, so half of the attributes are strings and one sixth each are
            // boolean, date-time and time span.
            var dataType = _random.Next(6);
            switch (dataType)
            {
                case 0:
                case 1:
                case 2:
                    AddRandomAttribute(log, TypeEnum.String, Types.DisplayFormatEnum.Text,
                        attributeIndex);
                    break;
                case 3:
                    AddRandomAttribute(log, TypeEnum.Boolean, Types.DisplayFormatEnum.TrueFalse,
                        attributeIndex);
                    break;
                case 4:
                    AddRandomAttribute(log, TypeEnum.DateTime, Types.DisplayFormatEnum.DateAndTime,
                        attributeIndex);
                    break;

                case 5:
                    AddRandomAttribute(log, TypeEnum.TimeSpan, Types.DisplayFormatEnum.TimeSpan,
                        attributeIndex);
                    break;
                case 6:
                    AddRandomAttribute(log, TypeEnum.Int32, Types.DisplayFormatEnum.Number,
                        attributeIndex);
                    break;
                case 7:
                    AddRandomAttribute(log, TypeEnum.Single, Types.DisplayFormatEnum.Number2,
                        attributeIndex);
                    break;
            }
        }

        private static void AddRandomAttribute(SuperLog log, TypeEnum dataType, DisplayFormatEnum displayFormat,
            int attributeIndex)
        {
            var timeStart = Stopwatch.StartNew();
            // This gives a blank probability from 0 to 0.09, applied to each pool entry rather
            // than to each row.
            var randomNullPercent = _random.Next(10) / 100.0;
            // The integer division happens before the scaling, so 250 rows gives 25 times a random
            // factor in [0,1), for example 12. Fewer than 10 rows gives 0, which the lower bound
            // raises to 1.
            var maxCategories = Math.Max(1, (int) (log.CaseView.Rows.Count / 10 * _random.NextSingle()));
            // About 70% of attributes go on cases and the rest on events.
            var isCaseAttribute = _random.NextDouble() < 0.7;

            Console.WriteLine(
                $"Adding attribute {attributeIndex + 1}. DataType: {dataType}, isCaseAttribute: {isCaseAttribute}, maxCategories: {maxCategories}, randomNullPercent: {randomNullPercent}");

            if (isCaseAttribute)
            {
                // The name includes the current column count plus one, so each new case column
                // gets a fresh suffix.
                var columnName = $"CaseAttribute_{log.CaseTable.ColumnList.Count + 1}";
                var possibleValues = GetPossibleValues(columnName, maxCategories, dataType, randomNullPercent);
                var column = log.CaseTable.AddColumnLater(columnName, dataType, false, SuperColumnType.Data, null, null,
                    columnName, displayFormat);
                // A null column means the table did not accept the new column, so no values are
                // written.
                if (column != null)
                {
                    for (int i = 0; i < log.CaseView.Rows.Count; i++)
                    {
                        var curCase = log.CaseView.Rows[i];

                        // Each row picks a pool entry uniformly. A null entry leaves the cell
                        // unset, so the real blank share depends on how many pool entries came out
                        // null. For example, a one-entry pool with a non-null value produces no
                        // blanks at all.
                        var index = _random.Next(maxCategories);
                        var value = possibleValues[index];
                        if (value != null)
                        {
                            curCase.SetValue(columnName, value);
                        }
                    }
                }
            }
            else
            {
                var columnName = $"EventAttribute_{log.EventTable.ColumnList.Count + 1}";
                var possibleValues = GetPossibleValues(columnName, maxCategories, dataType, randomNullPercent);
                var column = log.EventTable.AddColumnLater(columnName, dataType, false, SuperColumnType.Data, null,
                    null,
                    columnName, displayFormat);
                if (column != null)
                {
                    // Every event across all cases gets a pick from the same pool.
                    foreach (var curEvent in log.CaseView.GetAllEvents())
                    {
                        var index = _random.Next(maxCategories);
                        var value = possibleValues[index];
                        if (value != null)
                        {
                            curEvent.SetValue(columnName, value);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The result is returned as a dynamic typed nullable array, so indexing it yields a value
        /// of the column's type or null for the caller's null check. Any type without a case here
        /// throws.
        /// </summary>
        private static dynamic GetPossibleValues(string columnName, int maxCategories, TypeEnum dataType,
            double randomNullPercent)
        {
            switch (dataType)
            {
                case TypeEnum.String:
                {
                    var possibleValues = new List<string>();
                    for (int i = 0; i < maxCategories; i++)
                    {
                        var value = GetRandomValue(columnName, i, dataType, randomNullPercent);
                        possibleValues.Add(value);
                    }

                    return possibleValues.ToArray();
                }
                case TypeEnum.Int32:
                    {
                        var possibleValues = new List<int?>();
                        for (int i = 0; i < maxCategories; i++)
                        {
                            var value = GetRandomValue(columnName, i, dataType, randomNullPercent);
                            possibleValues.Add(value);
                        }

                        return possibleValues.ToArray();
                    }
                case TypeEnum.DateTime:
                    {
                        var possibleValues = new List<DateTime?>();
                        for (int i = 0; i < maxCategories; i++)
                        {
                            var value = GetRandomValue(columnName, i, dataType, randomNullPercent);
                            possibleValues.Add(value);
                        }

                        return possibleValues.ToArray();
                    }
                case TypeEnum.Boolean:
                    {
                        var possibleValues = new List<bool?>();

                        for (int i = 0; i < maxCategories; i++)
                        {
                            var value = GetRandomValue(columnName, i, dataType, randomNullPercent);
                            possibleValues.Add(value);
                        }

                        return possibleValues.ToArray();
                    }
                case TypeEnum.Single:
                    {
                        var possibleValues = new List<float?>();
                        for (int i = 0; i < maxCategories; i++)
                        {
                            var value = GetRandomValue(columnName, i, dataType, randomNullPercent);
                            possibleValues.Add(value);
                        }

                        return possibleValues.ToArray();
                    }
                case TypeEnum.TimeSpan:
                    {
                        var possibleValues = new List<TimeSpan?>();
                        for (int i = 0; i < maxCategories; i++)
                        {
                            var value = GetRandomValue(columnName, i, dataType, randomNullPercent);
                            possibleValues.Add(value);
                        }

                        return possibleValues.ToArray();
                    }
            }

            throw new Exception("Unknown data type");
        }

        private static dynamic GetRandomValue(string columnName, int index, TypeEnum dataType, double randomNullPercent)
        {
            // The null draw is made before the type is considered, so each candidate has the same
            // blank chance whatever its type.
            if (_random.NextDouble() < randomNullPercent)
            {
                return null;
            }

            switch (dataType)
            {
                case TypeEnum.String:
                    // String values embed the column name and the pool index, so the candidates
                    // are distinct, such as "CaseAttribute_3 0" and "CaseAttribute_3 1".
                    return $"{columnName} {index}";
                case TypeEnum.Int32:
                    return _random.Next(10000);
                case TypeEnum.DateTime:
                    // The result is a day within 730 days of a fixed base date, truncated to
                    // midnight; about 80% of these then get a whole hour from 0 to 23 added.
                    var date = new DateTime(2020, 1, 1).AddDays(_random.Next(730)).Date;
                    if (_random.NextDouble() < 0.8)
                    {
                        // have a time to some of the dates.
                        return date.AddHours(_random.Next(24));
                    }

                    return date;
                case TypeEnum.Boolean:
                    // Roughly 70% of boolean candidates are true.
                    if (_random.NextDouble() < 0.7)
                    {
                        return true;
                    }

                    return false;
                case TypeEnum.Single:
                    return 10000d * _random.NextSingle();
                case TypeEnum.TimeSpan:
                    // Durations are whole hours from 0 to 9999.
                    return TimeSpan.FromHours((_random.Next(10000)));
            }

            return null;
        }

        private static void AddRandomEvents(SuperCaseRow curCase, int numberOfEventsPerCase, int numberOfActivities,
            int eventDayRange)
        {
            // Next returns 0 to one less than the limit, and zero is raised to one. With a limit
            // of 5 a case gets 1 to 4 events, and with a limit of 1 it always gets exactly one.
            var numberOfEvents = _random.Next(numberOfEventsPerCase);
            if (numberOfEvents == 0)
            {
                numberOfEvents = 1;
            }

            for (int i = 0; i < numberOfEvents; i++)
            {
                // The event row is requested from the case's own log so that it is attached to
                // this case.
                var curEvent = curCase.GetLog().GetNextEventRowForACase(curCase);
                // Activity names run from Activity_0 to one less than numberOfActivities.
                var activity = $"Activity_{_random.Next(numberOfActivities)}";
                curEvent.SetValue(_activityColumnName, activity);
                // The event day is offset from a fixed base date by 0 to eventDayRange minus one
                // days; about half of the events also get a whole-hour offset.
                var dateTime = new DateTime(2020, 1, 1).AddDays(_random.Next(eventDayRange));
                if (_random.NextDouble() > 0.5)
                {
                    dateTime = dateTime.AddHours(_random.Next(24));
                }

                curEvent.SetValue(_activityTimeColumnName, dateTime);
            }
        }
    }
}
