/*
 * Narrows a case view to the cases or events whose visible column values contain a search text,
 * or, with RemoveFilter set, to the input cases the search did not keep. Filter detects a type for
 * the text, GetUsedColumns turns that type into the columns to scan, and one of three searches,
 * picked by SearchSource, walks case rows, event rows or both. FilterType decides whether a hit
 * keeps whole cases or only the matching events, which are then handed to the log to build a new
 * view. Each cell is turned into text by GetColumnValueAsText and tested by TextValueMatch, which
 * reads the search text and the lower-case copy kept by the SearchText setter.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using Log = valdetor.SuperLogging.Log;

namespace valdetor.Engine.FilterAndCalculator.Filter.Text
{
    public class FilterSuperText : IFilter
    {
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Assigned only through the SearchText setter together with _searchTextLower, so the
        /// case-insensitive path does not lower the search text again for each cell.
        /// </summary>
        private string _searchText = string.Empty;

        public string SearchText
        {
            get => _searchText;
            set
            {
                // A null value is stored but leaves _searchTextLower at its previous value; Filter
                // returns before any search on null or empty text, so that copy is not read then.
                _searchText = value;
                if (value != null)
                {
                    _searchTextLower = value.ToLower();
                }
            }
        }

        private string _searchTextLower = string.Empty;

        public SearchSourceEnum SearchSource { get; set; } = SearchSourceEnum.CasesAndEvent;

        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Inverts the outcome: Filter returns the input cases that the search did not keep.
        /// </summary>
        public bool RemoveFilter { get; set; }

        /// <summary>
        /// Read only by the event-based searches: All keeps whole cases on any hit, while other
        /// values keep only the matched events.
        /// </summary>
        public SourceEnum FilterType { get; set; } = SourceEnum.All;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            // if no text to search for
            if (string.IsNullOrEmpty(SearchText))
            {
                // Null or empty text returns the input view itself, with no type detection and no
                // progress event.
                return caseView;
            }
            // The detected type only widens the set of searched columns; the match itself is
            // always a substring test on text.
            var bestDetectedType = new TypeDetector().DetectBestType(this.SearchText);

            SuperCaseView result = null;

            // A SearchSource value not listed here leaves result null, so the input view is
            // returned below.
            switch (this.SearchSource)
            {
                case SearchSourceEnum.Cases:
                    result = CasesSearch(caseView, bestDetectedType);
                    break;
                case SearchSourceEnum.Events:
                    result = EventsSearch(caseView, bestDetectedType);
                    break;
                case SearchSourceEnum.CasesAndEvent:
                    result = CasesAndEventSearch(caseView, bestDetectedType);
                    break;
            }

            // Only completion is reported; the searches raise no intermediate progress.
            SafelyFireProgressEvent(100);

            if (result != null)
            {
                if (RemoveFilter)
                {
                    // Except compares rows with their default equality: for input rows a, b, c and
                    // result row b, the new view holds a and c.
                    var excludedRows = caseView.Rows.Except(result.Rows);
                    if (excludedRows != null)
                    {
                        return new SuperCaseView(caseView.CaseTable, excludedRows.ToArray());
                    }
                }
                else
                {
                    return result;
                }
            }
            return caseView;
        }

        private SuperCaseView CasesSearch(SuperCaseView caseView, TypeEnum bestDetectedType)
        {
            // CasesSearch ignores FilterType and always keeps whole case rows.
            SuperColumn[] usedColumns = GetUsedColumns(caseView.CaseTable, bestDetectedType);

            List<SuperCaseRow> resultRowList = new();
            foreach (var caseRow in caseView.Rows)
            {
                if (IsInCaseValues(caseRow, usedColumns))
                {
                    resultRowList.Add(caseRow);
                }
            }

            return new SuperCaseView(caseView.CaseTable, resultRowList.ToArray());
        }

        /// <summary>
        /// Visible text columns are always searched. A search text detected as numeric also adds
        /// visible numeric columns, compared through their string form. Date and boolean
        /// text adds no columns.
        /// </summary>
        private static SuperColumn[] GetUsedColumns(SuperTable table, TypeEnum bestDetectedType)
        {
            List<SuperColumn> usedColumns = table.ColumnList
                .Where(p => p.DataType == TypeEnum.String && !p.Hidden)
                .ToList();

            switch (bestDetectedType)
            {
                // Int64 text also searches Int32 and TimeSpan columns, while Int32 or TimeSpan
                // text in the next case does not reach Int64 columns.
                case TypeEnum.Int64:
                    var longTypeColumns =
                        table.ColumnList.Where(p =>
                            (p.DataType == TypeEnum.Int64 ||
                        p.DataType == TypeEnum.TimeSpan || p.DataType == TypeEnum.Int32) && !p.Hidden);
                    usedColumns.AddRange(longTypeColumns);
                    break;

                case TypeEnum.TimeSpan:
                case TypeEnum.Int32:
                    var typeColumns =
                        table.ColumnList.Where(p =>
                            (p.DataType == TypeEnum.TimeSpan || p.DataType == TypeEnum.Int32) && !p.Hidden);
                    usedColumns.AddRange(typeColumns);
                    break;

                case TypeEnum.DateTime:
                    break;

                case TypeEnum.Boolean:
                    break;

                default:
                    break;
            }

            return usedColumns.ToArray();
        }

        private SuperCaseView EventsSearch(SuperCaseView caseView, TypeEnum bestDetectedType)
        {
            // Columns come from the log's event table, not the case table, so case attributes are
            // not searched here.
            SuperColumn[] usedEventColumns = GetUsedColumns(caseView.CaseTable.Log.EventTable, bestDetectedType);

            if (this.FilterType == SourceEnum.All)
            {
                // In All mode a case is kept whole as soon as one of its events matches.
                List<SuperCaseRow> allMatchingEventOccurences = new();
                foreach (var caseRow in caseView.Rows)
                {
                    if (IsInAnyEventValues(caseRow, usedEventColumns))
                    {
                        allMatchingEventOccurences.Add(caseRow);
                    }
                }
                return new SuperCaseView(caseView.CaseTable, allMatchingEventOccurences.ToArray());
            }

            // Otherwise the matching events are collected from every case and passed to the log,
            // which builds the returned view from them.
            List<SuperEventRow> resultRows = new();
            foreach (var eventRow in caseView.GetAllEvents())
            {
                if (IsInEventValues(eventRow, usedEventColumns))
                {
                    resultRows.Add(eventRow);
                }
            }
            var resultCaseView = caseView.Log.GenerateCaseViewFromEventRows(resultRows, false);
            return resultCaseView;
        }

        private bool IsInCaseValues(SuperCaseRow caseRow, IEnumerable<SuperColumn> columns)
        {
            foreach (var column in columns)
            {
                // A null cell is skipped, so a column without a value never matches.
                var value = GetColumnValueAsText(caseRow, column);
                if (value != null && TextValueMatch(value))
                {
                    return true;
                }
            }
            return false;
        }

        private bool TextValueMatch(string value)
        {
            if (value == null)
            {
                return false;
            }

            // Case-sensitive mode uses string.Contains, an ordinal comparison; otherwise the cell
            // is lowered with the current culture and compared with the lowered search text, so
            // cell "Invoice ABC" and search "abc" match only when CaseSensitive is false.
            if (CaseSensitive)
            {
                return value.Contains(_searchText);
            }

            return value.ToLower().Contains(_searchTextLower);
        }

        private static string GetColumnValueAsText(SuperRow row, SuperColumn column)
        {
            // Throws for a missing column or column name instead of returning null, so a bad
            // column list stops the search.
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }
            if (column.ColumnName == null)
            {
                throw new ArgumentNullException("column.ColumnName");
            }

            // String columns are read as strings, so a non-string value stored in one yields null;
            // other types use ToString, e.g. an Int32 cell holding 2048 becomes "2048" and matches
            // the search "04".
            string value = null;

            if (column.DataType == TypeEnum.String)
            {
                value = row.GetValue(column.ColumnName) as string;
            }
            else
            {
                var valueAsNumber = row.GetValue(column.ColumnName);
                if (valueAsNumber != null)
                {
                    value = valueAsNumber.ToString();
                }
            }

            return value;
        }

        private bool IsInEventValues(SuperEventRow eventRow, IEnumerable<SuperColumn> columns)
        {
            foreach (var column in columns)
            {
                var value = GetColumnValueAsText(eventRow, column);
                if (value != null && TextValueMatch(value))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsInAnyEventValues(SuperCaseRow caseRow, IEnumerable<SuperColumn> usedEventColumns)
        {
            // Stops at the first matching event of the case.
            foreach (var eventRow in caseRow.Events)
            {
                if (IsInEventValues(eventRow, usedEventColumns))
                {
                    return true;
                }
            }
            return false;
        }

        private SuperCaseView CasesAndEventSearch(SuperCaseView caseView, TypeEnum bestDetectedType)
        {
            // Case and event columns are chosen separately because each table has its own column
            // list.
            SuperColumn[] usedCaseColumns = GetUsedColumns(caseView.CaseTable, bestDetectedType);
            SuperColumn[] usedEventColumns = GetUsedColumns(caseView.CaseTable.Log.EventTable, bestDetectedType);

            if (this.FilterType == SourceEnum.All)
            {
                List<SuperCaseRow> resultRows = new();
                foreach (var caseRow in caseView.Rows)
                {
                    // The else branch skips the event scan once the case attributes already match.
                    if (IsInCaseValues(caseRow, usedCaseColumns))
                    {
                        resultRows.Add(caseRow);
                    }
                    else if (IsInAnyEventValues(caseRow, usedEventColumns))
                    {
                        resultRows.Add(caseRow);
                    }
                }

                return new SuperCaseView(caseView.CaseTable, resultRows.ToArray());
            }

            List<SuperEventRow> resultRowsAsEvents = new();
            foreach (var caseRow in caseView.Rows)
            {
                // A case-level match keeps all events of that case; otherwise only its matching
                // events are kept.
                if (IsInCaseValues(caseRow, usedCaseColumns))
                {
                    resultRowsAsEvents.AddRange(caseRow.Events);
                }
                else
                {
                    foreach (var eventRow in caseRow.Events)
                    {
                        if (IsInEventValues(eventRow, usedEventColumns))
                        {
                            resultRowsAsEvents.Add(eventRow);
                        }
                    }
                }
            }

            // The same log call as in EventsSearch turns the collected events into the returned
            // view.
            return caseView.Log.GenerateCaseViewFromEventRows(resultRowsAsEvents, false);
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializing into a new instance and copying its properties sends SearchText
            // through the setter, which refreshes the lowered copy; a JSON null leaves the current
            // settings untouched.
            var settings = JsonConvert.DeserializeObject<FilterSuperText>(text);
            if (settings != null)
            {
                this.SearchText = settings.SearchText;
                this.SearchSource = settings.SearchSource;
                this.RemoveFilter = settings.RemoveFilter;
                this.FilterType = settings.FilterType;
                this.CaseSensitive = settings.CaseSensitive;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Only values above 100 are clamped; lower values pass through as given.
                if (percent > 100)
                {
                    percent = 100;
                }
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception e)
            {
                // An exception from a progress subscriber is logged and swallowed, so it cannot
                // abort the filter.
                Log.Error(e, e.Message ?? "");
            }
        }
    }
}
