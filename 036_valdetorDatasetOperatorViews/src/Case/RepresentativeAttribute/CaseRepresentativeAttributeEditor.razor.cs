/*
 * Provides the editing form for a case representative attribute operator, with the form built in
 * code in BuildRenderTree. On initialization it reads the wrapper's case view to fill the lists of
 * visible event columns, activity names and event selection types, then takes the wrapper's
 * operator or creates a new one. Each change handler writes one property onto the operator. It
 * then calls SaveOperator, which copies the operator and its serialized settings back into the
 * wrapper, and then awaits AutoGenerateTitle. ValidateInputSettings runs the FluentValidation
 * rules against the operator and reports the result to the parent.
 */
namespace valdetor.DatasetOperatorViews.Case.RepresentativeAttribute
{
    using BlockViews;
    using BlockViews.CommonViews.Filter;
    using Engine.Enrichment;
    using Engine.FilterAndCalculator.Filter;
    using Engine.Model.Super;
    using FluentValidation;
    using FluentValidation.Results;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Super.Components.Select;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class CaseRepresentativeAttributeEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Set in SetDefaultValuesOnInitialized; stays null when setup throws, in which case
        /// BuildRenderTree draws nothing.
        /// </summary>
        private CaseRepresentativeAttribute Operator { get; set; }
        private CaseRepresentativeAttributeValidator Validator { get; set; }
        /// <summary>
        /// Bound to the SuperFilter component and replaced as a whole whenever that component
        /// reports a change.
        /// </summary>
        public SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Option lists for the form. Each stays null when the case view is null, and the event
        /// column list also stays null when the column list is null. When a list is null, its
        /// section of the form is left out.
        /// </summary>
        public List<string> ValidEventColumns { get; set; }
        public List<string> ValidActivityNames { get; set; }
        public List<EventSelectionType> ValidEventSelectionTypes { get; set; }

        /// <summary>
        /// Setup errors are not rethrown; they go to RaiseException, and the editor keeps whatever
        /// fields were set before the failure.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(this.DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }

