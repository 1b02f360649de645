/*
 * Edits one attribute filter. The user picks a column, a compare method and values, and the code
 * writes typed values into the bound Filter as they change. Initialization builds the column list,
 * copies stored values into the text inputs in Edit state, and runs the column setup once with
 * FirstRender raised. The column setup chooses the compare methods, the offered values and the
 * input form from the column's data type. OnInputValueChanged moves the current inputs into
 * Filter. ValidateInputSettings re-converts everything, publishes Filter through FilterChanged and
 * returns error messages. Each method reports exceptions through OnException instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Services;
using Microsoft.Extensions.Logging;
using Attribute = valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute;

namespace valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterAttribute;

#pragma warning disable BL0005

public partial class ValdetorFilterAttribute
{
    [Inject]
    private ILogger<ValdetorFilterAttribute> Log { get; set; }

    [Inject] protected MessageService MessageService { get; set; }

    /// <summary>
    /// The filter being edited; methods here assign its values directly, and ValidateInputSettings
    /// hands the same instance back through FilterChanged.
    /// </summary>
    [Parameter]
    public Attribute Filter { get; set; }

    [Parameter]
    public EventCallback<Attribute> FilterChanged { get; set; }

    [Parameter]
    public SuperCaseView CaseView { get; set; }

    [Parameter]
    public ESettingsViewState SettingsViewState { get; set; }

    /// <summary>
    /// Receives every exception caught in this class, including a NotSupportedException raised when
    /// a column type has no conversion.
    /// </summary>
    [Parameter]
    public EventCallback<Exception> OnException { get; set; }

    /// <summary>
    /// Raised at the end of every OnInputValueChanged, after Filter has been updated from the
    /// inputs.
    /// </summary>
    [Parameter]
    public EventCallback OnValueChanged { get; set; }

    public List<SuperColumn> AllColumns { get; set; }
    /// <summary>
    /// Compare methods offered for the selected column; null when no column or an unknown column is
    /// selected, and narrowed to Equal for Boolean columns.
    /// </summary>
    public CompareMethodEnum[] AllCompareMethods { get; set; }

    public ValdetorDropdownEnumSingle<CompareMethodEnum> CompareMethodDropdownRef { get; set; }

    public string[] AllColumnValues { get; set; }

    /// <summary>
    /// Drives every text-to-value conversion; Unknown when the column name matches neither the case
    /// table nor the event table.
    /// </summary>
    public Engine.Model.TypeEnum SelectedColumnType { get; set; }


    public List<string> ValidActivityNames { get; private set; }

    public FilterAttributeValidator FilterValidator { get; set; }

    /// <summary>
    /// Raw text inputs; for TimeSpan columns they hold a number counted in Filter.TimeSpanUnits,
    /// not TimeSpan text.
    /// </summary>
    public string CompareValueText { get; set; }

    public string LowerValueText { get; set; }

    public string UpperValueText { get; set; }

    /// <summary>
    /// Date inputs; the default DateTime value is treated throughout as "no date entered".
    /// </summary>
    public DateTime CompareValueDate { get; set; }

    public DateTime LowerValueDate { get; set; }

    public DateTime UpperValueDate { get; set; }

    /// <summary>
    /// Values offered in the multi-select for String and integer columns, rebuilt on each column
    /// change.
    /// </summary>
    private List<FilterAttributeMultiSelectData> ExistingValuesWithNames { get; set; }

    /// <summary>
    /// Multi-select choices kept as strings; ConvertSelectedValues types them for
    /// Filter.CompareArray.
    /// </summary>
    private string[] SelectedValues { get; set; }

    private List<TimeSpanDurationTypeEnum> AllDurationTypes { get; set; }

    /// <summary>
    /// True when an empty choice should be accepted; it also lets an Equal filter with blank text
    /// pass the missing-selection check.
    /// </summary>
    private bool AddBlankSelection { get; set; }

    /// <summary>
    /// Raised while a column change is being applied and lowered at its end, with a render forced
    /// in each state.
    /// </summary>
    private bool ResetAllCompareMethods { get; set; }

    private bool ResetExistingValues { get; set; }

    /// <summary>
    /// True when the selected column exists in the event table and is not the activity column.
    /// </summary>
    private bool IsEventNonActivityColumnSelected { get; set; }

    /// <summary>
    /// Raised only while SetDefaultValues runs the first column setup, so CompareMethodChanged
    /// keeps the values loaded from the stored filter.
    /// </summary>
    public bool FirstRender { get; private set; } = false;

    /// <summary>
    /// All setup is delegated to SetDefaultValues; a failure is reported instead of breaking the
    /// render.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            await SetDefaultValues();
        }

        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }
    }

    /// <summary>
    /// Returns the error messages for the current inputs, after writing the converted values into
    /// Filter and publishing it. If an exception is caught it is reported and an empty sequence is
    /// returned.
    /// </summary>
    public async Task<IEnumerable<string>> ValidateInputSettings()
    {
        try
        {
            // The missing-selection rule applies only to columns that are neither DateTime nor
            // Single, and only for Equal with blank text when no blank choice is offered.
            var validationErrorMessages = new List<string>();

            //Check for a missing selection
            if (SelectedColumnType != Engine.Model.TypeEnum.DateTime
                && SelectedColumnType != Engine.Model.TypeEnum.Single)
                if (Filter.CompareMethod == CompareMethodEnum.Equal
                    && string.IsNullOrWhiteSpace(CompareValueText)
                    && !AddBlankSelection)
                    validationErrorMessages.Add("Select a search value from the list.");

            //Handle Time Range conversion
            if (Filter.CompareMethod == CompareMethodEnum.Between)
            {
                // Dates are turned into text here because the conversion below reads only the text
                // fields. An unset date becomes null rather than the text of DateTime's default
                // value.
                if (SelectedColumnType == Engine.Model.TypeEnum.DateTime)
                {
                    CompareValueText = CompareValueDate != default ? CompareValueDate.ToString() : null;
                    LowerValueText = LowerValueDate != default ? LowerValueDate.ToString() : null;
                    UpperValueText = UpperValueDate != default ? UpperValueDate.ToString() : null;
                }
                else if(LowerValueText == null && UpperValueText == null)
                {
                    // Reset the text values
                    CompareValueText = null;
                    LowerValueText = null;
                    UpperValueText = null;
 
                }
            }
            else
            {
                // Outside Between, only the single compare value is taken from its date input.
                if (SelectedColumnType == Engine.Model.TypeEnum.DateTime)
                    CompareValueText = CompareValueDate != default ? CompareValueDate.ToString() : null;
                else if (CompareValueText == null)
                    // Reset the text values
                    CompareValueText = null;
            }

            // All three values and the array are written whatever the compare method is; empty or
            // unparsable text ends up as null.
            Filter.CompareValue = await ConvertTextToValue(CompareValueText);
            Filter.LowerValue = await ConvertTextToValue(LowerValueText);
            Filter.UpperValue = await ConvertTextToValue(UpperValueText);

            // For String columns this is the string array itself; for Int32 and Int64 it is a
            // nullable number array; for other types it is null.
            Filter.CompareArray = await ConvertSelectedValues(SelectedValues);


            // Filter is published before validation, so the parent receives it even when errors
            // follow.
            await FilterChanged.InvokeAsync(Filter);

            // Validator errors are appended after the missing-selection message, in the order the
            // validator returns them.
            var validationResult = FilterValidator.Validate(Filter);

            //If there are other errors stored in the filter, add them to the validation
            if (!validationResult.IsValid)
                validationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));

            return validationErrorMessages;
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }

        return Enumerable.Empty<string>();
    }

    /// <summary>
    /// Without a CaseView nothing is set up, and Filter, the column list and the validator stay as
    /// they were.
    /// </summary>
    private async Task SetDefaultValues()
    {
        try
        {
            if (CaseView != null)
            {
                // Creates an empty filter when none was bound, so the Filter accesses that follow
                // do not need a null check.
                Filter ??= new Attribute();
                // Stays null when the case view returns no activity infos.
                ValidActivityNames = CaseView.GetAllActivityInfos()?.Select(x => x.ActivityName).ToList();
                FilterValidator = new FilterAttributeValidator();
                // Columns are listed by display name; an exception while listing them yields an
                // empty list.
                AllColumns = (await GetColumnOrdered(CaseView)).ToList();

                // In Edit state the inputs are filled from the stored filter before the column
                // setup runs. The column setup then converts date and TimeSpan text into its own
                // form.
                if (SettingsViewState is ESettingsViewState.Edit)
                {
                    CompareValueText = Filter.CompareValue?.ToString();
                    LowerValueText = Filter.LowerValue?.ToString();
                    UpperValueText = Filter.UpperValue?.ToString();
                    if (Filter.CompareArray != null)
                        SelectedValues = await ConvertValuesToText(Filter.CompareArray);
                }

                // FirstRender brackets the initial column setup so that a reset triggered inside
                // it, as for Boolean columns, does not wipe the values just loaded.
                FirstRender = true;
                await ColumnNameChanged(Filter.ColumnName, true);
                FirstRender = false;
            }
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }
    }

        private async Task<SuperColumn[]> GetColumnOrdered(SuperCaseView caseView)
    {
        try
        {
            // Takes the columns that FilterAttributeEvents accepts for this case view, sorted by
            // DisplayName.
            return FilterAttributeEvents.GetValidColumns(caseView).OrderBy(p => p.DisplayName).ToArray();
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }

        return [];
    }

    /// <summary>
    /// Parses input text according to SelectedColumnType and returns a boxed value, or null for
    /// empty or unparsable text. For example, "42" on an Int32 column gives 42, and "abc" gives
    /// null.
    /// </summary>
    private async Task<dynamic> ConvertTextToValue(string currentValue)
    {
        try
        {
            //If the currValue is null or empty, don't bother converting anything
            if (string.IsNullOrEmpty(currentValue)) return null;

            switch (SelectedColumnType)
            {
                    // String values pass through unchanged, so any non-empty text is accepted.
                    case Engine.Model.TypeEnum.String:
                    return currentValue;

                case Engine.Model.TypeEnum.Int32:
                {
                    return int.TryParse(currentValue, out var intValue) ? intValue : null;
                }
                case Engine.Model.TypeEnum.DateTime:
                {
                    return DateTime.TryParse(currentValue, out var timestamp) ? timestamp : null;
                }

                case Engine.Model.TypeEnum.Boolean:
                {
                    return bool.TryParse(currentValue, out var boolValue) ? boolValue : null;
                }

                case Engine.Model.TypeEnum.Single:
                {
                    return float.TryParse(currentValue, out var floatValue) ? floatValue : null;
                }

                case Engine.Model.TypeEnum.Int64:
                {
                    return long.TryParse(currentValue, out long longValue) ? longValue : null;
                }

                case Engine.Model.TypeEnum.Double:
                {
                    return double.TryParse(currentValue, out double doubleValue) ? doubleValue : null;
                }

                case Engine.Model.TypeEnum.Guid:
                {
                    return Guid.TryParse(currentValue, out var guidValue) ? guidValue : null;
                }

                // A TimeSpan is entered as a number in the chosen unit. For example, "1.5" with
                // Days gives 1 day 12 hours, and "2" with Weeks gives 14 days. Months and years
                // are fixed at 30 and 365 days.
                case Engine.Model.TypeEnum.TimeSpan:
                {
                    if (double.TryParse(currentValue, out var val))
                    {
                        TimeSpan? timeSpan = Filter.TimeSpanUnits switch
                        {
                            TimeSpanDurationTypeEnum.Days => TimeSpan.FromDays(val),
                            TimeSpanDurationTypeEnum.Hours => TimeSpan.FromHours(val),
                            TimeSpanDurationTypeEnum.Minutes => TimeSpan.FromMinutes(val),
                            TimeSpanDurationTypeEnum.Seconds => TimeSpan.FromSeconds(val),
                            TimeSpanDurationTypeEnum.Weeks => TimeSpan.FromDays(val * 7),
                            TimeSpanDurationTypeEnum.Months => TimeSpan.FromDays(val * 30),
                            TimeSpanDurationTypeEnum.Years => TimeSpan.FromDays(val * 365),
                            _ => null
                        };
                        return timeSpan;
                    }

                    return null;
                }
            }

            // Reached only for types without a case above, such as Unknown; the exception is
            // reported rather than thrown, and null is returned.
            await OnException.InvokeAsync(new NotSupportedException("SelectedColumnType is not supported"));
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }

       return null;
    }

    /// <summary>
    /// Flattens a stored CompareArray into strings for the multi-select, returning an empty array
    /// for null input.
    /// </summary>
    private async Task<string[]> ConvertValuesToText(object selectedValues)
    {
        try
        {
            var stringValues = new List<string>();

            if (selectedValues != null)
            {
                // The string check must come before the non-generic IEnumerable branch, because a
                // string is itself enumerable and would otherwise be split into single characters.
                if (selectedValues is IEnumerable<string> castedValues)
                {
                    stringValues.AddRange(castedValues);
                }
                else if (selectedValues is string value)
                {
                    stringValues.Add(value);
                }
                else if (selectedValues is System.Collections.IEnumerable objectValues)
                {
                    // Numeric arrays such as long?[] land here; null elements become empty
                    // strings.
                    foreach (var item in objectValues)
                    {
                        stringValues.Add(item?.ToString() ?? string.Empty);
                    }
                }
                else
                {
                    // Fallback for single values
                    stringValues.Add(selectedValues.ToString());
                }
            }

            return stringValues.ToArray();
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }

        return [];
    }

    /// <summary>
    /// Applies a column selection. The argument only decides between setup and clearing; the table
    /// lookups read Filter.ColumnName. With firstRenderEdit the inputs loaded from the stored
    /// filter are kept and converted into input form.
    /// </summary>
    private async Task ColumnNameChanged(string e, bool firstRenderEdit = false)
    {
        try
        {
            // Clear the previous values when the compare method is changed
            if (!firstRenderEdit)
            {
                // On a user change, every input and stored value is cleared and the compare method
                // reset before the new column's setup.
                CompareValueDate = default;
                LowerValueDate = default;
                UpperValueDate = default;
                SelectedValues = null;
                CompareValueText = string.Empty;
                LowerValueText = string.Empty;
                UpperValueText = string.Empty;
                Filter.CompareMethod = CompareMethodEnum.Unknown;
                Filter.LowerValue = null;
                Filter.UpperValue = null;
                Filter.CompareArray = null;
                Filter.CompareValue = null;
                Filter.ActivityNameIfEventAttribute = null;
                // Pushes the cleared state into Filter and notifies the parent before the new
                // column is set up.
                await OnInputValueChanged();
            }

            // A null column name skips setup and goes to the clearing branch at the end.
            if (e != null)
            {
                // The reset flags are raised, and a one-millisecond delay is awaited before a
                // render is requested. The page then renders once in the reset state before the
                // new column's data is built.
                AddBlankSelection = false;
                ExistingValuesWithNames = [];
                ResetAllCompareMethods = true;
                ResetExistingValues = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                //get whether it's a case or event attribute
                var view = CaseView;
                // A column can match either table; when both match, the case table's metadata is
                // used.
                var isCaseColumn = view.Log.CaseTable.HasColumn(Filter.ColumnName);
                var isEventColumn = view.Log.EventTable.HasColumn(Filter.ColumnName);
                if (isCaseColumn || isEventColumn)
                {
                    SuperColumn columnMetaData;
                    if (isCaseColumn)
                        columnMetaData = view.Log.CaseTable.GetColumn(Filter.ColumnName);
                    else
                        columnMetaData = view.Log.EventTable.GetColumn(Filter.ColumnName);

                    // The event-only flag depends on the event table match even when the metadata
                    // came from the case table. When the flag is false, any activity name stored
                    // for an event attribute is dropped.
                    if (columnMetaData != null && isEventColumn && !CaseView.Log.IsActivityColumn(Filter.ColumnName))
                        IsEventNonActivityColumnSelected = true;
                    else
                    {
                        IsEventNonActivityColumnSelected = false;
                        Filter.ActivityNameIfEventAttribute = null;
                    }

                        // Compare methods and data type come from the matched column; this fails
                        // when GetColumn returns null, and the exception is then reported.
                        AllCompareMethods = Attribute.GetValidCompareMethods(CaseView, Filter.ColumnName);
                        SelectedColumnType = columnMetaData.DataType;
                }
                else
                {
                    // An unknown column offers no compare methods, and no type-specific setup runs
                    // below.
                    AllCompareMethods = null;
                    SelectedColumnType = Engine.Model.TypeEnum.Unknown;
                }

                switch (SelectedColumnType)
                {
                    case Engine.Model.TypeEnum.String:
                    {
                        // Null and empty values are left out of the list. For String columns,
                        // AddBlankSelection ends up true exactly when such a value occurs among
                        // those returned.
                        var existingValues = Attribute.GetExistingValues(view, Filter.ColumnName, 1000);

                        // Initialize the field
                        ExistingValuesWithNames = [];
                        if (existingValues != null)
                        {
                            // Sort the existing values with names
                            ExistingValuesWithNames = existingValues
                                .Where(value => !string.IsNullOrEmpty(value as string))
                                .OrderBy(value => value)
                                .Select(value => new FilterAttributeMultiSelectData { Name = value, Value = value })
                                .ToList();

                            if (ExistingValuesWithNames != null && ExistingValuesWithNames.Any())
                            {
                                // Check if any existing values are null or empty
                                if (existingValues.Any(x => string.IsNullOrEmpty(x as string)))
                                    AddBlankSelection = true;
                            }
                            else
                                AddBlankSelection = existingValues.Any(x => string.IsNullOrEmpty(x as string));
                        }
                        break;
                    }
                    case Engine.Model.TypeEnum.Int32:
                    case Engine.Model.TypeEnum.Int64:
                    {
                        // Integer values are read as long for both Int32 and Int64 and sorted
                        // numerically, so 2 comes before 10. Text that does not parse is written
                        // to the console and skipped.
                        var existingValues = Attribute.GetExistingValues(view, Filter.ColumnName, 1000);

                        // Initialize the field
                        ExistingValuesWithNames = [];
                        if (existingValues != null)
                        {
                            List<long> parsedValues = new List<long>();

                            // Iterate over each string
                            foreach (var value in existingValues)
                            {
                                // Attempt to parse the string as a long
                                if (long.TryParse(Convert.ToString(value), out long intValue))
                                {
                                    parsedValues.Add(intValue);
                                }
                                else
                                {
                                    // Handle parsing failure (e.g., log the invalid value)
                                    Console.WriteLine($"long.TryParse could not parse '{value}' to an long.");
                                }
                            }

                            parsedValues.Sort();
                            // Select the ordered values as FilterAttributeMultiSelectData
                            var namedValues = parsedValues
                                .Select(value => new FilterAttributeMultiSelectData { Name = value, Value = value });

                            // For integer columns AddBlankSelection becomes true in both branches
                            // whenever existing values were returned.
                            if (namedValues != null && namedValues.Any())
                            {
                                // Convert back to a list
                                var allDefaultValues = namedValues.ToList();

                                AddBlankSelection = true;
                                ExistingValuesWithNames = allDefaultValues;
                            }
                            else
                                AddBlankSelection = true;
                        }
                        break;
                    }
                    case Engine.Model.TypeEnum.DateTime:
                    {
                        // In Edit state the stored date text is parsed back into the date inputs;
                        // text that does not parse leaves the default value, meaning no date.
                        if (firstRenderEdit)
                        {
                            CompareValueDate = await DateTimeValueParser(CompareValueText);
                            LowerValueDate = await DateTimeValueParser(LowerValueText);
                            UpperValueDate = await DateTimeValueParser(UpperValueText);
                        }

                        break;
                    }
                    case Engine.Model.TypeEnum.Boolean:
                    {
                        // Keep only the CompareMethod Equal
                        AllCompareMethods = AllCompareMethods.Where(x => x == CompareMethodEnum.Equal).ToArray();

                        // Set the CompareMethod to Equal
                        Filter.CompareMethod = CompareMethodEnum.Equal;
                        // Equal is the only method left for Boolean columns, so it is set here and
                        // the inputs are reset. During the first render FirstRender keeps them.
                        await CompareMethodChanged();
                        break;
                    }
                    case Engine.Model.TypeEnum.TimeSpan:
                    {
                        // Every duration unit except None is offered.
                        AllDurationTypes = Enum.GetValues<TimeSpanDurationTypeEnum>()
                            .Where(ts => ts != TimeSpanDurationTypeEnum.None)
                            .ToList();
                        // In Edit state the stored TimeSpan text is rewritten as a number in the
                        // stored unit, matching what ConvertTextToValue expects back.
                        if (firstRenderEdit)
                        {
                            CompareValueText = await TimeSpanValueParser(CompareValueText);
                            LowerValueText = await TimeSpanValueParser(LowerValueText);
                            UpperValueText = await TimeSpanValueParser(UpperValueText);
                        }
                        break;
                    }
                }

                // After a user change the unit defaults to Days, and the compare method returns to
                // Unknown except for Boolean columns, which keep Equal.
                if (!firstRenderEdit)
                {
                    // Set the default TimeSpanUnits to Days
                    Filter.TimeSpanUnits = TimeSpanDurationTypeEnum.Days;

                    Filter.CompareMethod = SelectedColumnType == Engine.Model.TypeEnum.Boolean
                        ? Filter.CompareMethod
                        : CompareMethodEnum.Unknown;

                    await CompareMethodChanged();
                }

                // The reset flags are lowered and another render is forced. The final
                // OnInputValueChanged then pushes the new column's state into Filter.
                ResetAllCompareMethods = false;
                ResetExistingValues = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                await OnInputValueChanged();
            }
            else
            {
                // With no column selected, the compare methods are cleared and the event-only flag
                // is dropped, followed by a render.
                await ClearCompareMethod();
                IsEventNonActivityColumnSelected = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception exception)
        {
            await OnException.InvokeAsync(exception);
        }
    }

    /// <summary>
    /// Maps null to an empty string; other strings, empty included, come back as an empty string or
    /// unchanged.
    /// </summary>
    private string GetActivityNullValue(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;
        return value;
    }

    /// <summary>
    /// Unparsable or null text yields the default DateTime, which the date inputs treat as unset.
    /// </summary>
    private async Task<DateTime> DateTimeValueParser(string compareValueText)
    {
        try
        {
            return DateTime.TryParse(compareValueText, out var dateTimeValue) ? dateTimeValue : default;
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }

        return default;
    }

    /// <summary>
    /// Turns stored TimeSpan text into a number of Filter.TimeSpanUnits. For example, "1.12:00:00"
    /// with Days gives "1.5", and with Hours gives "36".
    /// </summary>
    private async Task<string> TimeSpanValueParser(string compareValueText)
    {
        try
        {
            if (TimeSpan.TryParse(compareValueText, out var timeSpanValue))
            {
                var seconds = Filter.TimeSpanUnits switch
                {
                    TimeSpanDurationTypeEnum.Days => timeSpanValue.TotalDays,
                    TimeSpanDurationTypeEnum.Hours => timeSpanValue.TotalHours,
                    TimeSpanDurationTypeEnum.Minutes => timeSpanValue.TotalMinutes,
                    TimeSpanDurationTypeEnum.Seconds => timeSpanValue.TotalSeconds,
                    TimeSpanDurationTypeEnum.Weeks => timeSpanValue.TotalDays / 7,
                    TimeSpanDurationTypeEnum.Months => timeSpanValue.TotalDays / 30,
                    TimeSpanDurationTypeEnum.Years => timeSpanValue.TotalDays / 365,
                    _ => double.NaN
                };
                // Unknown units give NaN and then null; text that does not parse as a TimeSpan
                // also gives null. Only a caught exception returns an empty string.
                return double.IsNaN(seconds) ? null : seconds.ToString();
            }

            return null;
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }

        return string.Empty;
    }

    /// <summary>
    /// Types the multi-select strings for Filter.CompareArray. A null selection stays null, and
    /// each entry goes through ConvertTextToValue.
    /// </summary>
    private async Task<object> ConvertSelectedValues(string[] selectedValues)
    {
        try
        {
            if (selectedValues == null)
                return null;


            switch (SelectedColumnType)
            {
                case Engine.Model.TypeEnum.String:
                    return selectedValues;

                case Engine.Model.TypeEnum.Int32:
                {
                    // Entries that do not parse become null in place, so the positions match the
                    // input. For example, ["3", "x"] gives [3, null].
                    var intValues = new int?[selectedValues.Length];
                    for (var i = 0; i < selectedValues.Length; i++)
                        intValues[i] = await ConvertTextToValue(selectedValues[i]);

                    return intValues;
                }

                case Engine.Model.TypeEnum.Int64:
                {
                    var longValues = new long?[selectedValues.Length];
                    for (var i = 0; i < selectedValues.Length; i++)
                        longValues[i] = await ConvertTextToValue(selectedValues[i]);

                    return longValues;
                }

                // Column types other than String, Int32 and Int64 get no array.
                default:
                    return null;
            }
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }

        return null;
    }

    /// <summary>
    /// Resets all inputs and stored values, but not the compare method, unless FirstRender is set.
    /// It then syncs Filter and notifies the parent.
    /// </summary>
    private async Task CompareMethodChanged()
    {
        try
        {
            if (!FirstRender)
            {
                CompareValueDate = default;
                LowerValueDate = default;
                UpperValueDate = default;
                SelectedValues = null;
                CompareValueText = string.Empty;
                LowerValueText = string.Empty;
                UpperValueText = string.Empty;
                Filter.LowerValue = null;
                Filter.UpperValue = null;
                Filter.CompareArray = null;
                Filter.CompareValue = null;
            }

            await OnInputValueChanged();
        }
        catch (Exception ex)
        {
            await OnException.InvokeAsync(ex);
        }
    }

    /// <summary>
    /// Clearing the method list together with the method leaves nothing to pick until a column is
    /// chosen again.
    /// </summary>
    private async Task ClearCompareMethod()
    {
        Filter.CompareMethod = CompareMethodEnum.Unknown;
        AllCompareMethods = null;
        await CompareMethodChanged();
    }

    /// <summary>
    /// Case-insensitive substring search over the names' string forms, sorted by name. An empty
    /// search returns every value sorted, and no values gives an empty list.
    /// </summary>
    private async Task<List<FilterAttributeMultiSelectData>> HandleOnMultiSelectSearch(string searchString)
    {
        var filteredData = new List<FilterAttributeMultiSelectData>();

        if (ExistingValuesWithNames != null && ExistingValuesWithNames.Any())
        {
            if (!string.IsNullOrEmpty(searchString))

                // Filter the values based on the search string
                filteredData = ExistingValuesWithNames
                    .Where(e => e.Name.ToString().Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(e => e.Name).ToList();
            else
                filteredData = ExistingValuesWithNames.OrderBy(e => e.Name).ToList();
        }

        return await Task.FromResult(filteredData);
    }

    /// <summary>
    /// Returns the text of each offered name, in list order.
    /// </summary>
    private List<string> GetExistingValuesWithNames()
    {
        // Convert the objects to strings and return as a list
        return ExistingValuesWithNames.Select(x => (string)$"{x.Name}")
            .ToList();
    }

    /// <summary>
    /// Stores the multi-select choice, then rewrites Filter so CompareArray follows it.
    /// </summary>
    private async Task HandleOnMultiSelectValueChanged(string[] values)
    {
        try
        {
            SelectedValues = values;
            await OnInputValueChanged();
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }
    }

    /// <summary>
    /// Copies the inputs that matter for the current compare method into Filter and nulls the rest.
    /// Exceptions are not caught here and reach the caller's handler.
    /// </summary>
    private async Task OnInputValueChanged()
    {
        switch (Filter.CompareMethod)
        {
            // Contains uses only the multi-select choice, as a typed array.
            case CompareMethodEnum.Contains:
                Filter.CompareValue = null;
                Filter.UpperValue = null;
                Filter.LowerValue = null;
                Filter.CompareArray = await ConvertSelectedValues(SelectedValues);
                break;
            // For DateTime columns, a bound whose date is unset is not written here. For other
            // columns, null text gives a null bound, and empty or unparsable text also ends up
            // null after conversion.
            case CompareMethodEnum.Between:
                Filter.CompareValue = null;
                Filter.CompareArray = null;
                if (SelectedColumnType == Engine.Model.TypeEnum.DateTime)
                {
                    if (LowerValueDate != default)
                        Filter.LowerValue = LowerValueDate;
                    if (UpperValueDate != default)
                        Filter.UpperValue = UpperValueDate;
                }
                else
                {
                    if (LowerValueText != null)
                    {
                        Filter.LowerValue = await ConvertTextToValue(LowerValueText);

                    }
                    else
                        Filter.LowerValue = null;

                    if (UpperValueText != null)
                    {
                        Filter.UpperValue = await ConvertTextToValue(UpperValueText);
                    }
                    else
                        Filter.UpperValue = null;
                }

                break;
            // Every other method, Unknown included, uses the single compare value; whitespace-only
            // text counts as no value.
            default:
                Filter.UpperValue = null;
                Filter.LowerValue = null;
                Filter.CompareArray = null;
                if (SelectedColumnType == Engine.Model.TypeEnum.DateTime)
                {
                    if (CompareValueDate != default)
                        Filter.CompareValue = CompareValueDate;
                    else
                        Filter.CompareValue = null;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(CompareValueText))
                    {
                        Filter.CompareValue = await ConvertTextToValue(CompareValueText);
                    }
                    else
                        Filter.CompareValue = null;
                }
                break;
        }

        // The parent is notified after Filter is updated, whatever the compare method.
        await OnValueChanged.InvokeAsync(EventCallback.Empty);
    }

    /// <summary>
    /// Stores the typed text, then converts it into Filter so the parent sees the new value
    /// straight away.
    /// </summary>
    private async Task HandleOnCompareValueTextChanged(string args)
    {
        try
        {
            CompareValueText = args;
            await OnInputValueChanged();
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }
    }
}

#pragma warning restore BL0005
