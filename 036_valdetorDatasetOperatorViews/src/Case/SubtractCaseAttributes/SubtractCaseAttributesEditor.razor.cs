/*
 * Edits the settings of a case operator that has two source column names, a new attribute name, a
 * number of decimals and a filter list, and keeps those settings on the surrounding editor
 * wrapper. OnInitialized prepares the column choices, an empty filter list, a validator and the
 * operator instance. After that, every UI change handler writes one value onto that single
 * Operator, calls SaveOperator to push the object and its serialized settings to the wrapper, and
 * then regenerates the title. ValidateInputSettings is separate: it checks the current Operator
 * and tells the parent whether the settings are valid.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.SubtractCaseAttributes
{
    public class SubtractCaseAttributesEditor : ValdetorDatasetOperatorEditorBase
    {
        #region Properties

        /// <summary>
        /// The operator that will be executed
        /// </summary>
        /// <value name="Operator">The operator</value>
        OperatorSubtractCaseAtributes Operator { get; set; }

        /// <summary>
        /// The list of filters to be applied to the dataset
        /// </summary>
        public Engine.FilterAndCalculator.Filter.SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Validator object that validates the input for the operator and to highlight the errors in the UI.
        /// </summary>
        /// <value name="Validator">The SubtractAttributeEditor validator object that is specific to this view.</value>
        SubtractCaseAttributesValidator Validator { get; set; }

        /// <summary>
        /// List of validate column names
        /// </summary>
        /// <value name="ValidColumnNames">List of column Names.</value>
        public List<string> ValidColumnNames { get; set; }

        #endregion Properties

        #region Razor UI Parameters and Methods

        ///<inheritdoc cref="ComponentBase"/>
        protected override void OnInitialized()
        {
            // A failure during setup goes to RaiseException instead of escaping the lifecycle
            // method, so Operator can stay null and BuildRenderTree then renders nothing.
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <inheritdoc />
        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // The names come from the operator type's static helper and are read from the
            // wrapper's case view. They are copied into a list once here, so both selects
            // enumerate the same fixed set on every render.
            ValidColumnNames = OperatorSubtractCaseAtributes.GetValidAttributeNames(caseView).ToList();
            // The editor always starts with a fresh, empty filter list, which is filled below only
            // when the operator already carries filters.
            FilterList = new Engine.FilterAndCalculator.Filter.SuperFilterList();
            Validator = new SubtractCaseAttributesValidator();

            // The wrapper's operator is reused when it is this operator type, so editing an
            // existing step keeps its values. A null wrapper operator, or one of another type,
            // falls back to a new default operator.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorSubtractCaseAtributes ?? new OperatorSubtractCaseAtributes();

            // The test is on the operator's filter list object, but the editor's list is rebuilt
            // from the operator's filter settings text, not by sharing that object.
            if (Operator.FilterList != null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }
        }

        /// <inheritdoc />
        public override void ValidateInputSettings()
        {
            try
            {
                // A new list is made on each call so that messages from an earlier validation
                // never carry over.
                ValidationErrorMessages = new List<string>();
                // The validator checks that ColumnName, MinusColumnName and NewAttributeName are
                // set and non-empty, and that NumberOfDecimals is not below zero. Each rule stops
                // at its first failure, so a property produces at most one message.
                ValidationResult results = Validator.Validate(Operator);
                if (!results.IsValid)
                {
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }
                NotifyParent(!ValidationErrorMessages.Any()); //Determines if the next button is enabled or disabled
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Saves the Operator's settings onto the wrapper
        /// </summary>
        private void SaveOperator()
        {
            // The live object and its string form are both stored, so the wrapper holds the latest
            // settings after every single edit, not only when the user moves on.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(Engine.FilterAndCalculator.Filter.SuperFilterList filterList)
        {
            try
            {
                // The editor and the operator are given the same list instance, so both refer to
                // the filter state the SuperFilter child last reported.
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

        private async Task HandleOnColumnNameChanged(string value)
        {
            try
            {
                // An empty selection is stored as null rather than "". With the validator's
                // cascade stop, that case fails NotNull and gives one error instead of two.
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.ColumnName = value;
                }
                else
                {
                    Operator.ColumnName = null;
                }

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// This mirrors HandleOnColumnNameChanged, but writes the second column, MinusColumnName,
        /// and uses the same empty-to-null rule.
        /// </summary>
        private async Task HandleOnMinusColumnNameChanged(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.MinusColumnName = value;
                }
                else
                {
                    Operator.MinusColumnName = null;
                }

                SaveOperator();
                await AutoGenerateTitle();

            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A change event with no value is ignored, so nothing is saved and the title is
                // not regenerated. An empty text box still arrives as "", which is stored and
                // later fails NotEmpty.
                if (args != null && args.Value != null)
                {
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnNumberOfDecimalsChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // The raw input is formatted to a string and parsed. For example, "3" stores 3
                    // and "-1" stores -1, which the validator then rejects, while "2.5" or "abc"
                    // fail to parse and store null.
                    if (int.TryParse($"{args.Value}", out int numberOfDecimals))
                    {
                        Operator.NumberOfDecimals = numberOfDecimals;
                    }
                    else
                    {
                        Operator.NumberOfDecimals = null;
                    }
                }
                else
                {
                    // A null event clears the value, unlike the name handler, which ignores it. In
                    // both cases the cleared state is still saved and the title is regenerated.
                    Operator.NumberOfDecimals = null;
                }
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Operator is only set once initialization succeeds, so nothing is rendered before
            // that or after a failed setup.
            if (Operator == null)
            {
                return;
            }

            // The sequence numbers are fixed constants in source order so Blazor's diffing can
            // match elements across renders. The branches below must keep their own distinct
            // numbers.
            builder.OpenComponent<SuperFilter>(0);
            builder.AddComponentParameter(1, "Filters", FilterList);
            builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
            // The callback is bound to this component, so the filter child's changes reach
            // HandleOnFilterListChanged and this component re-renders afterwards.
            builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<Engine.FilterAndCalculator.Filter.SuperFilterList>(this, HandleOnFilterListChanged));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n    ");

            builder.OpenElement(5, "div");
            builder.AddMarkupContent(6, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "type", "text");
            builder.AddAttribute(9, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(10, "id", "newAttributeName");
            // The input is bound one way: the value comes from the operator, and edits only reach
            // it through the onchange handler on blur or commit, not on each keystroke.
            builder.AddAttribute(11, "value", Operator.NewAttributeName);
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            // Both selects are shown only when the column-name list exists. Each one offers the
            // same ValidColumnNames as its options.
            if (ValidColumnNames != null)
            {
                builder.OpenElement(13, "div");
                builder.AddMarkupContent(14, "<label>Column Name</label>\r\n            ");
                builder.OpenComponent<SuperSelect<string[]>>(15);
                builder.AddComponentParameter(16, "Value", Operator.ColumnName);
                builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnColumnNameChanged));
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    // Every option reuses the same sequence numbers inside the loop, which Blazor
                    // allows because each iteration repeats the same structure.
                    foreach (string columnName in ValidColumnNames)
                    {
                        optionsBuilder.OpenElement(19, "option");
                        optionsBuilder.AddContent(20, columnName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The second select differs from the first only in the value it binds to and the
            // handler it calls.
            if (ValidColumnNames != null)
            {
                builder.OpenElement(21, "div");
                builder.AddMarkupContent(22, "<label>Minus Column Name</label>\r\n            ");
                builder.OpenComponent<SuperSelect<string[]>>(23);
                builder.AddComponentParameter(24, "Value", Operator.MinusColumnName);
                builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnMinusColumnNameChanged));
                builder.AddAttribute(26, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (string columnName in ValidColumnNames)
                    {
                        optionsBuilder.OpenElement(27, "option");
                        optionsBuilder.AddContent(28, columnName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(29, "div");
            builder.AddMarkupContent(30, "<label for=\"numberOfDecimals\">Number of Decimals</label>\r\n        ");
            builder.OpenElement(31, "input");
            builder.AddAttribute(32, "type", "number");
            builder.AddAttribute(33, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(34, "id", "numberOfDecimals");
            // The nullable int is boxed to object so the general attribute overload is used,
            // including when NumberOfDecimals is null.
            builder.AddAttribute(35, "value", (object)Operator.NumberOfDecimals);
            builder.AddAttribute(36, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNumberOfDecimalsChanged));
            builder.CloseElement();
            builder.CloseElement();
        }


        #endregion Razor UI Parameters and Methods
    }
}
