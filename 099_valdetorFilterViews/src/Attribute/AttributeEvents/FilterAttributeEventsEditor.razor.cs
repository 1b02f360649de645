/*
 * Blazor editor that builds a FilterAttributeEvents filter: the user picks an attribute column, a
 * compare method and a compare value or set of values, and chooses whether matching events are
 * removed or kept. The first render loads defaults, and in edit mode it copies the saved filter
 * and replays the column setup without clearing it; until then BuildRenderTree shows only a
 * loading placeholder. Picking a column reads its data type and existing values, which decide the
 * compare methods offered and which value input is drawn. Inputs store raw text, selected strings
 * or a picked date; HandleOnCompareValueTextChanged and HandleOnSelectedValuesChanged convert
 * those into Filter.CompareValue and Filter.CompareArray, and ValidateInputSettings runs both
 * before validating. Most changes end in OnValueChanged, which regenerates the block title when
 * auto titling is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Components.DateTimePicker;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Activities;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Super.Components.Select;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.SuperLogging;

namespace valdetor.FilterViews.Attribute.AttributeEvents;

/// <summary>
/// Edits one attribute filter over events. Filter holds the state the host reads through GetFilter,
/// while the other properties hold the inputs' view of it, such as the raw text, the selected
/// strings and the picked date, until the handlers convert them.
/// </summary>
public class FilterAttributeEventsEditor : ValdetorFilterEditorBase
{
    /// <summary>
    /// Set from the case view passed to SetDefaultValues; BuildRenderTree uses its Log to tell
    /// activity columns apart and to list activity infos.
    /// </summary>
    public SuperCaseView CaseView { get; set; }

    public List<SuperColumn> AllColumns { get; set; }

    /// <summary>
    /// Compare methods offered for the chosen column. Null hides the Compare Type dropdown. String,
    /// Int32 and Int64 columns get IsOneOf appended, while Boolean columns are cut down to Equal.
    /// </summary>
    public List<CompareMethodEnum> AllCompareMethods { get; set; }

    public List<string> AllColumnValues { get; set; }

    public FilterAttributeEvents Filter { get; set; }

    /// <summary>
    /// Data type of the chosen column, read from the case table or else from the event table; it
    /// picks the parse in ConvertTextToValue and the value input drawn in BuildRenderTree.
    /// </summary>
    public TypeEnum SelectedColumnType { get; set; }

    public FilterAttributeEventsValidator FilterValidator { get; set; }

    /// <summary>
    /// Names of all activities with a non-blank name, passed to the activity multi-select; null
    /// when the case view or its activity list is null.
    /// </summary>
    public List<string> ValidActivityNames { get; private set; }

    /// <summary>
    /// Set to an empty array each time a non-blank column is chosen. Only its being non-null is
    /// checked, and that check gates the String, Int32 and Int64 value inputs.
    /// </summary>
    public object[] ExistingValues { get; private set; }

    /// <summary>
    /// Text form of the single compare value, shared by the text, dropdown and bool inputs. The
    /// string (Blank) stands for a null value and is turned into null before conversion.
    /// </summary>
    public string CompareValueText { get; set; }

    public ValdetorDropdownEnumSingle<CompareMethodEnum> CompareMethodDropdownRef { get; set; }

    /// <summary>
    /// Date picked for DateTime columns; for those columns it is the source of CompareValueText,
    /// not the other way round.
    /// </summary>
    public DateTime? CompareValueDate { get; set; }

    /// <summary>
    /// Non-empty existing values of a String, Int32 or Int64 column, sorted, with Name and Value
    /// both set to the raw value. It feeds the multi-select, its search and the Equal dropdowns.
    /// </summary>
    private List<FilterAttributeEventsMultiSelectData> ExistingValuesWithNames { get; set; }

    /// <summary>
    /// Strings chosen in the IsOneOf multi-select; HandleOnSelectedValuesChanged turns them into
    /// Filter.CompareArray.
    /// </summary>
    private string[] SelectedValues { get; set; }

    private List<TimeSpanDurationTypeEnum> AllDurationTypes { get; set; }

    /// <summary>
    /// True when the column's existing values include null or empty ones alongside at least one
    /// non-empty value, so the multi-select offers a (Blank) option.
    /// </summary>
    private bool AddBlankSelection { get; set; }

    /// <summary>
    /// While true, BuildRenderTree leaves out the Compare Type dropdown; ColumnNameChanged sets it
    /// around its reset of the compare method.
    /// </summary>
    private bool ResetCompareType { get; set; }

    /// <summary>
    /// False until the first render has loaded the defaults; while it is false, BuildRenderTree
    /// draws only a loading spinner.
    /// </summary>
    public bool Loaded { get; private set; } = false;

    /// <summary>
    /// Defaults are loaded after the first render rather than before it, so the first pass shows
    /// the loading spinner. A failure in SetDefaultValues goes to RaiseException and leaves Loaded
    /// false, so the spinner stays.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                this.SetDefaultValues(EditorWrapper.CaseView);
                Loaded = true;
                // need to update the page to remove "Loading..."
                StateHasChanged();
            }
            catch (Exception e)
            {
                this.RaiseException(e);
            }
        }
    }

    /// <summary>
    /// Always starts from a fresh filter and validator. In edit mode the saved filter's fields are
    /// copied into the new instance rather than edited in place, so later edits change the new
    /// object and not the saved block's filter object.
    /// </summary>
    protected override void SetDefaultValues(SuperCaseView caseView)
    {
        CaseView = caseView;
        Filter = new FilterAttributeEvents();
        FilterValidator = new FilterAttributeEventsValidator();
        ValidActivityNames = caseView?.GetAllActivityInfos()?.Where(x => !string.IsNullOrWhiteSpace(x.ActivityName)).Select(x => x.ActivityName ?? "")
            .ToList();
        AllColumns = GetColumnOrdered(caseView).ToList();

        // This branch assumes the existing block is a FilterBlock holding a FilterAttributeEvents.
        if (EditorWrapper.SettingsViewState == BlockViews.ESettingsViewState.Edit)
        {
            var filter = ((FilterBlock)EditorWrapper.ExistingBlock).Filter as FilterAttributeEvents;
            Filter.ColumnName = filter.ColumnName;
            Filter.CompareMethod = filter.CompareMethod;
            Filter.CompareValue = filter.CompareValue;
            Filter.CompareArray = filter.CompareArray;
            Filter.RemoveFilter = filter.RemoveFilter;
            Filter.TimeSpanUnits = filter.TimeSpanUnits;
            // Set before ColumnNameChanged because its DateTime and TimeSpan branches read this
            // text to restore the picker date and the number in the saved units. A null saved
            // value shows as (Blank).
            CompareValueText = filter.CompareValue != null ? filter.CompareValue.ToString() : "(Blank)";
            // Passing true for firstRenderEdit loads the column's type, compare methods and
            // existing values without the reset that a user's column change does, so the copied
            // method and values survive.
            ColumnNameChanged(Filter.ColumnName, true);

            // The selected strings are rebuilt from the saved array for the multi-select; null
            // entries become (Blank).
            if (filter.CompareArray != null)
            {
                SelectedValues = ConvertValuesToText(Filter.CompareArray);
            }
        }
    }

    /// <summary>
    /// Builds the label-to-value pairs that describe a saved block: attribute, compare method, then
    /// either the count of selected values for IsOneOf or the single compare value, then whether
    /// cases are removed or kept. Any block that is not a FilterBlock holding a
    /// FilterAttributeEvents gives null.
    /// </summary>
    public override Dictionary<string, object> GetParameters(BaseBlock block)
    {
        if (block is FilterBlock blockfilter)
        {
            if (blockfilter.Filter is FilterAttributeEvents filter)
            {
                var parameters = new Dictionary<string, object>{{"Attribute", filter.ColumnName}, {"Compare Method", filter.CompareMethod}};
                // Only IsOneOf reports the array; with any other method a leftover array is
                // ignored and the single value is shown. Example: an IsOneOf filter with three
                // chosen values gives Compare array = 3 selected.
                if (filter.CompareArray != null && filter.CompareMethod == CompareMethodEnum.IsOneOf)
                {
                    parameters.Add("Compare array", $"{((Array)filter.CompareArray).Length} selected");
                }
                else
                {
                    // Null and empty strings both show as Blank. Dates use the invariant culture
                    // with a short month name, day and year, so the text does not depend on the
                    // user's locale. Other values are added as the objects themselves.
                    if (filter.CompareValue == null)
                    {
                        parameters.Add("Compare value", "Blank");
                    }
                    else if (filter.CompareValue is string)
                    {
                        if (string.IsNullOrEmpty(filter.CompareValue as string))
                        {
                            parameters.Add("Compare value", "Blank");
                        }
                        else
                        {
                            parameters.Add("Compare value", filter.CompareValue);
                        }
                    }
                    else if (filter.CompareValue is DateTime)
                    {
                        parameters.Add("Compare value", (filter.CompareValue as DateTime?).Value.ToString("MMM d yyyy", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        parameters.Add("Compare value", filter.CompareValue);
                    }
                }

                parameters.Add("Cases", filter.RemoveFilter ? "Removed" : "Kept");
                return parameters;
            }
            else
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Valid columns from FilterAttributeEvents, sorted by display name. If the lookup throws, the
    /// error goes to RaiseException and an empty array is returned, so AllColumns is not left null
    /// by a failed lookup.
    /// </summary>
    private SuperColumn[] GetColumnOrdered(SuperCaseView caseView)
    {
        try
        {
            return FilterAttributeEvents.GetValidColumns(caseView).OrderBy(p => p.DisplayName).ToArray();
        }
        catch (Exception e)
        {
            RaiseException(e);
        }

        return Array.Empty<SuperColumn>();
    }

    /// <summary>
    /// Recomputes the filter from the current inputs and reports to the parent whether it is
    /// complete. NotifyParent gets true only when neither the blank check nor the FluentValidation
    /// validator added a message.
    /// </summary>
    public override void ValidateInputSettings()
    {
        try
        {
            this.ValidationErrorMessages.Clear();

            // An Equal compare with blank text is refused for every column type except DateTime
            // and Single. The Boolean (Blank) option is non-blank text, so it passes here and only
            // becomes a null value in the next step.
            if (SelectedColumnType != TypeEnum.DateTime && SelectedColumnType != TypeEnum.Single && Filter.CompareMethod == CompareMethodEnum.Equal && string.IsNullOrWhiteSpace(CompareValueText))
            {
                ValidationErrorMessages.Add(@"Select a search value from the list.");
            }

            // Both conversions run before the validator so that it sees the values now in the
            // inputs. Number and TimeSpan inputs only store text as the user types, so this is
            // where their Filter values get set.
            HandleOnCompareValueTextChanged();
            HandleOnSelectedValuesChanged();

            ValidationResult results = this.FilterValidator.Validate(Filter);
            if (!results.IsValid)
            {
                ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
            }

            NotifyParent(!ValidationErrorMessages.Any());
        }
        catch (Exception e)
        {
            this.RaiseException(e);
        }
    }

    /// <summary>
    /// Returns the same Filter instance that the editor keeps changing, not a copy.
    /// </summary>
    protected override IFilter GetFilter()
    {
        return this.Filter;
    }

    /// <summary>
    /// Empty text and text that fails to parse both give null, so bad input reads the same as
    /// blank. Parsing uses the current culture. A type with no case here is reported through
    /// RaiseException, and null is returned.
    /// </summary>
    private object ConvertTextToValue(string currentValue)
    {
        try
        {
            if (string.IsNullOrEmpty(currentValue))
            {
                return null;
            }

            // Each case returns its own boxed type, so Filter.CompareValue holds a string, int,
            // long, float, double, bool, Guid, DateTime or TimeSpan that matches the column.
            switch (SelectedColumnType)
            {
                case TypeEnum.String:
                    {
                        return currentValue;
                    }
                case TypeEnum.Int32:
                    {
                        int valueParse;
                        return int.TryParse(currentValue, out valueParse) ? valueParse : null;
                    }
                case TypeEnum.DateTime:
                    {
                        DateTime valueParse;
                        return DateTime.TryParse(currentValue, out valueParse) ? valueParse : null;
                    }
                case TypeEnum.Boolean:
                    {
                        bool valueParse;
                        return bool.TryParse(currentValue, out valueParse) ? valueParse : null;
                    }
                case TypeEnum.Single:
                    {
                        float valueParse;
                        return float.TryParse(currentValue, out valueParse) ? valueParse : null;
                    }
                case TypeEnum.Int64:
                    {
                        long valueParse;
                        return long.TryParse(currentValue, out valueParse) ? valueParse : null;
                    }
                case TypeEnum.Double:
                    {
                        double valueParse;
                        return double.TryParse(currentValue, out valueParse) ? valueParse : null;
                    }
                case TypeEnum.Guid:
                    {
                        Guid valueParse;
                        return Guid.TryParse(currentValue, out valueParse) ? valueParse : null;
                    }
                // TimeSpan text is a plain number read in Filter.TimeSpanUnits. Weeks, months and
                // years become fixed day counts of 7, 30 and 365. Example: 2.5 with Weeks gives
                // FromDays(17.5), and 1 with Months gives 30 days. None or any other unit gives
                // null.
                case TypeEnum.TimeSpan:
                    {
                        double valueParse;
                        if (double.TryParse(currentValue, out valueParse))
                        {
                            return Filter.TimeSpanUnits switch
                            {
                                TimeSpanDurationTypeEnum.Days => TimeSpan.FromDays(valueParse),
                                TimeSpanDurationTypeEnum.Hours => TimeSpan.FromHours(valueParse),
                                TimeSpanDurationTypeEnum.Minutes => TimeSpan.FromMinutes(valueParse),
                                TimeSpanDurationTypeEnum.Seconds => TimeSpan.FromSeconds(valueParse),
                                TimeSpanDurationTypeEnum.Weeks => TimeSpan.FromDays(valueParse * 7),
                                TimeSpanDurationTypeEnum.Months => TimeSpan.FromDays(valueParse * 30),
                                TimeSpanDurationTypeEnum.Years => TimeSpan.FromDays(valueParse * 365),
                                _ => null
                            };
                        }

                        return null;
                    }
                default:
                    RaiseException(new NotSupportedException("Current Value: " + currentValue + ",  is not supported."));
                    break;
            }
        }
        catch (Exception e)
        {
            this.RaiseException(e);
        }

        return null;
    }

    /// <summary>
    /// Turns a saved compare array, or a single value, into the strings the multi-select shows.
    /// Each null element becomes (Blank), and a null input gives an empty array. A failure goes to
    /// RaiseException and also yields an empty array.
    /// </summary>
    private string[] ConvertValuesToText(object selectedValues)
    {
        try
        {
            List<string> returnValues = new List<string>();
            if (selectedValues != null)
            {
                if (selectedValues is IEnumerable values)
                {
                    foreach (var value in values)
                    {
                        returnValues.Add(value == null ? "(Blank)" : Convert.ToString(value));
                    }
                }
                else
                {
                    returnValues.Add(Convert.ToString(selectedValues));
                }
            }

            return returnValues.ToArray();
        }
        catch (Exception e)
        {
            this.RaiseException(e);
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Runs when the attribute changes, and once from SetDefaultValues in edit mode. It tests only
    /// e for blankness but reads Filter.ColumnName for every lookup, so the name must already be
    /// stored in Filter. It rebuilds the compare methods, the column type and the value lists;
    /// unless firstRenderEdit is set, it then resets the compare method and every value.
    /// </summary>
    private void ColumnNameChanged(string e, bool firstRenderEdit = false)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(e))
            {
                AddBlankSelection = false;
                // Starts from the methods FilterAttributeEvents allows for the column; the type
                // switch below then widens or narrows this list.
                AllCompareMethods = FilterAttributeEvents.GetValidCompareMethods(this.EditorWrapper.CaseView, Filter.ColumnName).ToList();
                ExistingValues = Array.Empty<object>();
                var caseView = EditorWrapper.CaseView;
                // A column found on the case table wins; otherwise the name is looked up on the
                // log's event table.
                if (caseView.CaseTable.HasColumn(Filter.ColumnName))
                {
                    var existingcolumn = caseView.CaseTable.GetColumn(Filter.ColumnName);
                    SelectedColumnType = existingcolumn.DataType;
                }
                else
                {
                    var existingcolumn = caseView.CaseTable.Log.EventTable.GetColumn(Filter.ColumnName);
                    SelectedColumnType = existingcolumn.DataType;
                }

                switch (SelectedColumnType)
                {
                    case TypeEnum.String:
                    case TypeEnum.Int32:
                    case TypeEnum.Int64:
                        // Only these types offer IsOneOf, since only they get a list of existing
                        // values to pick from.
                        AllCompareMethods = AllCompareMethods.Append(CompareMethodEnum.IsOneOf).ToList();

                        dynamic[] existingValues = FilterAttributeEvents.GetExistingValues(this.EditorWrapper.CaseView, Filter.ColumnName, 10000);
                        ExistingValuesWithNames = new List<FilterAttributeEventsMultiSelectData>();
                        if (existingValues != null)
                        {
                            // Empty and null values are dropped before sorting, so the lists hold
                            // only real values; whether any were dropped is kept in
                            // AddBlankSelection instead. If every value is empty, the list stays
                            // empty and no blank option is offered.
                            var data = existingValues?
                                .Where(value => !string.IsNullOrEmpty(value))
                                .OrderBy(value => value).Select(value => value)
                                .Select(value => new FilterAttributeEventsMultiSelectData()
                                {
                                    Name = value,
                                    Value = value
                                });
                            if (data != null && data.Any())
                            {
                                List<FilterAttributeEventsMultiSelectData> results = data.ToList();
                                if (existingValues.Any(x => string.IsNullOrEmpty(x)))
                                {
                                    AddBlankSelection = true;
                                }

                                ExistingValuesWithNames = results;
                            }
                        }

                        break;
                    case TypeEnum.DateTime:
                        // Only when a saved filter is reopened: the saved text is parsed back into
                        // the picker's date. Text that does not parse, such as (Blank), leaves the
                        // picker empty.
                        if (firstRenderEdit)
                        {
                            DateTime valueParse;
                            if (DateTime.TryParse(CompareValueText, out valueParse))
                            {
                                CompareValueDate = valueParse;
                            }
                            else
                            {
                                CompareValueDate = null;
                            }
                        }

                        break;
                    // Bool columns only allow AreEqual. CompareMethodChanged then clears any value
                    // set so far, except when reopening a saved filter, whose value is kept.
                    case TypeEnum.Boolean:
                        AllCompareMethods = AllCompareMethods.Where(x => x == CompareMethodEnum.Equal).ToList();
                        Filter.CompareMethod = CompareMethodEnum.Equal;
                        if (!firstRenderEdit)
                        {
                            CompareMethodChanged();
                        }

                        break;
                    case TypeEnum.TimeSpan:
                        // Every duration unit except None is offered.
                        AllDurationTypes = Enum.GetValues<TimeSpanDurationTypeEnum>().Where(ts => ts != TimeSpanDurationTypeEnum.None).ToList();
                        // Reopening a saved filter turns the saved TimeSpan text back into a
                        // number in the saved units, the inverse of the TimeSpan case in
                        // ConvertTextToValue. Example: a stored value of 14 days gives 2 with
                        // Weeks and 14 with Days. Unknown units or unparsable text leave the input
                        // empty.
                        if (firstRenderEdit)
                        {
                            if (TimeSpan.TryParse(CompareValueText, out TimeSpan valueParse))
                            {
                                var value = Filter.TimeSpanUnits switch
                                {
                                    TimeSpanDurationTypeEnum.Days => valueParse.TotalDays,
                                    TimeSpanDurationTypeEnum.Hours => valueParse.TotalHours,
                                    TimeSpanDurationTypeEnum.Minutes => valueParse.TotalMinutes,
                                    TimeSpanDurationTypeEnum.Seconds => valueParse.TotalSeconds,
                                    TimeSpanDurationTypeEnum.Weeks => valueParse.TotalDays / 7,
                                    TimeSpanDurationTypeEnum.Months => valueParse.TotalDays / 30,
                                    TimeSpanDurationTypeEnum.Years => valueParse.TotalDays / 365,
                                    _ => double.NaN
                                };

                                CompareValueText = double.IsNaN(value) ? null : value.ToString();
                            }
                            else
                            {
                                CompareValueText = null;
                            }
                        }

                        break;
                } // switch

                // A user's column change resets everything below the attribute. The flag hides the
                // Compare Type dropdown while the method is reset, the units go back to Days, and
                // the method goes to Unknown, except on Boolean columns, which keep the Equal set
                // above. CompareMethodChanged then clears the text, date and selections, and the
                // title is regenerated.
                if (!firstRenderEdit)
                {
                    this.ResetCompareType = true;
                    this.StateHasChanged();
                    // Deal with Timespan
                    Filter.TimeSpanUnits = TimeSpanDurationTypeEnum.Days;
                    // Do not change CompareMethod selection if the input is boolean. Defaulting to AreEqual
                    Filter.CompareMethod = SelectedColumnType == TypeEnum.Boolean ? Filter.CompareMethod : CompareMethodEnum.Unknown;
                    this.CompareMethodChanged();
                    this.ResetCompareType = false;
                    this.HandleOnCompareValueTextChanged();
                    this.OnValueChanged();
                    this.StateHasChanged();
                }
            }
            else
            {
                // A blank column clears the compare method and hides its dropdown.
                ClearCompareMethod();
                this.OnValueChanged();
                this.StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }

    /// <summary>
    /// Wraps one value as a multi-select entry. A null on a non-String column shows as (Blank) with
    /// a null value, a value with non-empty text shows as itself, and a null or empty string shows
    /// as (Blank) while keeping the value given.
    /// </summary>
    private FilterAttributeEventsMultiSelectData ConvertToKeyValue(object value)
    {
        try
        {
            if (value == null && SelectedColumnType != TypeEnum.String)
            {
                return new FilterAttributeEventsMultiSelectData()
                {
                    Name = "(Blank)",
                    Value = null
                };
            }

            if (!string.IsNullOrEmpty(Convert.ToString(value)))
            {
                return new FilterAttributeEventsMultiSelectData()
                {
                    Name = value,
                    Value = value
                };
            }

            return new FilterAttributeEventsMultiSelectData()
            {
                Name = "(Blank)",
                Value = value
            };
        }
        catch (Exception e)
        {
            this.RaiseException(e);
        }

        return null;
    }

    /// <summary>
    /// Converts the multi-select's strings into the array type for Filter.CompareArray. String
    /// columns keep the strings as they are, Int32 and Int64 columns get nullable arrays of the
    /// same length, and other types or a null input give null. Example: 5 and (Blank) on an Int32
    /// column give 5 and null, since (Blank) fails to parse.
    /// </summary>
    private object ConvertSelectedValues(string[] selectedValues)
    {
        try
        {
            if (selectedValues != null)
            {
                switch (SelectedColumnType)
                {
                    case TypeEnum.String:
                        {
                            return selectedValues;
                        }
                    case TypeEnum.Int32:
                        {
                            int?[] intValues = new int?[selectedValues.Length];
                            for (var i = 0; i < selectedValues.Length; i++)
                            {
                                intValues[i] = ConvertTextToValue(selectedValues[i]) as int?;
                            }

                            return intValues;
                        }
                    case TypeEnum.Int64:
                        {
                            long?[] longValues = new long?[selectedValues.Length];
                            for (var i = 0; i < selectedValues.Length; i++)
                            {
                                longValues[i] = ConvertTextToValue(selectedValues[i]) as long?;
                            }

                            return longValues;
                        }
                    default:
                        {
                            return null;
                        }
                }
            }
        }
        catch (Exception e)
        {
            this.RaiseException(e);
        }

        return null;
    }

    /// <summary>
    /// Blank input leaves the current text as it is; in either case the value is reconverted and
    /// the title regenerated.
    /// </summary>
    private void SelectedDateTypeChanged(ChangeEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.Value.ToString()))
        {
            CompareValueText = e.Value.ToString();
        }

        HandleOnCompareValueTextChanged();
        this.OnValueChanged();
    }

    /// <summary>
    /// Clears every value input and both filter values whenever the compare method changes, so a
    /// value chosen under one method, such as an IsOneOf array, does not carry over. Because
    /// CompareValueDate is cleared first, DateTime columns also convert to a null value.
    /// </summary>
    private void CompareMethodChanged()
    {
        try
        {
            CompareValueDate = null;
            SelectedValues = null;
            CompareValueText = string.Empty;
            Filter.CompareArray = null;
            Filter.CompareValue = null;
            HandleOnCompareValueTextChanged();
            OnValueChanged();
        }
        catch (Exception e)
        {
            this.RaiseException(e);
        }
    }

    /// <summary>
    /// Setting AllCompareMethods to null hides the Compare Type dropdown, and Unknown hides the
    /// value inputs, until a column is chosen again.
    /// </summary>
    private void ClearCompareMethod()
    {
        Filter.CompareMethod = CompareMethodEnum.Unknown;
        AllCompareMethods = null;
        CompareMethodChanged();
        this.OnValueChanged();
    }

    /// <summary>
    /// Search for the multi-select over ExistingValuesWithNames: a case-insensitive substring match
    /// on each entry's name, sorted by name. An empty search returns every entry, and no data gives
    /// an empty list. The work is synchronous and wrapped in a finished task.
    /// </summary>
    private async Task<List<FilterAttributeEventsMultiSelectData>> HandleOnMultiSelectSearch(string searchString)
    {
        List<FilterAttributeEventsMultiSelectData> filteredData = new List<FilterAttributeEventsMultiSelectData>();
        if (ExistingValuesWithNames != null && ExistingValuesWithNames.Any())
        {
            if (!string.IsNullOrEmpty(searchString))
            {
                filteredData = ExistingValuesWithNames
                    .Where(e => e.Name.ToString().Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(e => e.Name)
                    .ToList();
            }
            else
            {
                filteredData = ExistingValuesWithNames.OrderBy(e => e.Name).ToList();
            }
        }

        return await Task.FromResult(filteredData);
    }

    /// <summary>
    /// Does nothing unless an editor wrapper exists with AutoTitle on and both the case view and
    /// Filter are set. A null result from ToEnglish keeps the current title.
    /// </summary>
    public override async Task AutoGenerateTitle()
    {
        if (EditorWrapper == null || !EditorWrapper.AutoTitle)
        {
            return;
        }

        var caseView = EditorWrapper.CaseView;
        if (caseView == null || Filter == null)
        {
            return;
        }

        var newTitle = this.Filter.ToEnglish(caseView);

        if (newTitle != null)
        {
            await EditorWrapper.UpdateTitle(newTitle);
        }
    }

    /// <summary>
    /// Moves the current single-value input into Filter.CompareValue. For DateTime columns the text
    /// is first rebuilt from the picked date; for other columns the (Blank) option becomes null.
    /// Example: on an Int32 column, 42 gives 42, while abc or (Blank) gives null.
    /// </summary>
    private void HandleOnCompareValueTextChanged()
    {
        try
        {
            if (SelectedColumnType == TypeEnum.DateTime)
            {
                CompareValueText = CompareValueDate?.ToString();
            }
            else if (CompareValueText == "(Blank)")
            {
                CompareValueText = null;
            }

            Filter.CompareValue = ConvertTextToValue(CompareValueText);
            OnValueChanged();
        }
        catch (Exception e)
        {
            this.RaiseException(e);
        }
    }

    /// <summary>
    /// Converts SelectedValues into Filter.CompareArray and regenerates the title. The activity
    /// multi-select calls this on each change, while the other multi-select's choices are converted
    /// in ValidateInputSettings.
    /// </summary>
    private void HandleOnSelectedValuesChanged()
    {
        Filter.CompareArray = ConvertSelectedValues(SelectedValues);
        OnValueChanged();
    }

    /// <summary>
    /// Blocks until the title update finishes. Errors while building the title are only logged, so
    /// a failed title does not stop the edit that triggered it.
    /// </summary>
    private void OnValueChanged()
    {
        try
        {
            AutoGenerateTitle().Wait();
        }
        catch (Exception e)
        {
            Log.Error(e, "An unexpected exception while generating the title for FilterAttributeEvent");
        }
    }

    /// <summary>
    /// Builds the editor by hand: a spinner until Loaded, then the attribute dropdown, the compare
    /// dropdown, one value input chosen by compare method and column type, and the remove checkbox,
    /// which is drawn in every loaded state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Loaded)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-60 tw-flex tw-items-center tw-justify-center");
            builder.OpenComponent<SuperLoadingComponent>(2);
            builder.AddComponentParameter(3, "Text", "Loading...");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // OnSelectedItemNameChanged runs ColumnNameChanged, which reads Filter.ColumnName, so it
        // depends on SelectedItemNameChanged having stored the name first.
        if (AllColumns != null)
        {
            builder.OpenElement(4, "div");
            builder.OpenComponent<ValdetorDropdownAttributesSingle>(5);
            builder.AddComponentParameter(6, "LabelText", "Attribute");
            builder.AddComponentParameter(7, "Items", AllColumns);
            builder.AddComponentParameter(8, "OnSelectedItemNameChanged", EventCallback.Factory.Create<string>(this, name => ColumnNameChanged(name, false)));
            builder.AddComponentParameter(9, "SelectedItemName", Filter.ColumnName);
            builder.AddComponentParameter(10, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Filter.ColumnName = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Hidden for Boolean columns, where Equal is the only method and is set by
        // ColumnNameChanged, while ResetCompareType is set, and when AllCompareMethods is null.
        // Unknown is kept out of the list through HiddenItems.
        if (Filter.ColumnName != null && AllCompareMethods != null && !ResetCompareType && SelectedColumnType != TypeEnum.Boolean)
        {
            builder.OpenElement(11, "div");
            builder.OpenComponent<ValdetorDropdownEnumSingle<CompareMethodEnum>>(12);
            builder.AddComponentParameter(13, "LabelText", "Compare Type");
            builder.AddComponentParameter(14, "AllowNulls", true);
            builder.AddComponentParameter(15, "HiddenItems", new List<CompareMethodEnum> { CompareMethodEnum.Unknown });
            builder.AddComponentParameter(16, "Items", AllCompareMethods);
            builder.AddComponentParameter(17, "OnSelectedItemChanged", EventCallback.Factory.Create<CompareMethodEnum>(this, CompareMethodChanged));
            builder.AddComponentParameter(18, "SelectedItem", Filter.CompareMethod);
            builder.AddComponentParameter(19, "SelectedItemChanged", EventCallback.Factory.Create<CompareMethodEnum>(this, value => Filter.CompareMethod = value));
            builder.AddComponentReferenceCapture(20, reference => CompareMethodDropdownRef = (ValdetorDropdownEnumSingle<CompareMethodEnum>)reference);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Value inputs appear only once a column and a real compare method are chosen. IsOneOf,
        // when the column allows it, gets a multi-select; every other method gets one input chosen
        // by the column type.
        if (Filter.ColumnName != null && Filter.CompareMethod != CompareMethodEnum.Unknown)
        {
            if (AllCompareMethods != null && AllCompareMethods.Any(compare => compare.Equals(Filter.CompareMethod)) && Filter.CompareMethod == CompareMethodEnum.IsOneOf)
            {
                builder.OpenElement(21, "div");
                // Activity columns pick from activity names; other columns pick from the column's
                // existing values, with a (Blank) option when AddBlankSelection is set. The second
                // path only stores SelectedValues, which ValidateInputSettings converts.
                if (CaseView.Log.IsActivityColumn(Filter.ColumnName))
                {
                    builder.OpenComponent<ValdetorDropdownActivitiesMulti>(22);
                    builder.AddComponentParameter(23, "LabelText", "Attribute Value");
                    builder.AddComponentParameter(24, "CaseView", CaseView);
                    builder.AddComponentParameter(25, "ValidActivityNames", ValidActivityNames);
                    builder.AddComponentParameter(26, "OnSelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnSelectedValuesChanged));
                    builder.AddComponentParameter(27, "SelectedItemNames", SelectedValues);
                    builder.AddComponentParameter(28, "SelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, values => SelectedValues = values));
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(29, "<p>Attribute Value</p>");
                    builder.OpenComponent<SuperMultiSelect<FilterAttributeEventsMultiSelectData>>(30);
                    builder.AddComponentParameter(31, "LabelField", "Name");
                    builder.AddComponentParameter(32, "ValueField", "Value");
                    builder.AddComponentParameter(33, "Data", ExistingValuesWithNames);
                    builder.AddComponentParameter(34, "SearchFunction", (Func<string, Task<List<FilterAttributeEventsMultiSelectData>>>)HandleOnMultiSelectSearch);
                    builder.AddComponentParameter(35, "AddBlankOption", AddBlankSelection);
                    builder.AddComponentParameter(36, "BlankOptionLabel", "(Blank)");
                    builder.AddComponentParameter(37, "Values", SelectedValues);
                    builder.AddComponentParameter(38, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, values => SelectedValues = values));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }
            else
            {
                switch (SelectedColumnType)
                {
                    // The bool choice is stored as the text True or False and parsed by
                    // bool.TryParse when converted. (Blank) is offered under Equal and converts to
                    // null.
                    case TypeEnum.Boolean:
                        builder.OpenElement(39, "div");
                        builder.AddMarkupContent(40, "<label for=\"columnValue\">Attribute Value</label>");
                        builder.OpenComponent<SuperSelect<string>>(41);
                        builder.AddComponentParameter(42, "Id", "columnValue");
                        builder.AddComponentParameter(43, "Value", CompareValueText);
                        builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CompareValueText = value));
                        builder.AddAttribute(45, "ChildContent", (RenderFragment)(optionsBuilder =>
                        {
                            if (Filter.CompareMethod == CompareMethodEnum.Equal)
                            {
                                optionsBuilder.AddMarkupContent(46, "<option>(Blank)</option>");
                            }

                            optionsBuilder.AddMarkupContent(47, "<option value=\"True\">True</option>");
                            optionsBuilder.AddMarkupContent(48, "<option value=\"False\">False</option>");
                        }));
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;
                    case TypeEnum.String:
                        // ExistingValues is non-null once a column has been chosen. Equal picks
                        // from known values, either activity names for activity columns or the
                        // column's existing strings, while other methods take free text. Each
                        // change is converted at once through HandleOnCompareValueTextChanged.
                        if (ExistingValues != null)
                        {
                            builder.OpenElement(49, "div");
                            if (Filter.CompareMethod == CompareMethodEnum.Equal)
                            {
                                if (CaseView.Log.IsActivityColumn(Filter.ColumnName))
                                {
                                    builder.OpenComponent<ValdetorDropdownActivitiesSingle>(50);
                                    builder.AddComponentParameter(51, "LabelText", "Search Text");
                                    builder.AddComponentParameter(52, "Items", CaseView.GetAllActivityInfos().ToList());
                                    builder.AddComponentParameter(53, "OnSelectedItemNameChanged", EventCallback.Factory.Create<string>(this, HandleOnCompareValueTextChanged));
                                    builder.AddComponentParameter(54, "SelectedItemName", CompareValueText);
                                    builder.AddComponentParameter(55, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => CompareValueText = value));
                                    builder.CloseComponent();
                                }
                                else
                                {
                                    builder.OpenComponent<ValdetorDropdownTextSingle>(56);
                                    builder.AddComponentParameter(57, "LabelText", "Search Text");
                                    builder.AddComponentParameter(58, "Items", ExistingValuesWithNames.Select(p => p.Name as string).ToList());
                                    builder.AddComponentParameter(59, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, HandleOnCompareValueTextChanged));
                                    builder.AddComponentParameter(60, "AllowNulls", true);
                                    builder.AddComponentParameter(61, "SelectedItem", CompareValueText);
                                    builder.AddComponentParameter(62, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => CompareValueText = value));
                                    builder.CloseComponent();
                                }
                            }
                            else
                            {
                                builder.OpenComponent<ValdetorSimpleInputText>(63);
                                builder.AddComponentParameter(64, "LabelText", "Search Text");
                                builder.AddComponentParameter(65, "OnValueChanged", EventCallback.Factory.Create<string>(this, HandleOnCompareValueTextChanged));
                                builder.AddComponentParameter(66, "Value", CompareValueText);
                                builder.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CompareValueText = value));
                                builder.CloseComponent();
                            }

                            builder.CloseElement();
                        }

                        break;
                    case TypeEnum.Int32:
                    case TypeEnum.Int64:
                        // Number columns only store text and regenerate the title on change; the
                        // text becomes an int or long value in ValidateInputSettings.
                        if (ExistingValues != null)
                        {
                            builder.OpenElement(68, "div");
                            if (Filter.CompareMethod == CompareMethodEnum.Equal)
                            {
                                builder.OpenComponent<ValdetorDropdownTextSingle>(69);
                                builder.AddComponentParameter(70, "LabelText", "Search Value (Number)");
                                builder.AddComponentParameter(71, "Items", ExistingValuesWithNames.Select(p => p.Name.ToString() as string).ToList());
                                builder.AddComponentParameter(72, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
                                builder.AddComponentParameter(73, "AllowNulls", true);
                                builder.AddComponentParameter(74, "SelectedItem", CompareValueText);
                                builder.AddComponentParameter(75, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => CompareValueText = value));
                                builder.CloseComponent();
                            }
                            else
                            {
                                builder.OpenComponent<ValdetorSimpleInputText>(76);
                                builder.AddComponentParameter(77, "LabelText", "Search Value (Number)");
                                builder.AddComponentParameter(78, "PlaceHolderText", "Enter a numeric value");
                                builder.AddComponentParameter(79, "OnValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
                                builder.AddComponentParameter(80, "Value", CompareValueText);
                                builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CompareValueText = value));
                                builder.CloseComponent();
                            }

                            builder.CloseElement();
                        }

                        break;
                    // Float and double columns take free text only, with no list of existing
                    // values.
                    case TypeEnum.Single:
                    case TypeEnum.Double:
                        builder.OpenElement(82, "div");
                        builder.OpenComponent<ValdetorSimpleInputText>(83);
                        builder.AddComponentParameter(84, "LabelText", "Search Value (Number)");
                        builder.AddComponentParameter(85, "OnValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
                        builder.AddComponentParameter(86, "Value", CompareValueText);
                        builder.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CompareValueText = value));
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;
                    // The picker binds only CompareValueDate; CompareValueText is rebuilt from it
                    // in HandleOnCompareValueTextChanged.
                    case TypeEnum.DateTime:
                        builder.OpenComponent<ValdetorDateTimePicker>(88);
                        builder.AddComponentParameter(89, "CssClass", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                        builder.AddComponentParameter(90, "Placeholder", "(Blank)");
                        builder.AddComponentParameter(91, "DateValue", CompareValueDate);
                        builder.AddComponentParameter(92, "DateValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => CompareValueDate = value));
                        builder.CloseComponent();
                        break;
                    // A number box with the duration unit dropdown laid over its right edge.
                    // Changing the unit only regenerates the title; the number becomes a TimeSpan
                    // in whatever unit is current when ValidateInputSettings runs.
                    case TypeEnum.TimeSpan:
                        builder.AddMarkupContent(93, "<label for=\"SearchText\">Search Value (Number)</label>");
                        builder.OpenElement(94, "div");
                        builder.AddAttribute(95, "id", "SearchText");
                        builder.AddAttribute(96, "class", "tw-relative tw-grow ");
                        builder.OpenComponent<ValdetorSimpleInputText>(97);
                        builder.AddComponentParameter(98, "PlaceHolderText", "Enter a numeric value");
                        builder.AddComponentParameter(99, "Value", CompareValueText);
                        builder.AddComponentParameter(100, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CompareValueText = value));
                        builder.CloseComponent();
                        builder.OpenElement(102, "div");
                        builder.AddAttribute(103, "class", "tw-absolute tw-border-l tw-inset-y-0 tw-right-0 tw-flex tw-items-center");
                        builder.OpenComponent<ValdetorDropdownEnumSingle<TimeSpanDurationTypeEnum>>(104);
                        builder.AddComponentParameter(105, "Items", AllDurationTypes);
                        builder.AddComponentParameter(106, "OnSelectedItemChanged", EventCallback.Factory.Create<TimeSpanDurationTypeEnum>(this, OnValueChanged));
                        builder.AddComponentParameter(107, "SelectedItem", Filter.TimeSpanUnits);
                        builder.AddComponentParameter(108, "SelectedItemChanged", EventCallback.Factory.Create<TimeSpanDurationTypeEnum>(this, value => Filter.TimeSpanUnits = value));
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                }
            }
        }

        // RemoveFilter decides whether matching events are removed or kept; GetParameters shows it
        // as Removed or Kept.
        builder.OpenComponent<ValdetorSimpleInputCheckbox>(109);
        builder.AddComponentParameter(110, "LabelText", "Remove selected events");
        builder.AddComponentParameter(111, "OnValueChanged", EventCallback.Factory.Create<bool>(this, OnValueChanged));
        builder.AddComponentParameter(112, "Value", Filter.RemoveFilter);
        builder.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Filter.RemoveFilter = value));
        builder.CloseComponent();
    }
}
