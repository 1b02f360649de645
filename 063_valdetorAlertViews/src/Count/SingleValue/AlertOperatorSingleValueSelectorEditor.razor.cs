/*
 * Blazor editor for an alert driven by a single value shown on the notebook's dashboard: the user
 * picks a source dashboard block, a comparison method and a numeric threshold, and sets an alert
 * score with a slider. SetDefaultValues, run from OnInitialized, creates a fresh operator and
 * collects the dashboard blocks whose selector is exactly one of two single-value selector types.
 * It then either starts at score 50 or copies the settings of the alert being edited.
 * BuildRenderTree binds its controls to that operator and score, or shows only a notice when no
 * suitable block exists. ValidateInputSettings checks that a block is available and chosen, then
 * NotifyParent either gives EditorWrapper a new AlertBlock or passes on the error messages.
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

namespace valdetor.AlertViews.Count.SingleValue;

public class AlertOperatorSingleValueSelectorEditor : ValdetorEditorBase
{
    /// <summary>
    /// A new instance is created in every SetDefaultValues call, and in edit mode the stored
    /// operator's fields are copied in, so the edited block's own operator is not changed here.
    /// </summary>
    public AlertOperatorSingleValueSelector OperatorSingleValue { get; private set; }

    /// <summary>
    /// Starts empty and stays empty if the notebook or its block list is null; an empty list hides
    /// the whole form and fails validation.
    /// </summary>
    public IEnumerable<DashboardBlock> DashboardBlocks { get; private set; } = Array.Empty<DashboardBlock>();

    /// <summary>
    /// Filled in SetDefaultValues from AlertOperatorCaseCount.GetValidCompareMethods; one option is
    /// rendered per entry.
    /// </summary>
    public Filter.CompareMethodEnum[] AllCompareMethods { get; set; } = Array.Empty<Filter.CompareMethodEnum>();

    public AlertOperatorSingleValueValidator AlertValidator { get; private set; }

    /// <summary>
    /// Double to match the slider; NotifyParent truncates it to int, so 64.7 is stored as 64.
    /// </summary>
    private double ImportanceScore { get; set; }

    protected override void OnInitialized()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(EditorWrapper);
            if (EditorWrapper.CaseView == null)
            {
                throw new InvalidOperationException("CaseView is required");
            }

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

    private void SetValidDashboardBlocks()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(EditorWrapper);
            if (EditorWrapper.Notebook != null)
            {
                // Matches the exact runtime type through GetType(), so subclasses of either
                // selector type are left out, as are blocks with no DataSelector.
                var validBlocks = EditorWrapper.Notebook.DashboardBlocks?
                    .Where(x => x.DataSelector?.GetType() == typeof(Engine.Blocks.Selectors.SelectorSingleValue) ||
                                x.DataSelector?.GetType() == typeof(Engine.Blocks.Selectors.SelectorSingleValueFromLabel));
                if (validBlocks != null)
                {
                    // ToList runs the filter once, so the later Any() calls and render loops don't
                    // run it again; if the notebook has no block list, the earlier array stays.
                    DashboardBlocks = validBlocks.ToList();
                }
            }
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    private void CompareTypeChanged(ChangeEventArgs args)
    {
        try
        {
            // The blank option's empty value fails to parse, as does text that names no member;
            // either way CompareMethod falls back to the enum's default (zero) value.
            var isSuccess = Enum.TryParse(typeof(Filter.CompareMethodEnum), args.Value?.ToString(), out var result);
            if (OperatorSingleValue != null)
            {
                OperatorSingleValue.CompareMethod = isSuccess && result != null ? (Filter.CompareMethodEnum)result : default;
            }
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    /// <summary>
    /// Choosing the blank option gives an empty string that fails Guid.TryParse and stores
    /// Guid.Empty, which ValidateInputSettings then rejects.
    /// </summary>
    private void TargetBlockChanged(ChangeEventArgs args)
    {
        if (OperatorSingleValue != null)
        {
            if (Guid.TryParse(args.Value?.ToString(), out var newGuid))
            {
                OperatorSingleValue.SelectorBlockId = newGuid;
            }
            else
            {
                OperatorSingleValue.SelectorBlockId = Guid.Empty;
            }
        }
    }

    /// <inheritdoc />
    protected override void SetDefaultValues(SuperCaseView caseView)
    {
        AllCompareMethods = AlertOperatorCaseCount.GetValidCompareMethods();
        OperatorSingleValue = new AlertOperatorSingleValueSelector();
        AlertValidator = new AlertOperatorSingleValueValidator();
        ArgumentNullException.ThrowIfNull(EditorWrapper);
        // The dashboard blocks are collected before the state switch, so the list is already in
        // place even if the edit path below throws.
        SetValidDashboardBlocks();
        switch (EditorWrapper.SettingsViewState)
        {
            case ESettingsViewState.Add:
                ImportanceScore = 50;
                break;
            case ESettingsViewState.Edit:
                // Edit mode needs the existing block to be an AlertBlock holding an
                // AlertOperatorSingleValueSelector; anything else throws ArgumentNullException,
                // which OnInitialized catches and passes to RaiseException.
                var currentBlock = EditorWrapper.ExistingBlock as AlertBlock;
                ArgumentNullException.ThrowIfNull(currentBlock, nameof(currentBlock));
                var currentAlert = currentBlock.AlertOperator as AlertOperatorSingleValueSelector;
                ArgumentNullException.ThrowIfNull(currentAlert, nameof(currentAlert));
                OperatorSingleValue.CompareMethod = currentAlert.CompareMethod;
                OperatorSingleValue.Threshold = currentAlert.Threshold;
                // The stored block id carries over, so validation passes without picking the block
                // again, unless that id is Guid.Empty.
                OperatorSingleValue.SelectorBlockId = currentAlert.SelectorBlockId;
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
                var alertBlock = new AlertBlock
                {
                    AlertOperator = OperatorSingleValue,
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
            // hasErrors starts true and each failed check sets it to false; it is passed to
            // NotifyParent as the success flag, so true means every check passed.
            var hasErrors = true;
            // Cleared first so messages from an earlier attempt don't pile up.
            ValidationErrorMessages.Clear();

            if (!DashboardBlocks.Any())
            {
                hasErrors = false;
                ValidationErrorMessages.Add("A valid dashboard block is required.");
            }

            // This also catches the blank option; if OperatorSingleValue is null, the lifted
            // comparison of a null Guid? with Guid.Empty is false, so this check passes.
            if (OperatorSingleValue?.SelectorBlockId == Guid.Empty)
            {
                hasErrors = false;
                ValidationErrorMessages.Add("A valid blockId is required.");
            }

            // On failure ValidationErrorMessages holds one message per failed check, for example
            // two when no blocks exist and none is selected.
            NotifyParent(hasErrors);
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
        // Without a suitable block only a notice is rendered and the method returns, so neither
        // select, the input nor the slider appear.
        if (!DashboardBlocks.Any())
        {
            builder.AddMarkupContent(0, "<div class=\"tw-text-lg tw-text-headertext\">No valid blocks found.<br> Ensure a single value dashboard value is added to the analysis dashboard to set a trigger for alert.</div>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "tw-flex tw-space-x-2 tw-items-center form-group tw-flex-wrap tw-space-y-4");
        builder.AddMarkupContent(3, "<div class=\"tw-text-lg tw-flex-shrink-0\">Trigger alert for</div>");

        builder.OpenElement(4, "select");
        builder.AddAttribute(5, "id", "compareType");
        // Option values are each block's BlockId; TargetBlockChanged parses the chosen one back
        // into SelectorBlockId.
        builder.AddAttribute(6, "value", OperatorSingleValue?.SelectorBlockId);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TargetBlockChanged));
        builder.AddAttribute(8, "class", "tw-rounded-lg tw-border tw-min-w-[150px] tw-py-2 tw-px-3 tw-text-md tw-font-Poppins");
        builder.OpenElement(9, "option");
        builder.AddAttribute(10, "value", string.Empty);
        builder.AddContent(11, string.Empty);
        builder.CloseElement();
        // Sequence numbers 12 to 14 repeat on each pass, as Blazor's diffing expects for loop
        // bodies.
        foreach (var dashboardBlock in DashboardBlocks)
        {
            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value", dashboardBlock.BlockId);
            builder.AddContent(14, dashboardBlock.Title);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(15, "<div class=\"tw-text-lg tw-flex-shrink-0\">when value</div>");

        builder.OpenElement(16, "select");
        builder.AddAttribute(17, "id", "compareType");
        builder.AddAttribute(18, "value", OperatorSingleValue?.CompareMethod);
        builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CompareTypeChanged));
        builder.AddAttribute(20, "class", "tw-rounded-lg tw-border tw-w-min tw-py-2 tw-px-3 tw-text-md tw-font-Poppins");
        builder.OpenElement(21, "option");
        builder.AddAttribute(22, "value", string.Empty);
        builder.AddContent(23, string.Empty);
        builder.CloseElement();
        foreach (var compareMethod in AllCompareMethods)
        {
            builder.OpenElement(24, "option");
            builder.AddAttribute(25, "value", compareMethod);
            builder.AddContent(26, compareMethod.GetDisplayName());
            builder.CloseElement();
        }
        builder.CloseElement();

        // The input is only rendered once an operator exists, since its binder writes straight
        // into it.
        if (OperatorSingleValue != null)
        {
            builder.OpenElement(27, "input");
            builder.AddAttribute(28, "type", "text");
            builder.AddAttribute(29, "class", "tw-rounded-lg tw-border tw-flex-1 tw-py-2 tw-px-3 tw-text-md tw-font-Poppins");
            builder.AddAttribute(30, "id", "caseCountThreshold");
            builder.AddAttribute(31, "placeholder", "Enter Threshold");
            builder.AddAttribute(32, "value", BindConverter.FormatValue(OperatorSingleValue.Threshold));
            // The binder converts the typed text to double before assigning Threshold;
            // SetUpdatesAttributeName keeps the shown value in step with the bound field.
            builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => OperatorSingleValue.Threshold = value, OperatorSingleValue.Threshold));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "tw-flex tw-py-4");
        // Slider changes come back through HandleOnAlertSliderChanged into ImportanceScore, which
        // the next render passes back in as Value.
        builder.OpenComponent<AlertsSlider>(36);
        builder.AddComponentParameter(37, "Title", "Alert Score");
        builder.AddComponentParameter(38, "Value", ImportanceScore);
        builder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<double>(this, HandleOnAlertSliderChanged));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
