/*
 * Blazor editor for a case-count alert: the user picks a comparison method, enters an integer
 * threshold and sets an alert score with a slider, and the result goes to EditorWrapper as a new
 * AlertBlock. OnInitialized checks the wrapper and its CaseView, then calls SetDefaultValues. That
 * method builds a fresh operator and either starts a new alert at score 50 or copies the settings
 * of the block being edited. BuildRenderTree binds the select, the text input and the slider to
 * that operator and the private score, and the change handlers write back into them.
 * ValidateInputSettings goes straight to NotifyParent, which builds the block from whatever state
 * the handlers left.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.AlertOperators;
using valdetor.Engine.FilterAndCalculator;
using Filter = valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;

namespace valdetor.AlertViews.Count.CaseCount;

/// <summary>
/// Represents the editor logic for configuring alerts based on the case count criteria, including thresholds and an importance score.
/// </summary>
/// <remarks>The AlertOperatorCaseCountEditor class provides properties and methods to manage alert settings tied
/// to case count metrics. It allows users to define threshold values and compare types. This class also handles the initialization of default
/// values based on the current editor state.</remarks>
public class AlertOperatorCaseCountEditor : ValdetorEditorBase
{
    /// <summary>
    /// Gets an array of the compare methods that can be selected for the alert.
    /// </summary>
    /// <remarks>This array is empty until the default values are set.</remarks>
    public Filter.CompareMethodEnum[] AllCompareMethods { get; set; } = Array.Empty<Filter.CompareMethodEnum>();

    /// <summary>
    /// Gets the alert operator used to compare the current case count against a specified threshold.
    /// </summary>
    public AlertOperatorCaseCount OperatorCaseCount { get; private set; }

    /// <summary>
    /// Gets the validator for alert operator case count settings.
    /// </summary>
    public AlertOperatorCaseCountValidator AlertValidator { get; private set; }

    /// <summary>
    /// Kept as a double to match the slider; NotifyParent truncates it to int, so 72.9 is stored as
    /// 72.
    /// </summary>
    private double ImportanceScore { get; set; }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Any failure here, including a missing CaseView, is handed to RaiseException instead of
        // leaving the lifecycle method.
        try
        {
            ArgumentNullException.ThrowIfNull(EditorWrapper);
            if (EditorWrapper.CaseView == null)
            {
                throw new InvalidOperationException("CaseView is required");
            }

            // SetDefaultValues does not read the caseView argument; the check above only makes
            // sure the wrapper is fully set up.
            SetDefaultValues(EditorWrapper.CaseView);
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    /// <inheritdoc />
    public override Task AutoGenerateTitle()
    {
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Dictionary<string, object?> GetParameters(BaseBlock block)
    {
        return new Dictionary<string, object?>();
    }

    private void CompareTypeChanged(ChangeEventArgs args)
    {
        try
        {
            // The blank option's empty value fails to parse, as does text that names no member; in
            // both cases CompareMethod falls back to the enum's default (zero) value.
            var isSuccess = Enum.TryParse(typeof(Filter.CompareMethodEnum), args.Value?.ToString(), out var result);
            // OperatorCaseCount stays null if SetDefaultValues threw before creating it.
            if (OperatorCaseCount != null)
            {
                OperatorCaseCount.CompareMethod = isSuccess && result != null ? (Filter.CompareMethodEnum)result : default;
            }
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    /// <inheritdoc />
    protected override void SetDefaultValues(SuperCaseView caseView)
    {
        ArgumentNullException.ThrowIfNull(EditorWrapper);
        AllCompareMethods = AlertOperatorCaseCount.GetValidCompareMethods();
        OperatorCaseCount = new AlertOperatorCaseCount();
        AlertValidator = new AlertOperatorCaseCountValidator();
        // Only Add and Edit set the score; any other state leaves ImportanceScore as it was.
        switch (EditorWrapper.SettingsViewState)
        {
            case ESettingsViewState.Add:
                ImportanceScore = 50;
                break;
            case ESettingsViewState.Edit:
                // Edit mode needs the existing block to be an AlertBlock holding an
                // AlertOperatorCaseCount; anything else throws ArgumentNullException, which
                // OnInitialized catches and passes to RaiseException.
                var currentBlock = EditorWrapper.ExistingBlock as AlertBlock;
                ArgumentNullException.ThrowIfNull(currentBlock, nameof(currentBlock));
                var currentAlert = currentBlock.AlertOperator as AlertOperatorCaseCount;
                ArgumentNullException.ThrowIfNull(currentAlert, nameof(currentAlert));
                OperatorCaseCount.CompareMethod = currentAlert.CompareMethod;
                OperatorCaseCount.CaseCountThreshold = currentAlert.CaseCountThreshold;
                // A missing stored default gives a score of 0, not the 50 used for new alerts.
                ImportanceScore = currentBlock.ImportanceScoreDefault ?? default;
                break;
        }
    }

    /// <inheritdoc />
    protected override void NotifyParent(bool success)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(EditorWrapper);
            // success chooses between publishing a complete AlertBlock and forwarding
            // ValidationErrorMessages to the wrapper.
            if (success)
            {
                // Both score fields get the same truncated value.
                var alertBlock = new AlertBlock
                {
                    AlertOperator = OperatorCaseCount,
                    ImportanceScore = (int)ImportanceScore,
                    ImportanceScoreDefault = (int)ImportanceScore,
                };
                EditorWrapper.SetValidBlock(alertBlock);
            }
            else
            {
                EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
            }
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    /// <inheritdoc />
    public override void ValidateInputSettings()
    {
        try
        {
            // No checks run for this operator, so every call reports success and publishes the
            // block as currently edited.
            NotifyParent(true);
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    private void HandleOnAlertSliderChanged(double args)
    {
        try
        {
            ImportanceScore = args;
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-space-x-2 tw-items-center form-group tw-flex-wrap tw-space-y-4");
        builder.AddMarkupContent(2, "<div class=\"tw-text-lg tw-flex-shrink-0\">Trigger alert when case count</div>");

        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "id", "compareType");
        // The current enum member is the select's value, so an alert being edited opens with its
        // stored method selected.
        builder.AddAttribute(5, "value", OperatorCaseCount?.CompareMethod);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CompareTypeChanged));
        builder.AddAttribute(7, "class", "tw-rounded-lg tw-border tw-w-min tw-py-2 tw-px-3 tw-text-md tw-font-Poppins");
        builder.OpenElement(8, "option");
        // The empty first option lets the select show no choice; picking it resets CompareMethod
        // to the default through CompareTypeChanged.
        builder.AddAttribute(9, "value", string.Empty);
        builder.AddContent(10, string.Empty);
        builder.CloseElement();
        // Sequence numbers 11 to 13 repeat on each pass, as Blazor's diffing expects for loop
        // bodies.
        foreach (var compareMethod in AllCompareMethods)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", compareMethod);
            builder.AddContent(13, compareMethod.GetDisplayName());
            builder.CloseElement();
        }
        builder.CloseElement();

        // The input is only rendered once an operator exists, since its binder writes straight
        // into it.
        if (OperatorCaseCount != null)
        {
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "type", "text");
            builder.AddAttribute(16, "class", "tw-rounded-lg tw-border tw-flex-1 tw-py-2 tw-px-3 tw-text-md tw-font-Poppins");
            builder.AddAttribute(17, "id", "caseCountThreshold");
            builder.AddAttribute(18, "placeholder", "Enter Threshold");
            builder.AddAttribute(19, "value", BindConverter.FormatValue(OperatorCaseCount.CaseCountThreshold));
            // CreateBinder converts the typed text to int before assigning CaseCountThreshold;
            // SetUpdatesAttributeName tells the renderer this handler updates value, so the shown
            // text follows the bound field.
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => OperatorCaseCount.CaseCountThreshold = value, OperatorCaseCount.CaseCountThreshold));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "tw-flex tw-py-4");
        // Slider changes come back through HandleOnAlertSliderChanged into ImportanceScore, which
        // the next render passes back in as Value.
        builder.OpenComponent<AlertsSlider>(23);
        builder.AddComponentParameter(24, "Title", "Alert Score");
        builder.AddComponentParameter(25, "Value", ImportanceScore);
        builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<double>(this, HandleOnAlertSliderChanged));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