        /// <summary>
        /// An exception in any of the list steps stops the remaining steps, so Operator stays null
        /// and nothing renders.
        /// </summary>
        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            this.SetValidEventColumns(caseView);
            this.SetValidActivityNames(caseView);
            this.SetValidEventSelectionTypes();
            this.FilterList = new SuperFilterList();
            this.Validator = new CaseRepresentativeAttributeValidator();
            // The as cast yields null when the wrapper holds no operator or one of another type,
            // and a default operator is created in its place.
            this.Operator = this.DatasetOperatorEditorWrapper.Operator as CaseRepresentativeAttribute;
            if (this.Operator == null)
            {
                this.Operator = new CaseRepresentativeAttribute();
            }
            // Restores the operator's saved filter settings into the new SuperFilterList so the
            // filter component shows them on first render.
            if (this.Operator.FilterList != null)
            {
                this.FilterList.LoadSettingsFromText(this.Operator.FilterListSettings);
            }
        }

        /// <summary>
        /// Messages are rebuilt from scratch on every call, so earlier failures do not linger; the
        /// parent is told the input is valid exactly when no rule failed.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new List<string>();
                ValidationResult validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }
                NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }

        /// <summary>
        /// Only columns not flagged Hidden are offered; for example, columns A, B (hidden) and C
        /// give the options A and C.
        /// </summary>
        private void SetValidEventColumns(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var superColumns = caseView.Log.EventTable.ColumnList;
                if (superColumns != null)
                {
                    this.ValidEventColumns = superColumns.Where(c => !c.Hidden).Select(c => c.ColumnName).ToList();
                }
            }
        }
        private void SetValidActivityNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var activities = caseView.GetAllActivities(false);
                // ToList copies the activities into a new list that the activity selector iterates
                // on each render.
                this.ValidActivityNames = activities.ToList();
            }
        }
        private void SetValidEventSelectionTypes()
        {
            // Lists every member of the enum, ordered by underlying value, so the selection list
            // offers all of them.
            this.ValidEventSelectionTypes = Enum.GetValues(typeof(EventSelectionType)).Cast<EventSelectionType>().ToList();
        }

        /// <summary>
        /// Every change handler calls this before AutoGenerateTitle, so the wrapper holds both the
        /// current operator object and its serialized settings string by the time the title call
        /// runs.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        /// <summary>
        /// The chosen column name is stored as given, without checking it against
        /// ValidEventColumns.
        /// </summary>
        private async Task HandleOnEventColumnNameChanged(string value)
        {
            try
            {
                Operator.EventColumnName = value;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }
        /// <summary>
        /// The whole array from the multi-select replaces the previous activity names.
        /// </summary>
        private async Task HandleOnCaseRepresentativeActivityNamesChanged(string[] values)
        {
            try
            {
                Operator.CaseRepresentativeActivityNames = values;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }
        private async Task HandleOnEventSelectionChanged(string value)
        {
            try
            {
                // A string that is neither a member name nor a number of the enum, such as the
                // empty string, leaves the stored selection untouched and skips saving and the
                // title call.
                if (Enum.TryParse(value, out EventSelectionType selection))
                {
                    Operator.CaseRepresentativeEventSelection = selection;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }
        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A null event or null value is ignored; any other value is stored through its
                // string form.
                if (args != null && args.Value != null)
                {
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }
        private async Task HandleOnSelectLatestEventIfSpecificsAreNullChanged(ChangeEventArgs args)
        {
            try
            {
                // The value is cast directly to bool; any other type throws, and the catch block
                // passes the error to RaiseException before anything is saved.
                if (args != null)
                {
                    Operator.SelectLatestEventIfSpecificsAreNull = (bool)args.Value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }
        private async Task HandleOnDerivedAttributeChanged(ChangeEventArgs args)
        {
            try
            {
                // Same handling as the latest-event checkbox: a missing event is ignored and a
                // non-bool value throws into the catch block.
                if (args != null)
                {
                    Operator.DerivedAttribute = (bool)args.Value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }

        /// <summary>
        /// The new list is stored both here, so the next render passes it back to SuperFilter, and
        /// on the operator, so SaveOperator hands the updated filters to the wrapper.
        /// </summary>
        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }

        /// <summary>
        /// The integer arguments are Blazor sequence numbers. Each must stay fixed for its source
        /// position so the renderer can diff successive renders. Loop bodies reuse the same numbers
        /// for every item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is drawn until initialization has produced an operator.
            if (this.Operator == null)
            {
                return;
            }

            builder.OpenComponent<BlockViews.CommonViews.Filter.SuperFilter>(0);
            builder.AddComponentParameter(1, "Filters", this.FilterList);
            builder.AddComponentParameter(2, "CaseView", this.DatasetOperatorEditorWrapper.CaseView);
            builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddMarkupContent(5, "<label for=\"newAttributeName\">New Attribute Name:</label>\r\n        ");
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "text");
            builder.AddAttribute(8, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(9, "id", "newAttributeName");
            // The text box shows the stored name, and changes are committed on the change event
            // rather than on every keystroke.
            builder.AddAttribute(10, "value", this.Operator.NewAttributeName);
            builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            // Each selector section appears only when its option list was filled during
            // initialization.
            if (this.ValidEventColumns != null)
            {
                builder.OpenElement(12, "div");
                builder.AddMarkupContent(13, "<span>Event Column Name</span>\r\n            ");
                builder.OpenComponent<SuperSelect<string>>(14);
                builder.AddComponentParameter(15, "Value", this.Operator.EventColumnName);
                builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnEventColumnNameChanged));
                // The option elements are passed as the select's child content, and each option's
                // text is a column name.
                builder.AddAttribute(17, "ChildContent", new RenderFragment(optionsBuilder =>
                {
                    foreach (string columnName in this.ValidEventColumns)
                    {
                        optionsBuilder.OpenElement(18, "option");
                        optionsBuilder.AddContent(19, columnName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (this.ValidActivityNames != null)
            {
                builder.OpenElement(20, "div");
                builder.AddMarkupContent(21, "<span>Case Representative Activity Names</span>\r\n            ");
                // Bound to a string array, so the handler receives every selected activity at
                // once.
                builder.OpenComponent<SuperMultiSelect<string[]>>(22);
                builder.AddComponentParameter(23, "Values", this.Operator.CaseRepresentativeActivityNames);
                builder.AddComponentParameter(24, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnCaseRepresentativeActivityNamesChanged));
                builder.AddAttribute(25, "ChildContent", new RenderFragment(optionsBuilder =>
                {
                    foreach (string activityName in this.ValidActivityNames)
                    {
                        optionsBuilder.OpenElement(26, "option");
                        optionsBuilder.AddContent(27, activityName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (this.ValidEventSelectionTypes != null)
            {
                builder.OpenElement(28, "div");
                builder.AddMarkupContent(29, "<span>Case Representative Event Selection</span>\r\n            ");
                builder.OpenComponent<SuperSelect<string>>(30);
                // Because the list holds every enum member, only a value outside the defined
                // members, such as one cast from an unlisted number, shows as an empty selection.
                builder.AddComponentParameter(31, "Value", this.ValidEventSelectionTypes.Contains(this.Operator.CaseRepresentativeEventSelection) ? this.Operator.CaseRepresentativeEventSelection.ToString() : "");
                builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnEventSelectionChanged));
                builder.AddAttribute(33, "ChildContent", new RenderFragment(optionsBuilder =>
                {
                    foreach (EventSelectionType selectionType in this.ValidEventSelectionTypes)
                    {
                        optionsBuilder.OpenElement(34, "option");
                        // The option text comes from the enum value's string form, which is the
                        // member name that Enum.TryParse in the handler accepts.
                        optionsBuilder.AddContent(35, selectionType);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The checkbox's checked and value attributes both mirror the operator's flag, and a
            // change goes through HandleOnSelectLatestEventIfSpecificsAreNullChanged.
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "form-check tw-mb-4");
            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "type", "checkbox");
            builder.AddAttribute(40, "class", "form-check-input");
            builder.AddAttribute(41, "id", "selectLatestEventIfSpecificsAreNull");
            builder.AddAttribute(42, "checked", this.Operator.SelectLatestEventIfSpecificsAreNull);
            builder.AddAttribute(43, "value", this.Operator.SelectLatestEventIfSpecificsAreNull);
            builder.AddAttribute(44, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnSelectLatestEventIfSpecificsAreNullChanged));
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n        ");
            builder.AddMarkupContent(46, "<label class=\"form-check-label\" for=\"selectLatestEventIfSpecificsAreNull\">Select Latest Event If Specifics Are Null</label>");
            builder.CloseElement();
        }
    }
}
