/*
 * Renders and edits the settings of a boolean count operator. The operator comes from the wrapper,
 * or is created new when the wrapper holds none. Initialization must set up Operator, the filter
 * list, the source list and the attribute-name list before BuildRenderTree can draw anything. Each
 * UI handler changes one property on the shared Operator, then SaveOperator pushes the operator
 * and its serialized settings back to the wrapper. Most handlers also regenerate the title. The
 * chosen source decides which column names the attribute multi-select offers, and
 * ValidateInputSettings reports to the parent whether the operator passes BooleanCountValidator.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using System.Linq;
using System.Collections.Generic;
using FluentValidation;
using SuperFilterList = valdetor.Engine.FilterAndCalculator.Filter.SuperFilterList;

namespace valdetor.DatasetOperatorViews.Case.BooleanCount
{
    public class BooleanCountEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Tailwind classes shared by the text input, the count-if select and the read-only
        /// placeholder input, which splices this string into raw markup.
        /// </summary>
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// The operator being edited; every handler mutates this one instance and SaveOperator
        /// hands that same reference to the wrapper.
        /// </summary>
        private OperatorBooleanCount Operator { get; set; }
        private BooleanCountValidator Validator { get; set; }
        public SuperFilterList FilterList { get; private set; }
        /// <summary>
        /// Column names offered in the attribute multi-select. An empty list makes BuildRenderTree
        /// show a read-only "No Valid Attributes" box instead.
        /// </summary>
        public List<string> ValidAttributeNames { get; set; }
        public List<SourceEnum> ValidSources { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Any exception goes to RaiseException rather than escaping the lifecycle method.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // Lists every SourceEnum value, so the source dropdown offers all of them.
            ValidSources = System.Enum.GetValues(typeof(SourceEnum)).Cast<SourceEnum>().ToList();
            ValidAttributeNames = new List<string>();

            FilterList = new SuperFilterList();


            Validator = new BooleanCountValidator();

            // The "as" cast yields null when the wrapper holds no operator or one of another type;
            // both cases fall back to a new operator.
            Operator = (DatasetOperatorEditorWrapper.Operator as OperatorBooleanCount);
            if (Operator == null)
            {
                Operator = new OperatorBooleanCount();
            }

            if (Operator.FilterList != null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }

            // The first stored attribute name decides the source. If the case view has that
            // column, the column's Source overrides the saved AttributeType; otherwise the saved
            // type is kept. Either way, the name list is filled for that type.
            if (Operator.AttributeNames != null && Operator.AttributeNames.Any())
            {
                if (caseView.HasColumn(Operator.AttributeNames.FirstOrDefault()))
                {
                    var column = caseView.Log.GetColumn(Operator.AttributeNames.FirstOrDefault());
                    if (column != null)
                    {
                        Operator.AttributeType = column.Source;
                    }
                }
                SetValidAttributeNames(Operator.AttributeType);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Starts a fresh list each call so messages from an earlier run don't build up.
                this.ValidationErrorMessages = new List<string>();

                var result = this.Validator.Validate(this.Operator);
                if (!result.IsValid)
                {
                    this.ValidationErrorMessages.AddRange(
                        result.Errors.Select(failure => failure.ErrorMessage));
                }

                // Tells the parent the settings are valid only when no message was collected.
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (System.Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void SetValidAttributeNames(SourceEnum source)
        {
            // Asks the operator type which columns of the current case view fit the source and
            // keeps just their names.
            ValidAttributeNames = OperatorBooleanCount.GetValidAttributes(DatasetOperatorEditorWrapper.CaseView, source).Select(c => c.ColumnName).ToList();
        }

        private void SaveOperator()
        {
            // Assigns the operator and its serialized settings to the wrapper so the host sees
            // each edit right away.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // Keeps the editor's copy and the operator's filter list pointing at the same
                // object passed in by the filter component.
                FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnSourceChanged(string value)
        {
            try
            {
                // The option elements carry no value attribute, so the browser sends each option's
                // text, which is the enum name; text that doesn't parse is ignored.
                if (Enum.TryParse(value, out SourceEnum source))
                {
                    Operator.AttributeType = source;
                    // Clears the names so the next render draws the read-only box and drops the
                    // multi-select. After the short delay and re-render, the list is refilled for
                    // the new source, so the multi-select is built again with fresh options and no
                    // stale selection.
                    ValidAttributeNames.Clear();
                    Operator.AttributeNames = null;
                    SaveOperator();
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    SetValidAttributeNames(Operator.AttributeType);
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (System.Exception ex)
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
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                // Interpolation turns a null value into an empty string, which the validator's
                // NotEmpty rule on NewAttributeName then rejects.
                Operator.NewAttributeName = $"{args.Value}";
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleonCountIfValueChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // Only text that bool.TryParse accepts, such as the option values "true" or
                    // "false", updates the operator; anything else leaves it unchanged.
                    if (bool.TryParse($"{args.Value}", out bool value))
                    {
                        Operator.CountIfValue = value;
                        SaveOperator();
                        await AutoGenerateTitle();
                    }
                }
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private string CountIfValueString()
        {
            // bool.ToString gives "True" or "False". Lowercasing matches the option values "true"
            // and "false", so the select shows the current choice.
            return Operator.CountIfValue.ToString().ToLower();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Operator is null only when initialization threw before assigning it; nothing is
            // rendered then.
            if (Operator == null)
            {
                return;
            }

            // Sequence numbers are fixed per source position so Blazor's diff can match frames
            // between renders; loop bodies reuse the same numbers for each item.
            builder.OpenComponent<valdetor.BlockViews.CommonViews.Filter.SuperFilter>(0);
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
                builder.OpenComponent<valdetor.Super.Components.Select.SuperSelect<string>>(15);
                // Falls back to an empty value when AttributeType is not one of the listed enum
                // values, so no option is shown as selected.
                builder.AddComponentParameter(16, "Value", ValidSources.Contains(Operator.AttributeType) ? $"{Operator.AttributeType}" : "");
                builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnSourceChanged));
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    foreach (var source in ValidSources)
                    {
                        childBuilder.OpenElement(19, "option");
                        // The enum value is rendered as its name, which is the text
                        // HandleOnSourceChanged later parses back.
                        childBuilder.AddContent(20, source);
                        childBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(21, "div");
            builder.AddMarkupContent(22, "<label>Attribute Names</label>");
            // With names available, the multi-select is bound to Operator.AttributeNames.
            // Otherwise a static read-only input stands in, so nothing can be picked until a
            // source yields columns.
            if (ValidAttributeNames != null && ValidAttributeNames.Any())
            {
                builder.OpenComponent<valdetor.Super.Components.Select.SuperMultiSelect<string[]>>(23);
                builder.AddComponentParameter(24, "Values", Operator.AttributeNames);
                builder.AddComponentParameter(25, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnAttributeNamesChanged));
                builder.AddAttribute(26, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    foreach (var attributeName in ValidAttributeNames)
                    {
                        childBuilder.OpenElement(27, "option");
                        childBuilder.AddContent(28, attributeName);
                        childBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                // Raw markup, not a bound element, so this box has no change handler.
                builder.AddMarkupContent(29, "<input class=\"" + InputClass + "\" value=\"No Valid Attributes\" readonly>");
            }
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-flex tw-space-x-2");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "form-group tw-w-1/4");
            builder.AddMarkupContent(34, "<label>Count If Value</label>\r\n            ");
            builder.OpenElement(35, "select");
            builder.AddAttribute(36, "class", InputClass);
            // Binds the current boolean as lowercase text so it lines up with the option values
            // below.
            builder.AddAttribute(37, "value", CountIfValueString());
            builder.AddAttribute(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleonCountIfValueChanged));
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value", "false");
            builder.AddContent(41, "False");
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                ");
            builder.OpenElement(43, "option");
            builder.AddAttribute(44, "value", "true");
            builder.AddContent(45, "True");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

    }
}
