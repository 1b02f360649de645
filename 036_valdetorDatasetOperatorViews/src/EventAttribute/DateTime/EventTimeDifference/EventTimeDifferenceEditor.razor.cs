/*
 * Edits the settings of an enrichment operator that derives a new attribute from two DateTime
 * columns. On initialization it takes the wrapper's operator, or creates a new one, and collects
 * the eligible column names from the case view's log. The render tree shows a text input for the
 * new attribute name and two selects fed by those names. It also shows a working-calendar checkbox
 * when the log has a calendar. Each handler writes one field to the operator, and SaveOperator
 * copies the operator and its serialized settings back to the wrapper. ValidateInputSettings runs
 * the FluentValidation rules at the end of the file and reports pass or fail to the parent.
 */
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.EventAttribute.DateTime.EventTimeDifference
{
    public class EventTimeDifferenceEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Stays null until SetValidAttributeNames finds columns; while it is null the two
        /// attribute selects are not rendered at all.
        /// </summary>
        private IEnumerable<string> ValidAttributeNames { get; set; }
        /// <summary>
        /// The operator being edited; handlers change it in place, and SaveOperator hands the same
        /// instance to the wrapper.
        /// </summary>
        private Engine.Enrichment.EventTimeDifference Operator { get; set; }
        private EventTimeDifferenceValidator Validator { get; set; }

        /// <summary>
        /// Computed property to determine if working calendar option should be enabled
        /// </summary>
        private bool UseWorkingCalendarEnabled
        {
            // Resolves in order: the operator's own setting when it yields a value, then the log's
            // default, then false. For example, with no operator and a log whose default is true,
            // the checkbox renders checked.
            get => Operator?.UseWorkingCalendar ?? DatasetOperatorEditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;
        }

        /// <summary>
        /// Handles checkbox change for UseWorkingCalendar
        /// </summary>
        private async Task HandleUseWorkingCalendarChanged(ChangeEventArgs args)
        {
            if (Operator != null)
            {
                // Only a bool payload is applied; any other value leaves the operator and the
                // wrapper unchanged. Unlike the name handlers, this one does not regenerate the
                // title.
                if (args.Value is bool value)
                {
                    Operator.UseWorkingCalendar = value ? true : false;
                    SaveOperator();
                }
            }
        }

        protected override void OnInitialized()
        {
            try
            {
                // Setup failures are passed to RaiseException rather than escaping into the
                // component lifecycle.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }

            catch (System.Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void SetDefaultValuesOnInitialized(Engine.Model.Super.SuperCaseView caseView)
        {
            this.SetValidAttributeNames(caseView);

            this.Validator = new EventTimeDifferenceValidator();
            // The `as` cast yields null both when the wrapper holds no operator and when it holds
            // another operator type; both cases get a fresh instance below, so Operator is never
            // null after this method.
            this.Operator = DatasetOperatorEditorWrapper.Operator as Engine.Enrichment.EventTimeDifference;

            if (this.Operator == null)
            {
                this.Operator = new Engine.Enrichment.EventTimeDifference();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on every run, so messages from an earlier validation do not carry
                // over.
                ValidationErrorMessages = new List<string>();
                // Example: with AttributeNameFirst null and the other two names set, the result
                // holds one error, namely the NotNull message for that property.
                ValidationResult result = Validator.Validate(Operator);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }
                // The parent is told the settings are valid only when no message was collected.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (System.Exception exception)
            {
                RaiseException(exception);
            }
        }

        private void SetValidAttributeNames(Engine.Model.Super.SuperCaseView caseView)
        {
            if (caseView != null)
            {
                // A null caseView or a null column list leaves ValidAttributeNames unset, which
                // hides the selects.
                var columns = caseView.Log.GetAllColumns();
                if (columns != null)
                {
                    // Only visible, non-calculated DateTime columns qualify. Calculated
                    // columns are excluded from the choices offered here.
                    this.ValidAttributeNames = columns.Where(c => c.IsCalculated == false && c.Hidden == false && c.DataType == Engine.Model.TypeEnum.DateTime).Select(c => c.ColumnName).ToList();
                }
            }
        }

        /// <summary>
        /// Keeps the wrapper's operator reference and its serialized settings string in step. Each
        /// name handler calls this before the title is regenerated.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNameFirstChanged(string args)
        {
            try
            {
                // The field is set first so that SaveOperator serializes the new name.
                Operator.AttributeNameFirst = args;

                SaveOperator();

                await AutoGenerateTitle();
            }
            catch (System.Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnAttributeNameLastChanged(string args)
        {
            try
            {
                Operator.AttributeNameLast = args;

                SaveOperator();

                await AutoGenerateTitle();
            }
            catch (System.Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            { 
            
                // A null event or value is ignored. Any other value becomes text through
                // interpolation, so a cleared field stores an empty string, which the validator
                // later rejects.
                if (args != null && args.Value != null)
                    {
                    Operator.NewAttributeName = $"{args.Value}";

                    SaveOperator();

                    await AutoGenerateTitle();
                }
            }
            catch (System.Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until initialization has produced an operator.
            if (Operator == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name</label>");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(5, "id", "newAttributeName");
            builder.AddAttribute(6, "value", Operator.NewAttributeName);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            if (ValidAttributeNames != null)
            {
                builder.OpenElement(8, "div");
                builder.AddMarkupContent(9, "<span>Attribute Name First</span>");
                builder.OpenComponent<SuperSelect<string>>(10);
                builder.AddComponentParameter(11, "Value", Operator.AttributeNameFirst);
                builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameFirstChanged));
                // The options come from the same filtered column list for both selects, so first
                // and last offer identical choices.
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (string attributeName in ValidAttributeNames)
                    {
                        optionsBuilder.OpenElement(14, "option");
                        optionsBuilder.AddContent(15, attributeName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(16, "div");
                builder.AddMarkupContent(17, "<span>Attribute Name Last</span>");
                builder.OpenComponent<SuperSelect<string>>(18);
                builder.AddComponentParameter(19, "Value", Operator.AttributeNameLast);
                builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameLastChanged));
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (string attributeName in ValidAttributeNames)
                    {
                        optionsBuilder.OpenElement(22, "option");
                        optionsBuilder.AddContent(23, attributeName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The calendar section appears only when the log has a working calendar; its checked
            // state comes from UseWorkingCalendarEnabled.
            if (DatasetOperatorEditorWrapper?.CaseView?.Log?.WorkingCalendar != null)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "form-group tw-mt-4");
                builder.AddMarkupContent(26, "<label class=\"tw-text-sm tw-text-muted tw-mb-1\">Duration Calculation Mode</label>");

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "form-check");
                builder.OpenElement(29, "input");
                builder.AddAttribute(30, "type", "checkbox");
                builder.AddAttribute(31, "class", "form-check-input");
                builder.AddAttribute(32, "id", "useWorkingCalendar");
                builder.AddAttribute(33, "checked", UseWorkingCalendarEnabled);
                builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleUseWorkingCalendarChanged));
                builder.CloseElement();
                builder.AddMarkupContent(35, "<label class=\"form-check-label\" for=\"useWorkingCalendar\">Use Working Calendar (business hours only)</label>");
                builder.CloseElement();

                builder.AddMarkupContent(36, "<small class=\"tw-text-muted\">When enabled, durations exclude nights, weekends, and holidays defined in the working calendar.</small>");
                builder.CloseElement();
            }
        }
    }

    internal class EventTimeDifferenceValidator : AbstractValidator<Engine.Enrichment.EventTimeDifference>
    {
        public EventTimeDifferenceValidator()
        {
            // CascadeMode.Stop halts at the first failing rule. A null name yields only the
            // NotNull message, while an empty string passes NotNull and fails NotEmpty.
            RuleFor(f => f.AttributeNameFirst).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.AttributeNameLast).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
