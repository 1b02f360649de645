/*
 * Lets the user configure a filter that matches one event attribute against one value: pick an
 * attribute column, then one of that column's values, then a Yes/No keep-selected flag.
 * SetDefaultValues rebuilds the Filter object, filling it from the existing block when editing.
 * The change handlers then write straight into Filter. ValidateInputSettings runs the validator
 * and reports the outcome through NotifyParent. Null and empty values in the data are merged into
 * one "(blank)" option, which is stored in the filter as string.Empty. The render tree is built by
 * hand, and the value and keep-selected dropdowns stay hidden until a column's values are loaded.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Event.EventAttribute
{
    public class FilterEventAttributeEditor : ValdetorFilterEditorBase
    {
        /// <summary>
        /// Used as the dropdown text and also as the option's value attribute, so the blank option
        /// comes back through EventValueChanged as this exact string. The handlers then turn it
        /// into string.Empty.
        /// </summary>
        private const string BLANK_OPTION_DISPLAY = "(blank)";

        /// <summary>
        /// The instance that is validated and handed out by GetFilter. Every SetDefaultValues call
        /// replaces it.
        /// </summary>
        public FilterEventAttribute Filter { get; set; }
        public FilterEventAttributeValidator FilterValidator { get; set; }
        public string[] EventColumns { get; set; }
        /// <summary>
        /// Sorted non-empty values of the selected column. It stays null in Add mode until a column
        /// is picked, or when the column yields no value list.
        /// </summary>
        public string[] EventValues { get; set; }
        /// <summary>
        /// Text bound to the keep-selected dropdown, "True" or "False". Only SetDefaultValues
        /// assigns it; OnKeepSelectedChanged updates Filter.KeepSelected alone.
        /// </summary>
        public string KeepSelected { get; set; }
        /// <summary>
        /// Shown selection, which can differ from Filter.EventValue: a blank choice is "(blank)"
        /// here but string.Empty in the filter.
        /// </summary>
        public string SelectedEventValue { get; set; } = "";
        /// <summary>
        /// True while EventColumnChanged reloads values, so any render in that window leaves out
        /// the value and keep-selected dropdowns.
        /// </summary>
        private bool ResetEventValues { get; set; }
        /// <summary>
        /// Whether the current column's raw values include null or empty entries. It is computed
        /// before those entries are filtered out of EventValues.
        /// </summary>
        private bool HasBlankValues { get; set; }

        /// <summary>
        /// Any exception from building the initial state goes to RaiseException instead of escaping
        /// the lifecycle method.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The column name itself is the first key, e.g. column "Status" with value "Open" gives
        /// {"Status": "Open", "Keep Selected": KeepSelected}. Dictionary.Add throws if the column
        /// is itself named "Keep Selected". Blocks of any other kind return null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var filterEventAttribute = (block as FilterBlock)?.Filter as FilterEventAttribute;

            if (filterEventAttribute != null)
            {
                var dict = new Dictionary<string, object>();
                dict.Add(filterEventAttribute.EventColumnName, filterEventAttribute.EventValue);
                dict.Add("Keep Selected", filterEventAttribute.KeepSelected);
                return dict;
            }

            return null;
        }

        /// <summary>
        /// In Add mode only the column list is loaded, so only the column dropdown renders at
        /// first. In Edit mode the column, its values, the chosen value and the flag are copied
        /// from the existing block.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterEventAttribute();
            FilterValidator = new FilterEventAttributeValidator();
            EventColumns = FilterEventAttribute.GetValidEventColumnNames(EditorWrapper.CaseView);
            if (EventColumns != null)
                Array.Sort(EventColumns);

            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    {
                        Filter.KeepSelected = true;
                        KeepSelected = bool.TrueString;
                    }
                    break;

                case ESettingsViewState.Edit:
                    {
                        var filterEventAttribute = (EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterEventAttribute;
                        Filter.EventColumnName = filterEventAttribute.EventColumnName;

                        var values = FilterEventAttribute.GetValidEventValues(caseView, Filter.EventColumnName);
                        // Checked on the raw list, because the next step drops the blank entries.
                        HasBlankValues = values?.Any(v => string.IsNullOrEmpty(v)) ?? false;

                        if (values != null)
                        {
                            EventValues = values.Where(v => !string.IsNullOrEmpty(v)).ToArray();
                            Array.Sort(EventValues);
                        }

                        Filter.EventValue = filterEventAttribute.EventValue;
                        // A null or empty stored value is shown as "(blank)". Any other value is
                        // shown through ToString, so a stored 5 is selected as "5".
                        SelectedEventValue = filterEventAttribute.EventValue is null || (filterEventAttribute.EventValue is string eventValueStr && string.IsNullOrEmpty(eventValueStr))
                            ? BLANK_OPTION_DISPLAY : filterEventAttribute.EventValue?.ToString();
                        Filter.KeepSelected = filterEventAttribute.KeepSelected;
                        // bool.ToString yields "True" or "False", which match the bool.TrueString
                        // and bool.FalseString option values rendered below.
                        KeepSelected = filterEventAttribute.KeepSelected.ToString();
                    }
                    break;
            }
        }

        /// <summary>
        /// ValidationErrorMessages is replaced only when validation fails; NotifyParent receives
        /// the result either way.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationResult results = FilterValidator.Validate(Filter);

                if (!results.IsValid)
                {
                    ValidationErrorMessages = results.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                NotifyParent(results.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void OnKeepSelectedChanged(string args)
        {
            // bool.TryParse ignores case, so "true" and "True" both parse. Any text it cannot
            // parse sets the flag back to true.
            if (bool.TryParse(args, out bool result))
            {
                Filter.KeepSelected = result;
            }
            else
            {
                Filter.KeepSelected = true;
            }
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// An empty selection falls back to the first sorted column, or null if there are none. The
        /// value default is then chosen in order: blank if the column has blanks, otherwise the
        /// first sorted value. If neither exists, the display is cleared and Filter.EventValue
        /// keeps its previous value. Example: raw values ["b", "", "a"] give HasBlankValues true,
        /// EventValues ["a", "b"], Filter.EventValue "" and display "(blank)".
        /// </summary>
        private void EventColumnChanged(string e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e))
                {
                    Filter.EventColumnName = e;
                }
                else
                {
                    Filter.EventColumnName = EventColumns.FirstOrDefault();
                }

                // Hides the dependent dropdowns while new values load; it is cleared again before
                // the final StateHasChanged.
                ResetEventValues = true;
                StateHasChanged();

                var values = FilterEventAttribute.GetValidEventValues(EditorWrapper.CaseView, Filter.EventColumnName);
                HasBlankValues = values?.Any(v => string.IsNullOrEmpty(v)) ?? false;

                if (values != null)
                {
                    EventValues = values.Where(v => !string.IsNullOrEmpty(v)).ToArray();
                    Array.Sort(EventValues);
                }
                else
                {
                    EventValues = null;
                }

                if (HasBlankValues)
                {
                    Filter.EventValue = string.Empty;
                    SelectedEventValue = BLANK_OPTION_DISPLAY;
                }
                else if (EventValues?.Any() ?? false)
                {
                    Filter.EventValue = EventValues.FirstOrDefault();
                    SelectedEventValue = Filter.EventValue as string;
                }
                else
                {
                    SelectedEventValue = null;
                }

                ResetEventValues = false;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The incoming text is mapped in order. "(blank)" becomes string.Empty. A non-empty text
        /// is stored as is. An empty text falls back to blank when available, otherwise to the
        /// first value. Example: "" with no blanks and EventValues ["a", "b"] selects "a".
        /// </summary>
        private void EventValueChanged(string e)
        {
            try
            {
                if (e == BLANK_OPTION_DISPLAY)
                {
                    Filter.EventValue = string.Empty;
                    SelectedEventValue = BLANK_OPTION_DISPLAY;
                }
                else if (!string.IsNullOrEmpty(e))
                {
                    SelectedEventValue = e;
                    Filter.EventValue = SelectedEventValue;
                }
                else if (HasBlankValues)
                {
                    Filter.EventValue = string.Empty;
                    SelectedEventValue = BLANK_OPTION_DISPLAY;
                }
                else
                {
                    SelectedEventValue = EventValues?.FirstOrDefault();
                    Filter.EventValue = SelectedEventValue;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per source position, and options inside a loop reuse the same
        /// numbers on each pass.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (EventColumns != null)
            {
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<label for=\"columnValue\">Activity Attribute</label>");
                builder.OpenComponent<SuperSelect<string>>(2);
                builder.AddComponentParameter(3, "Id", "columnValue");
                builder.AddComponentParameter(4, "Value", Filter.EventColumnName);
                builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, EventColumnChanged));
                builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (string column in EventColumns)
                    {
                        optionsBuilder.OpenElement(7, "option");
                        optionsBuilder.AddAttribute(8, "value", column);
                        optionsBuilder.AddContent(9, column);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Shown only once a column has values, including a column whose only values are
            // blanks, and never during a reload.
            if ((EventValues != null || HasBlankValues) && !ResetEventValues)
            {
                builder.OpenElement(10, "div");
                builder.AddMarkupContent(11, "<label for=\"eventValue\">Activity Value</label>");
                builder.OpenComponent<SuperSelect<string>>(12);
                builder.AddComponentParameter(13, "Id", "eventValue");
                builder.AddComponentParameter(14, "Value", SelectedEventValue);
                builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, EventValueChanged));
                builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    if (HasBlankValues)
                    {
                        // The blank option is listed first, ahead of the sorted values.
                        optionsBuilder.AddMarkupContent(17, "<option value=\"(blank)\">(blank)</option>");
                    }

                    if (EventValues != null)
                    {
                        foreach (string value in EventValues)
                        {
                            optionsBuilder.OpenElement(18, "option");
                            optionsBuilder.AddAttribute(19, "value", value);
                            optionsBuilder.AddContent(20, value);
                            optionsBuilder.CloseElement();
                        }
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(21, "div");
                builder.AddMarkupContent(22, "<label for=\"keepSelectedValue\">Keep Selected</label>");
                builder.OpenComponent<SuperSelect<string>>(23);
                builder.AddComponentParameter(24, "Id", "keepSelectedValue");
                builder.AddComponentParameter(25, "Value", KeepSelected);
                builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, OnKeepSelectedChanged));
                builder.AddComponentParameter(27, "ValueField", "Value");
                builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    optionsBuilder.OpenElement(29, "option");
                    optionsBuilder.AddAttribute(30, "value", bool.TrueString);
                    optionsBuilder.AddContent(31, "Yes");
                    optionsBuilder.CloseElement();
                    optionsBuilder.OpenElement(32, "option");
                    optionsBuilder.AddAttribute(33, "value", bool.FalseString);
                    optionsBuilder.AddContent(34, "No");
                    optionsBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
