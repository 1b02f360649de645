/*
 * Edits a filter on one case attribute's value through a hand-built render tree of three selects:
 * attribute, attribute value and Keep Selected. After the first render, SetDefaultValues creates a
 * fresh FilterCaseAttribute and loads the sorted column names; in edit mode it also copies the
 * saved block's settings. Choosing a column reloads that column's values and picks a default
 * value, and each other select writes straight into Filter. Blank values appear as a "(blank)"
 * option while the filter stores an empty string. ValidateInputSettings runs the validator on
 * Filter and reports the outcome to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Case;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.Super.Components.Select;
using FilterCaseAttribute = valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCaseAttribute;

namespace valdetor.FilterViews.Case.CasesWithAttribute
{
    public class FilterCasesWithAttibuteEditor : ValdetorFilterEditorBase
    {
        [Inject]
        private ILogger<FilterCasesWithAttibuteEditor> Log { get; set; }

        public string[] AllColumnNames { get; set; }

        public string[] AllColumnValues { get; set; }

        /// <summary>
        /// True when the current column has a null or empty value; such values are removed from
        /// AllColumnValues and offered only as the single "(blank)" option.
        /// </summary>
        private bool HasBlankValues { get; set; }

        public FilterCaseAttribute Filter { get; set; }

        public FilterCasesWithAttibuteValidator FilterValidator { get; set; }

        /// <summary>
        /// Text selected in the value select; it differs from Filter.CaseValue only for blanks,
        /// where this holds "(blank)" and the filter holds an empty string.
        /// </summary>
        public string ColumnValue { get; set; }

        /// <summary>
        /// Holds Filter.KeepSelected as "True" or "False" so it matches the option values of the
        /// keep select.
        /// </summary>
        public string KeepSelected { get; set; }

        /// <summary>
        /// While true, BuildRenderTree leaves out the value select, so the old select and its stale
        /// value are torn down before the new column's options are rendered.
        /// </summary>
        private bool ResetAllColumnValues { get; set; }

        protected override void OnAfterRender(bool firstRender)
        {
            // Nothing is loaded before the first render, so the first paint shows only the keep
            // select; StateHasChanged then renders the loaded lists.
            if (firstRender)
            {
                try
                {
                    SetDefaultValues(EditorWrapper.CaseView);
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    // Load failures, including an existing block that is not a FilterBlock holding
                    // a FilterCaseAttribute, are shown to the user instead of escaping the render
                    // cycle.
                    MessageService?.ShowError(ex);
                }
            }
        }

        private const string BLANK_OPTION_DISPLAY = "(blank)";

        /// <summary>
        /// Builds a summary of a saved block: the title-cased column name maps to the chosen value,
        /// and "Keep Selected" maps to the flag; any other block type gives null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            FilterCaseAttribute filter = (block as FilterBlock)?.Filter as FilterCaseAttribute;
            if (filter != null)
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add(filter.CaseColumnName.ToTitleCases(), filter.CaseValue);
                parameters.Add("Keep Selected", filter.KeepSelected);
                return parameters;
            }
            return null;
        }

        /// <summary>
        /// Blank or whitespace selections are ignored, leaving the previous column and value in
        /// place.
        /// </summary>
        private void ColumnNameChanged(string e)
        {
            if (!string.IsNullOrWhiteSpace(e))
            {
                Filter.CaseColumnName = e;

                // This flag and the render below it hide the value select before new options
                // arrive.
                ResetAllColumnValues = true;

                // reset column value - multiple columns selected and a second reference to this attribute
                // can have null/invalid values
                StateHasChanged();

                // The lookup may return null, which leaves no value select unless blanks were
                // found.
                AllColumnValues = FilterCaseAttribute.GetValidCaseValues(EditorWrapper.CaseView, Filter.CaseColumnName);

                // Blanks are split off into the flag, and the remaining values are sorted; for
                // example ["b", "", "a"] gives HasBlankValues true and AllColumnValues ["a", "b"].
                this.HasBlankValues = AllColumnValues?.Any(v => string.IsNullOrEmpty(v)) ?? false;
                if (AllColumnValues != null)
                {
                    AllColumnValues = AllColumnValues.Where(v => !string.IsNullOrEmpty(v)).ToArray();
                    Array.Sort(AllColumnValues);
                }
                // The default prefers the blank option, so the example above selects "(blank)"
                // with an empty CaseValue; without blanks, ["b", "a"] selects "a". With no values
                // at all, the previous CaseValue stays.
                if (this.HasBlankValues)
                {
                    Filter.CaseValue = string.Empty;
                    ColumnValue = BLANK_OPTION_DISPLAY;
                }
                else if (AllColumnValues?.Any() == true)
                {
                    Filter.CaseValue = AllColumnValues.FirstOrDefault();
                    ColumnValue = Filter.CaseValue;
                }

                // Turns the value select back on and renders it with the new options and default.
                ResetAllColumnValues = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Maps the "(blank)" option back to an empty string in the filter, while the select keeps
        /// showing "(blank)".
        /// </summary>
        private void ColumnValueChanged(string e)
        {
            if (e == BLANK_OPTION_DISPLAY)
            {
                Filter.CaseValue = string.Empty;
            }
            else
            {
                Filter.CaseValue = e;
            }

            ColumnValue = e;
        }

        /// <summary>
        /// Replaces Filter and the validator with new instances, so earlier edits are discarded; a
        /// new filter starts with KeepSelected true and no column.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterCaseAttribute();
            FilterValidator = new FilterCasesWithAttibuteValidator();

            AllColumnNames = FilterCaseAttribute.GetValidCaseColumns(EditorWrapper.CaseView);
            if (AllColumnNames != null)
            {
                Array.Sort(AllColumnNames);
            }

            Filter.KeepSelected = true;
            KeepSelected = bool.TrueString;

            // Edit mode copies the saved column, value and keep flag, and rebuilds the value list
            // the same way ColumnNameChanged does, but keeps the saved value instead of picking a
            // default.
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var filter = (EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterCaseAttribute;
                Filter.CaseColumnName = filter.CaseColumnName;

                var values = FilterCaseAttribute.GetValidCaseValues(caseView, Filter.CaseColumnName);
                this.HasBlankValues = values?.Any(v => string.IsNullOrEmpty(v)) ?? false;
                if (values != null)
                {
                    AllColumnValues = values.Where(v => !string.IsNullOrEmpty(v)).ToArray();
                    Array.Sort(AllColumnValues);
                }

                Filter.CaseValue = filter.CaseValue;

                // A null or empty saved value selects "(blank)"; any other value is shown through
                // ToString.
                if (filter.CaseValue == null || (filter.CaseValue as string)?.Length == 0)
                {
                    ColumnValue = BLANK_OPTION_DISPLAY;
                }
                else
                {
                    ColumnValue = filter.CaseValue.ToString();
                }

                Filter.KeepSelected = filter.KeepSelected;
                KeepSelected = filter.KeepSelected.ToString();
            }
        }

        /// <summary>
        /// Unparsable input falls back to true, and KeepSelected is rewritten from the flag so the
        /// select holds "True" or "False".
        /// </summary>
        private void OnKeepSelectedChanged(string args)
        {
            if (bool.TryParse(args, out var val))
            {
                Filter.KeepSelected = val;
            }
            else
            {
                Filter.KeepSelected = true;
            }
            KeepSelected = Filter.KeepSelected.ToString();
        }

        /// <summary>
        /// On failure, collects every validator error message; the parent is told the outcome
        /// either way. Exceptions are logged with the type and method name and shown to the user.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                var result = FilterValidator.Validate(Filter);
                if (!result.IsValid)
                {
                    ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                }
                NotifyParent(result.IsValid);
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// This filter generates no title and completes at once.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The attribute select needs AllColumnNames, and the value select needs values or blanks
        /// and no reset in progress. The keep select always renders. Sequence numbers are fixed
        /// literals, so loop items reuse the same numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (AllColumnNames != null)
            {
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<label for=\"columnName\">Attribute</label>");
                builder.OpenComponent<SuperSelect<string>>(2);
                builder.AddComponentParameter(3, "Id", "columnName");
                builder.AddComponentParameter(4, "Value", Filter.CaseColumnName);
                builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, ColumnNameChanged));
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var name in AllColumnNames)
                    {
                        options.OpenElement(7, "option");
                        options.AddAttribute(8, "value", name);
                        options.AddContent(9, name);
                        options.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Also shown for a column whose only values are blank.
            if (AllColumnValues != null || HasBlankValues)
            {
                if (!ResetAllColumnValues)
                {
                    builder.OpenElement(10, "div");
                    builder.AddMarkupContent(11, "<label for=\"columnValue\">Attribute Value</label>");
                    builder.OpenComponent<SuperSelect<string>>(12);
                    builder.AddComponentParameter(13, "Id", "columnValue");
                    builder.AddComponentParameter(14, "Value", ColumnValue);
                    builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, ColumnValueChanged));
                    builder.AddAttribute(16, "ChildContent", (RenderFragment)(options =>
                    {
                        if (HasBlankValues)
                        {
                            // The blank option comes first and uses "(blank)" as its value, which
                            // ColumnValueChanged turns back into an empty string.
                            options.AddMarkupContent(17, "<option value=\"(blank)\">(blank)</option>");
                        }
                        if (AllColumnValues != null)
                        {
                            foreach (var value in AllColumnValues)
                            {
                                options.OpenElement(18, "option");
                                options.AddAttribute(19, "value", value);
                                options.AddContent(20, value);
                                options.CloseElement();
                            }
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            builder.OpenElement(21, "div");
            builder.AddMarkupContent(22, "<label for=\"keepSelectedValue\">Keep Selected</label>");
            builder.OpenComponent<SuperSelect<string>>(23);
            builder.AddComponentParameter(24, "Id", "keepSelectedValue");
            builder.AddComponentParameter(25, "Value", KeepSelected);
            builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, OnKeepSelectedChanged));
            builder.AddComponentParameter(27, "ValueField", "Value");
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(options =>
            {
                // Option values are bool.TrueString and bool.FalseString, the strings that
                // OnKeepSelectedChanged parses and writes back.
                options.OpenElement(29, "option");
                options.AddAttribute(30, "value", bool.TrueString);
                options.AddContent(31, "Yes");
                options.CloseElement();
                options.OpenElement(33, "option");
                options.AddAttribute(34, "value", bool.FalseString);
                options.AddContent(35, "No");
                options.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
