/*
 * Provides the Blazor editor for a multiply-case-attributes operator, where the user sets a filter
 * list, a new attribute name, a source, attribute names from that source and a constant. On
 * initialization it takes the operator from DatasetOperatorEditorWrapper or creates a new one,
 * restores the filter settings and works out the selected source from the first stored attribute's
 * column. Each change handler writes into the operator and then calls SaveOperator, which copies
 * the operator and its serialized settings back to the wrapper; all handlers except the source
 * handler then regenerate the title. ValidateInputSettings runs the validator and tells the parent
 * whether any errors were found, and the render tree is built by hand with fixed sequence numbers.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.MultiplyCaseAttributes
{
    public class MultiplyCaseAttributesEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// One CSS class string, shared by the text input, the number input and the disabled
        /// placeholder select.
        /// </summary>
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// The operator being edited; it stays null if initialization throws before it is assigned,
        /// and BuildRenderTree then renders nothing.
        /// </summary>
        private OperatorMultiplyCaseAtributes Operator { get; set; }
        private MultiplyCaseAttributesValidator Validator { get; set; }
        public SuperFilterList FilterList { get; private set; }
        /// <summary>
        /// Options for the multi-select; it is only filled once a source has been selected, and
        /// stays empty otherwise.
        /// </summary>
        public List<String> ValidAttributeNames { get; set; }
        public List<String> ValidDenominatorColumnNames { get; set; }
        public List<SourceEnum> ValidSources { get; set; }
        /// <summary>
        /// Null means no source is chosen, which disables the attribute selector.
        /// </summary>
        public SourceEnum? SelectedSource { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Exceptions are passed to RaiseException instead of propagating, so a failure
                // here can leave Operator null.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // Every value of SourceEnum is offered as a source.
            ValidSources = Enum.GetValues(typeof(SourceEnum)).Cast<SourceEnum>().ToList();
            ValidAttributeNames = new List<string>();
            FilterList = new SuperFilterList();
            Validator = new MultiplyCaseAttributesValidator();
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorMultiplyCaseAtributes;
            if (Operator == null)
                Operator = new OperatorMultiplyCaseAtributes();

            if (Operator.FilterList != null)
            {
                // The editor's own filter list is rebuilt from the operator's serialized filter
                // text.
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }

            // The source is inferred from the column of the first stored attribute name, so a
            // saved operator reopens with its source and options restored.
            if (Operator.AttributeNames != null && Operator.AttributeNames.Any())
            {
                if (caseView.HasColumn(Operator.AttributeNames.FirstOrDefault()))
                {
                    var superColumn = caseView.Log.GetColumn(Operator.AttributeNames.FirstOrDefault());
                    // If HasColumn succeeds but GetColumn returns null, SelectedSource keeps its
                    // current value and no options are loaded.
                    if (superColumn != null)
                    {
                        SelectedSource = superColumn.Source;
                        SetValidAttributeNames();
                    }
                }
                else
                {
                    // The stored column is not in the case view, so the source is cleared and the
                    // user must pick one again.
                    SelectedSource = null;
                }
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // The list is replaced on each call, so messages from an earlier validation never
                // carry over.
                ValidationErrorMessages = new List<string>();
                var validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent is told the settings are valid only when no messages were collected.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetValidAttributeNames()
        {
            // SelectedSource.Value throws if no source is set, so this is only called after a
            // source has been assigned.
            ValidAttributeNames = OperatorMultiplyCaseAtributes.GetValidAttributeName(DatasetOperatorEditorWrapper.CaseView, SelectedSource.Value)
                .Select(c => c.ColumnName).ToList();
        }

        private void SaveOperator()
        {
            // The wrapper receives both the live instance and its serialized form; every handler
            // calls this after a change so the two match.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnSourceChanged(string value)
        {
            try
            {
                // A value that does not parse as a SourceEnum leaves the source, the options and
                // the operator unchanged.
                if (!Enum.TryParse(value, out SourceEnum selectedSource))
                    return;

                SelectedSource = selectedSource;
                // Names chosen under the previous source are dropped from both the options and the
                // operator, and the cleared state is saved to the wrapper.
                ValidAttributeNames.Clear();
                Operator.AttributeNames = null;
                SaveOperator();
                // The first render runs with an empty list, so the disabled placeholder select
                // replaces the multi-select; the second render, after the list is refilled,
                // creates a fresh multi-select with the new options.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                SetValidAttributeNames();
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnAttributeNamesChanged(string[] values)
        {
            try
            {
                Operator.AttributeNames = values;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnConstantChanged(ChangeEventArgs args)
        {
            try
            {
                // Input that is null or not a valid float, such as "abc", is ignored and the
                // previous constant is kept; "2.5" sets it to 2.5.
                if (args != null && args.Value != null)
                {
                    if (float.TryParse($"{args.Value}", out float constant))
                    { 
                        Operator.Constant = constant;
                        SaveOperator();
                        await AutoGenerateTitle();
                    }
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // Interpolation turns a null value into an empty string, which the validator then
                // rejects.
                Operator.NewAttributeName = ($"{args.Value}");
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private bool IsAttributeSelectorDisabled()
        {
            // The attribute selector is disabled exactly when no source is selected.
            return !SelectedSource.HasValue;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until initialization has produced an operator.
            if (Operator == null)
                return;

            // Sequence numbers are fixed for each position in this method; Blazor's diffing relies
            // on them staying stable between renders.
            builder.OpenComponent<SuperFilter>(0);
            builder.AddComponentParameter(1, "Filters", FilterList);
            builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
            builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n    ");

            builder.OpenElement(5, "div");
            builder.AddMarkupContent(6, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "type", "text");
            builder.AddAttribute(9, "class", InputClass);
            builder.AddAttribute(10, "id", "newAttributeName");
            builder.AddAttribute(11, "value", Operator.NewAttributeName);
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            if (ValidSources != null)
            {
                builder.OpenElement(13, "div");
                builder.AddMarkupContent(14, "<label>Source</label>\r\n            ");
                builder.OpenComponent<SuperSelect<string>>(15);
                // An empty string leaves the select with no choice shown when no source is set or
                // the source is not in the list.
                var selectedValue = SelectedSource.HasValue && ValidSources.Contains(SelectedSource.Value)
                    ? $"{SelectedSource.Value}"
                    : "";
                builder.AddComponentParameter(16, "Value", selectedValue);
                builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnSourceChanged));
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    // Each option reuses sequence numbers 19 and 20, which is how Blazor expects
                    // elements emitted in a loop.
                    foreach (var source in ValidSources)
                    {
                        childBuilder.OpenElement(19, "option");
                        childBuilder.AddContent(20, source);
                        childBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(21, "div");
            builder.AddMarkupContent(22, "<label>Attribute Names</label>");
            // The multi-select only appears once options exist; otherwise a disabled, empty select
            // holds its place.
            if (ValidAttributeNames != null && ValidAttributeNames.Any())
            {
                builder.OpenComponent<SuperMultiSelect<string[]>>(23);
                // The selected values come straight from the operator, so they show as empty when
                // AttributeNames was cleared by a source change.
                builder.AddComponentParameter(24, "Values", Operator.AttributeNames);
                builder.AddComponentParameter(25, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnAttributeNamesChanged));
                builder.AddComponentParameter(26, "Disable", IsAttributeSelectorDisabled());
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    if (!IsAttributeSelectorDisabled())
                    {
                        foreach (var attributeName in ValidAttributeNames)
                        {
                            childBuilder.OpenElement(28, "option");
                            childBuilder.AddContent(29, attributeName);
                            childBuilder.CloseElement();
                        }
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(30, "select");
                builder.AddAttribute(31, "class", InputClass);
                builder.AddAttribute(32, "disabled");
                builder.OpenElement(33, "option");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(34, "div");
            builder.AddMarkupContent(35, "<label for=\"multFactor\">Constant</label>\r\n        ");
            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "type", "number");
            builder.AddAttribute(38, "class", InputClass);
            builder.AddAttribute(39, "id", "multFactor");
            // Shows the operator's current constant, including a zero value that the validator
            // rejects.
            builder.AddAttribute(40, "value", Operator.Constant);
            builder.AddAttribute(41, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnConstantChanged));
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
