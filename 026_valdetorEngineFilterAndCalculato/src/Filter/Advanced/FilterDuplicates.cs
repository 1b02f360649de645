/*
 * Keeps only the rows of a case view whose values in the chosen columns are shared by at least one
 * other row, so that duplicate value combinations remain. Filter resolves ColumnNames against the
 * log, and GroupBySeveralColumns nests LINQ groupings one column at a time to find the shared
 * combinations. It then finds each combination's rows again by chaining equality attribute filters
 * over the whole view. Filter merges those rows, largest group first, into a new view over the
 * same case table, while ProgressEvent reports from 5 to 100 percent. Settings are stored as JSON
 * carrying ColumnNames.
 */
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.FilterAndCalculator.Filter.Advanced
{
    /// <summary>
    /// An IFilter whose only setting is ColumnNames, which must be filled directly or through
    /// LoadSettingsFromText before Filter is called.
    /// </summary>
    public class FilterDuplicates : IFilter
    {
        /// <summary>
        /// Columns whose combined values define a duplicate; Filter needs at least two that exist
        /// in the log, and grouping handles lists of two to five.
        /// </summary>
        public string[] ColumnNames { get; set; }

        /// <summary>
        /// Raised through UpdatePercent with a percentage; exceptions thrown by handlers are logged
        /// and not passed on to the caller of Filter.
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Gives no readable description of the filter; callers receive null.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Reports NotImplemented for every view, so settings are not checked here; Filter throws
        /// on bad settings instead.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Resolves the columns, finds the duplicate groups, then merges their rows into one view.
        /// </summary>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (ColumnNames == null || ColumnNames.Length == 0)
            {
                // Checked first, so a missing setting fails before any column lookup or grouping.
                throw new FilterErrorException("ColumnNames cannot be null or empty");
            }
            var columns = new List<SuperColumn>();
            // Names the log doesn't have, or that resolve to a null column, are skipped rather
            // than rejected.
            foreach (var name in ColumnNames)
            {
                if (caseView.Log.HasColumn(name))
                {
                    var column = caseView.Log.GetColumn(name);
                    if (column != null)
                    {
                        columns.Add(column);
                    }
                }
            }

            // Counts only the resolved columns, so ["A","Missing"] fails here even though two
            // names were given.
            if (columns.Count < 2)
            {
                throw new FilterErrorException("There are not enough valid input attributes");
            }

            // Grouping uses the names held by the resolved column objects, with null names
            // dropped.
            var columnNames = columns.Select(c => c.ColumnName).Where(name => name != null).ToArray();

            // Grouping covers two to five columns; for a longer list no groups are found and the
            // returned view has no rows.
            var filteredRows = GroupBySeveralColumns(caseView, columnNames);
            var newRows = new List<SuperCaseRow>();
            foreach (var filteredRow in filteredRows)
            {
                if (filteredRow.CaseView != null)
                {
                    // Groups arrive largest first, so the merged rows follow that order; rows
                    // already added are not added twice.
                    AddNewRows(newRows, filteredRow.CaseView.Rows);
                }
            }
            // Rows that belong to no duplicate group are left out of the new view.
            return new SuperCaseView(caseView.CaseTable, newRows);
        }

        /// <summary>
        /// Alternative single-pass grouping: each row is keyed by the concatenated text of its
        /// values, groups of one row are dropped, and each group's own rows become its CaseView
        /// directly, without attribute filtering.
        /// </summary>
        private FilteredRows[] GroupBySeveralColumnsUsingString(SuperCaseView caseView, string[] columnNames)
        {
            var result = new List<FilteredRows>();


            var groups = (from c in caseView.Rows
                          group c by ColumnsToString(c, columnNames) into grp
                          where grp.Count() > 1
                          select new { grp.Key, GroupCount = grp.Count(), grp });

            UpdatePercent(5);
            var done = 0;
            var count = groups.Count();

            // Take(count) keeps every group, so this only orders them largest first.
            foreach (var g in groups.OrderByDescending(p => p.GroupCount).Take(count).ToArray())
            {
                var first = g.grp.FirstOrDefault();
                if (first != null)
                {
                    var rows = new FilteredRows()
                    {
                        CaseCount = g.GroupCount,
                        CaseView = new SuperCaseView(caseView.Log.CaseTable, g.grp)
                    };
                    foreach (var columnName in columnNames)
                    {
                        // The values stored in NamedValues come from the group's first row.
                        var key = first.GetValue(columnName);

                        rows.NamedValues.Add(CreateNamedClass(columnName, key, caseView));
                    }
                    result.Add(rows);

                }
                var percent = 5 + (int)(0.5 + 95.0 * done / count);
                UpdatePercent(percent);

            }


            return result.ToArray();

        }

        /// <summary>
        /// Appends the text of each non-null value in column order with no separator; a null value
        /// adds nothing to the key.
        /// </summary>
        private static string ColumnsToString(SuperCaseRow c, string[] columnNames)
        {
            var text = new StringBuilder();
            foreach (var columnName in columnNames)
            {
                var value = c.GetValue(columnName);
                if (value != null)
                {
                    text.Append($"{value}");
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Appends each row of newRows that allRows does not already contain, keeping first-seen
        /// order.
        /// </summary>
        private static void AddNewRows(List<SuperCaseRow> allRows, List<SuperCaseRow> newRows)
        {
            foreach (var newRow in newRows)
            {
                if (!allRows.Contains(newRow))
                {
                    allRows.Add(newRow);
                }
            }
        }

        /// <summary>
        /// Groups by the first column, then splits each group by the next column, keeping only
        /// groups with more than one row at every level. For example, with columns A and B and rows
        /// (1,x), (1,x), (1,y), (2,x): A=1 holds three rows and splits into B=x with two rows,
        /// which is kept with CaseCount 2, and B=y with one row, which is dropped. A=2 has one row
        /// and is never split.
        /// </summary>
        private FilteredRows[] GroupBySeveralColumns(SuperCaseView caseView, string[] columnNames)
        {
            var result = new List<FilteredRows>();


            if (columnNames.Length == 2)
            {
                var first = FirstGroupBy(caseView, columnNames[0]);

                foreach (var firstGroup in first)
                {
                    // A group of one row can only produce sub-groups of one row, so it is pruned
                    // before it is split further.
                    if (firstGroup.Count() > 1)
                    {
                        foreach (var secondGroup in GroupBy(columnNames[1], firstGroup))
                        {
                            if (secondGroup.Count() > 1)
                            {
                                // The key of each grouping level is recorded with its column name;
                                // these pairs are used later to find the group's rows again.
                                var rows = new FilteredRows()
                                {
                                    CaseCount = secondGroup.Count()
                                };
                                rows.NamedValues.Add(CreateNamedClass(columnNames[0], firstGroup.Key, caseView));
                                rows.NamedValues.Add(CreateNamedClass(columnNames[1], secondGroup.Key, caseView));

                                result.Add(rows);
                            }
                        }
                    }
                }
            }
            else if (columnNames.Length == 3)
            {
                var first = FirstGroupBy(caseView, columnNames[0]);

                foreach (var firstGroup in first)
                {
                    if (firstGroup.Count() > 1)
                    {
                        foreach (var secondGroup in GroupBy(columnNames[1], firstGroup))
                        {
                            if (secondGroup.Count() > 1)
                            {
                                foreach (var thirdGroup in GroupBy(columnNames[2], secondGroup))
                                {
                                    if (thirdGroup.Count() > 1 && thirdGroup.Count() > 1)
                                    {
                                        var rows = new FilteredRows()
                                        {
                                            CaseCount = thirdGroup.Count()
                                        };
                                        rows.NamedValues.Add(CreateNamedClass(columnNames[0], firstGroup.Key, caseView));
                                        rows.NamedValues.Add(CreateNamedClass(columnNames[1], secondGroup.Key, caseView));
                                        rows.NamedValues.Add(CreateNamedClass(columnNames[2], thirdGroup.Key, caseView));
                                        result.Add(rows);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (columnNames.Length == 4)
            {
                var first = FirstGroupBy(caseView, columnNames[0]);

                foreach (var firstGroup in first)
                {
                    if (firstGroup.Count() > 1)
                    {
                        foreach (var secondGroup in GroupBy(columnNames[1], firstGroup))
                        {
                            if (secondGroup.Count() > 1)
                            {
                                foreach (var thirdGroup in GroupBy(columnNames[2], secondGroup))
                                {
                                    if (thirdGroup.Count() > 1)
                                    {
                                        foreach (var fourthGroup in GroupBy(columnNames[3], thirdGroup))
                                        {
                                            if (fourthGroup.Count() > 1)
                                            {
                                                var rows = new FilteredRows()
                                                {
                                                    CaseCount = fourthGroup.Count()
                                                };
                                                rows.NamedValues.Add(CreateNamedClass(columnNames[0], firstGroup.Key, caseView));
                                                rows.NamedValues.Add(CreateNamedClass(columnNames[1], secondGroup.Key, caseView));
                                                rows.NamedValues.Add(CreateNamedClass(columnNames[2], thirdGroup.Key, caseView));
                                                rows.NamedValues.Add(CreateNamedClass(columnNames[3], fourthGroup.Key, caseView));
                                                result.Add(rows);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (columnNames.Length == 5)
            {
                var first = FirstGroupBy(caseView, columnNames[0]);

                foreach (var firstGroup in first)
                {
                    if (firstGroup.Count() > 1)
                    {
                        foreach (var secondGroup in GroupBy(columnNames[1], firstGroup))
                        {
                            if (secondGroup.Count() > 1)
                            {
                                foreach (var thirdGroup in GroupBy(columnNames[2], secondGroup))
                                {
                                    if (thirdGroup.Count() > 1)
                                    {
                                        foreach (var fourthGroup in GroupBy(columnNames[3], thirdGroup))
                                        {
                                            if (fourthGroup.Count() > 1)
                                            {
                                                foreach (var fifthGroup in GroupBy(columnNames[4], fourthGroup))
                                                {
                                                    if (fifthGroup.Count() > 1)
                                                    {
                                                        {
                                                            var rows = new FilteredRows()
                                                            {
                                                                CaseCount = fifthGroup.Count()
                                                            };
                                                            rows.NamedValues.Add(CreateNamedClass(columnNames[0], firstGroup.Key, caseView));
                                                            rows.NamedValues.Add(CreateNamedClass(columnNames[1], secondGroup.Key, caseView));
                                                            rows.NamedValues.Add(CreateNamedClass(columnNames[2], thirdGroup.Key, caseView));
                                                            rows.NamedValues.Add(CreateNamedClass(columnNames[3], fourthGroup.Key, caseView));
                                                            rows.NamedValues.Add(CreateNamedClass(columnNames[4], fifthGroup.Key, caseView));
                                                            result.Add(rows);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Grouping is done by this point; the remaining progress, from 5 to 100, tracks how
            // the groups are rebuilt.
            UpdatePercent(5);
            var done = 0;
            var count = result.Count;

            // Take(count) keeps every entry, so this only puts the largest groups first.
            var filteredRows = result.OrderByDescending(p => p.CaseCount).Take(count).ToArray();

            for (var i = 0; i < filteredRows.Length; i++)
            {
                var filteredRow = filteredRows[i];
                // Each group starts again from the full input view and is narrowed by one equality
                // filter per recorded key.
                var newCaseView = caseView;

                for (var j = 0; j < filteredRow.NamedValues.Count; j++)
                {
                    var namedValue = filteredRow.NamedValues[j];
                    if (namedValue.ColumnName != null)
                    {
                        // Keys whose column the current view's log doesn't have are skipped, and
                        // the view stays as narrowed so far.
                        if (newCaseView.Log.HasColumn(namedValue.ColumnName))
                        {
                            // For keys A=1 and B=x, the first pass keeps the rows with A equal to
                            // 1, and the second pass keeps those among them with B equal to x.
                            newCaseView = new global::valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute()
                            {
                                ColumnName = namedValue.ColumnName,
                                CompareMethod = CompareMethodEnum.Equal,
                                CompareValue = namedValue.Value
                            }.Filter(newCaseView);
                        }
                    }
                }

                filteredRow.CaseView = newCaseView;
                done++;
                // With count 4 and done 1, 95.0 * 1 / 4 is 23.75, and adding 0.5 then truncating
                // gives 24, so 29 is reported; when done reaches 4 the value is exactly 100. The
                // loop never runs with count 0, so there is no division by zero.
                var percent = 5 + (int)(0.5 + 95.0 * done / count);
                UpdatePercent(percent);

            }


            return filteredRows;
        }



        /// <summary>
        /// Any exception thrown by a progress handler is caught and logged, so reporting progress
        /// cannot stop the filtering.
        /// </summary>
        private void UpdatePercent(int percent)
        {
            try
            {
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception error)
            {
                valdetor.SuperLogging.Log.Error(error, error.Message ?? "");
            }

        }
        /// <summary>
        /// Pairs a column name with a grouping key and the column's data type, falling back to
        /// String when the log lacks the column or returns a null column for it.
        /// </summary>
        private static NamedValue CreateNamedClass(string columnName, dynamic key, SuperCaseView caseView)
        {
            var type = TypeEnum.String;
            if (caseView.Log.HasColumn(columnName))
            {
                var column = caseView.Log.GetColumn(columnName);
                if (column != null)
                {
                    type = column.DataType;
                }
            }

            return new NamedValue()
            {
                ColumnName = columnName,
                Value = key,
                DataType = type,
            };
        }

        /// <summary>
        /// Groups the whole view's rows by one column's value using the key's default equality;
        /// rows with a null value form a group of their own.
        /// </summary>
        private static IEnumerable<IGrouping<object, SuperCaseRow>> FirstGroupBy(SuperCaseView caseView, string columnName)
        {
            return from c in caseView.Rows
                   group c by c.GetValue(columnName);
        }

        /// <summary>
        /// Splits an existing group by another column's value, in the same way as FirstGroupBy.
        /// </summary>
        private static IEnumerable<IGrouping<object, SuperCaseRow>> GroupBy(string columnName, IGrouping<object, SuperCaseRow> group)
        {
            return from c in @group
                   group c by c.GetValue(columnName);

        }

        public void LoadSettingsFromText(string text)
        {
            // Parses the text as a whole FilterDuplicates but copies only ColumnNames; JSON text
            // of null gives a null result, which is turned into an exception.
            var settings = JsonConvert.DeserializeObject<FilterDuplicates>(text);
            if (settings == null)
            {
                throw new ValdetorEngineException("Failed to deserialize FilterDuplicates settings");
            }
            this.ColumnNames = settings.ColumnNames;
        }

        public string SaveSettingsToString()
        {
            // Serializes this instance, including ColumnNames, in the form that
            // LoadSettingsFromText reads back.
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Lists names of the case table's columns that can be offered for duplicate search: only
        /// listed data types, not hidden, and never the case id column.
        /// </summary>
        public static string[] GetValidColumns(SuperCaseView caseView)
        {

            var columns = caseView.CaseTable.ColumnList.Where(column => ((column.DataType == TypeEnum.Boolean || column.DataType == TypeEnum.DateTime || column.DataType == TypeEnum.Int32
                    || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.TimeSpan || column.DataType == TypeEnum.TimeSpan || column.DataType == TypeEnum.String) && column.Hidden == false) &&
                  column.ColumnName != caseView.CaseTable.CaseIdColumnName).Select(column => column.ColumnName).ToArray();

            return columns;

        }
    }
}
