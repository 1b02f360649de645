/*
 * Blazor editor for an operator that derives a case duration between a case attribute and activity
 * times. On initialization it loads the allowed attribute names and duration types from the case
 * view. It then takes the wrapper's operator, or a new one when the wrapper holds none of this
 * type. Each UI handler writes one operator property, calls SaveOperator to push the operator and
 * its serialized settings into the shared wrapper, and then regenerates the title.
 * ValidateInputSettings runs the validator and reports the outcome to the parent. Rendering
 * depends on Operator being set, so a failed initialization leaves the editor blank.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Shared;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Types;
using valdetor.Super.Components.Select;
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.SuperMath;

namespace valdetor.DatasetOperatorViews.Case.DurationFromAttributeToActivity;

public class DurationFromCaseAttributeToActivityTimesEditor : ValdetorDatasetOperatorEditorBase
{
    /// <summary>
    /// Edited in place by every handler; stays null until SetDefaultValuesOnInitialized runs, and
    /// BuildRenderTree draws nothing while it is null.
    /// </summary>
    private OperatorDurationFromCaseAttributeToActivityTimes Operator { get; set; } = null!;

    private DurationFromCaseAttributeToActivityTimesValidator Validator {get;set;} = null!;

    /// <summary>
    /// Options for the attribute select, filled once from the case view at initialization and not
    /// refreshed afterwards.
    /// </summary>
    public List<string> ValidAttributeNames { get; set; } = null!;

    public List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; private set; } = null!;

    /// <summary>
    /// Checked state of the working-calendar toggle. The operator's own setting wins; when it is
    /// unset or there is no operator, the log's default applies, and a missing case view or log
    /// gives false. Example: UseWorkingCalendar null and UseWorkingCalendarByDefault true gives
    /// checked.
    /// </summary>
    private bool UseWorkingCalendarEnabled
    {
        get
        {
            return Operator?.UseWorkingCalendar
                   ?? (DatasetOperatorEditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault == true);
        }
    }

    /// <summary>
    /// Acts only when the event value is a bool, as checkbox change events deliver; other values,
    /// or no operator, leave settings untouched. Unlike the other handlers it does not regenerate
    /// the title.
    /// </summary>
    private async Task HandleUseWorkingCalendarChanged(ChangeEventArgs args)
    {
        if (Operator != null)
        {
            if (args.Value is bool enabled)
            {
                Operator.UseWorkingCalendar = enabled ? true : false;
                SaveOperator();
            }
        }
    }

    /// <summary>
    /// If the wrapper has no case view, ThrowIfNull throws and RaiseException reports it. Defaults
    /// are then never set, so Operator stays null and nothing renders.
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(DatasetOperatorEditorWrapper.CaseView, nameof(DatasetOperatorEditorWrapper.CaseView));
            SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
    {
        ValidAttributeNames = OperatorDurationFromCaseAttributeToActivityTimes.GetValidAttributeName(caseView).ToList();

        ValidDurationTypes = OperatorDurationFromCaseAttributeToActivityTimes.GetValidDurationTypes().ToList();

        Validator = new DurationFromCaseAttributeToActivityTimesValidator();

        // The `as` cast gives null for an operator of another type, which is then replaced by a
        // fresh one. The fresh operator reaches the wrapper only on the first SaveOperator call.
        Operator = DatasetOperatorEditorWrapper.Operator as OperatorDurationFromCaseAttributeToActivityTimes;
        if (Operator == null)
        {
            Operator = new OperatorDurationFromCaseAttributeToActivityTimes();
        }
    }

    public override void ValidateInputSettings()
    {
        try
        {
            // A new list on each run keeps messages from an earlier validation from lingering.
            ValidationErrorMessages = new List<string>();

            ArgumentNullException.ThrowIfNull(Validator, nameof(Validator));
            ArgumentNullException.ThrowIfNull(Operator, nameof(Operator));

            ValidationResult validationResult = Validator.Validate(Operator);
            if (!validationResult.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
            }

            // The parent is told the settings are valid only when no failure messages were
            // collected.
            var isValid = !ValidationErrorMessages.Any();

            NotifyParent(isValid);
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    /// <summary>
    /// Keeps the wrapper's operator reference and its serialized settings string in step. Every
    /// property handler calls this after its change and before AutoGenerateTitle, so the title is
    /// built from saved state.
    /// </summary>
    private void SaveOperator()
    {
        DatasetOperatorEditorWrapper.Operator = Operator;
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    }

    private async Task HandleOnAttributeNameChanged(string value)
    {
        try
        {
            Operator.AttributeName = value;
            SaveOperator();
            await AutoGenerateTitle();
        }
        catch (Exception e)
        {
            RaiseException(e);
        }

    }

    private async Task HandleOnActivityNameChanged(string value)
    {
        try
        {
            Operator.ActivityName = value;
            SaveOperator();
            await AutoGenerateTitle();
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    private async Task HandleOnAttributeShouldComeFirstChanged(ChangeEventArgs args)
    {
        try
        {
            if (args != null && args.Value != null)
            {
                // Formatting the value to a string lets both a bool and text such as "True" parse;
                // anything unparsable is ignored and nothing is saved.
                if (bool.TryParse($"{args.Value}", out var result))
                {
                    Operator.AttributeShouldComeFirst = result;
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

    private async Task HandleOnActivityFirstOrLastChanged(string value)
    {
        try
        {
            // An empty value keeps the current first/last choice.
            if (!string.IsNullOrEmpty(value))
            {
                if (Enum.TryParse(value, out FirstOrLastEnum firstOrLast))
                {
                    Operator.ActivityFirstOrLast = firstOrLast;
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
            if (args != null && args.Value != null)
            {
                // Any non-null value is stored as text, including an empty string, which the
                // validator then rejects.
                Operator.NewAttributeName = $"{args.Value}";
                SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    private async Task HandleOnDurationTypeChanged(string value)
    {
        try
        {
            // Text that matches no enum member leaves DurationType unchanged; Enum.TryParse also
            // accepts numeric strings.
            if (Enum.TryParse(value, out TimeSpanDurationTypeEnum result))
            {
                Operator.DurationType = result;
                SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    private async Task HandleOnAllowFractionalPeriodsChanged(ChangeEventArgs args)
    {
        try
        {
            // Null args resets the flag to false.
            if (args != null)
            {
                Operator.AllowFractionalPeriods = (bool)args.Value;
            }
            else
            {
                Operator.AllowFractionalPeriods = false;
            }

            SaveOperator();
            await AutoGenerateTitle();
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    /// <summary>
    /// Renders, in order: a text box for the new attribute, a row with the attribute and
    /// duration-type selects, two checkboxes, and an optional working-calendar block. Sequence
    /// numbers are fixed per position so Blazor's diffing matches elements between renders. Loop
    /// bodies reuse the same numbers on each iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Operator != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-space-x-2");
            __builder.OpenElement(2, "div");
            __builder.AddMarkupContent(3, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n            ");
            __builder.OpenElement(4, "input");
            __builder.AddAttribute(5, "type", "text");
            __builder.AddAttribute(6, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            __builder.AddAttribute(7, "id", "newAttributeName");
            __builder.AddAttribute(8, "value", Operator.NewAttributeName);
            __builder.AddAttribute<ChangeEventArgs>(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "tw-flex tw-space-x-2");

            // Each select is skipped while its option list is null, that is, until initialization
            // has filled it.
            if (this.ValidAttributeNames != null)
            {

                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "form-group tw-w-1/2");
                __builder.AddMarkupContent(14, "<label>Attribute Name</label>\r\n                ");
                __builder.OpenComponent<SuperSelect<string[]>>(15);
                __builder.AddComponentParameter(16, "Value", this.Operator.AttributeName);
                __builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));

                __builder.AddAttribute(18, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    foreach (var validAttributeName in ValidAttributeNames)
                    {
                        __builder2.OpenElement(19, "option");
                        __builder2.AddContent(20, validAttributeName);
                        __builder2.CloseElement();
                    }
                }));

                __builder.CloseComponent();
                __builder.CloseElement();
                
            }

            if (this.ValidDurationTypes != null)
            {
                __builder.OpenElement(21, "div");
                __builder.AddAttribute(22, "class", "form-group tw-w-1/2");
                __builder.AddMarkupContent(23, "<label>Duration Type</label>\r\n                ");
                __builder.OpenComponent<SuperSelect<string[]>>(24);
                // If the current duration type is not among the valid ones, the select shows an
                // empty value rather than one with no matching option.
                __builder.AddComponentParameter(25, "Value", this.ValidDurationTypes.Contains(this.Operator.DurationType) ? this.Operator.DurationType.ToString() : "");
                __builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnDurationTypeChanged));

                __builder.AddAttribute(27, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    foreach (var timeSpanDurationTypeEnum in ValidDurationTypes)
                    {
                        __builder2.OpenElement(28, "option");
                        __builder2.AddContent(29, (object)timeSpanDurationTypeEnum);
                        __builder2.CloseElement();
                    }
                }));
                
                __builder.CloseComponent();
                __builder.CloseElement();

            }

            __builder.CloseElement();
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "form-check tw-mb-2");
            __builder.OpenElement(32, "input");
            __builder.AddAttribute(33, "type", "checkbox");
            __builder.AddAttribute(34, "class", "form-check-input");
            __builder.AddAttribute(35, "id", "attributeShouldComeFirst");
            __builder.AddAttribute(36, "checked", this.Operator.AttributeShouldComeFirst);
            __builder.AddAttribute(37, "value", this.Operator.AttributeShouldComeFirst);
            __builder.AddAttribute<ChangeEventArgs>(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnAttributeShouldComeFirstChanged));
            __builder.CloseElement();
            __builder.AddMarkupContent(39, "\r\n        ");
            __builder.AddMarkupContent(40, "<label class=\"form-check-label\" for=\"attributeShouldComeFirst\">Attribute Should Come First</label>");
            __builder.CloseElement();
            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "form-check");
            __builder.OpenElement(43, "input");
            __builder.AddAttribute(44, "type", "checkbox");
            __builder.AddAttribute(45, "class", "form-check-input");
            __builder.AddAttribute(46, "id", "allowFractionalPeriods");
            __builder.AddAttribute(47, "checked", this.Operator.AllowFractionalPeriods);
            __builder.AddAttribute(48, "value", this.Operator.AllowFractionalPeriods);
            __builder.AddAttribute<ChangeEventArgs>(49, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnAllowFractionalPeriodsChanged));
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n        ");
            __builder.AddMarkupContent(51, "<label class=\"form-check-label\" for=\"allowFractionalPeriods\">Allow FractionalPeriods</label>");
            __builder.CloseElement();

            // Working calendar toggle - show for all duration types when working calendar is available
            if (DatasetOperatorEditorWrapper?.CaseView?.Log?.WorkingCalendar != null)
            {
                __builder.OpenElement(52, "div");
                __builder.AddAttribute(53, "class", "form-group tw-mt-4");
                __builder.AddMarkupContent(54, "<label class=\"tw-text-sm tw-text-muted tw-mb-1\">Duration Calculation Mode</label>\r\n            ");
                __builder.OpenElement(55, "div");
                __builder.AddAttribute(56, "class", "form-check");
                __builder.OpenElement(57, "input");
                __builder.AddAttribute(58, "type", "checkbox");
                __builder.AddAttribute(59, "class", "form-check-input");
                __builder.AddAttribute(60, "id", "useWorkingCalendar");
                // Driven by UseWorkingCalendarEnabled, so while the operator's setting is unset
                // the box shows the log default, yet nothing is saved until the user toggles it.
                __builder.AddAttribute(61, "checked", UseWorkingCalendarEnabled);
                __builder.AddAttribute<ChangeEventArgs>(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleUseWorkingCalendarChanged));
                __builder.CloseElement();
                __builder.AddMarkupContent(63, "\r\n                ");
                __builder.AddMarkupContent(64, "<label class=\"form-check-label\" for=\"useWorkingCalendar\">\r\n                    Use Working Calendar (business hours only)\r\n                </label>");
                __builder.CloseElement();
                __builder.AddMarkupContent(65, "\r\n            ");
                __builder.AddMarkupContent(66, "<small class=\"tw-text-muted\">\r\n                When enabled, durations exclude nights, weekends, and holidays defined in the working calendar.\r\n            </small>");
                __builder.CloseElement();
            }
        }
    }
}
