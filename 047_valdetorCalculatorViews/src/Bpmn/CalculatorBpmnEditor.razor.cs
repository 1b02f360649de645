/*
 * Edits the settings of a BPMN calculator block and reports the result to the editor wrapper. On
 * initialization, SetDefaultValues builds a fresh calculator that is horizontal by default. In
 * Edit mode it copies the stored calculator's settings into that calculator and then validates.
 * Validation calls NotifyParent. On success, a new block wrapping the calculator and the selected
 * algorithm goes to SetValidBlock. On failure, the error messages are aggregated instead. The
 * algorithm dropdown only updates SelectedDiscoveryAlgorithm, which reaches the calculator the
 * next time NotifyParent(true) runs.
 */
#nullable enable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Discovery.Bpmn;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.Model.Super;
using FluentValidation;

namespace valdetor.CalculatorViews.Bpmn;

public partial class CalculatorBpmnEditor : ValdetorEditorBase
{
    public List<BPMNDiagramOrientation> ValidOrientations { get; private set; } = new();

    /// <summary>
    /// New blocks start with InductiveMinerV2; in Edit mode this is replaced by the stored
    /// calculator's algorithm.
    /// </summary>
    private DiscoveryAlgorithmEnum SelectedDiscoveryAlgorithm { get; set; } = DiscoveryAlgorithmEnum.InductiveMinerV2;

    public List<DiscoveryAlgorithmEnum> ValidDiscoveryAlgorithms { get; set; } = Enum.GetValues<DiscoveryAlgorithmEnum>().ToList();
    public CalculatorBpmn? Calculator { get; private set; }

    public CalculatorBpmnValidator Validator { get; set; } = null!;

    protected override void OnInitialized()
    {
        try
        {
            SetDefaultValues(EditorWrapper.CaseView);
        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    public override Dictionary<string, object?>? GetParameters(BaseBlock block)
    {
        return null;
    }

    public override Task AutoGenerateTitle()
    {
        return Task.CompletedTask;
    }

    protected override void NotifyParent(bool success)
    {
        try
        {
            if (success)
            {
                // The orientation stays as SetDefaultValues set it: horizontal for a new block,
                // the stored one when editing.
                Calculator ??= new CalculatorBpmn();
                // The algorithm comes from the dropdown-backed property rather than Calculator's
                // own field, so the latest selection wins.
                Calculator.DiscoveryAlgorithm = SelectedDiscoveryAlgorithm;
                // Each successful notification wraps the same Calculator instance in a new block.
                var newBlock = new CalculatorBlock() { Calculator = Calculator };
                EditorWrapper.SetValidBlock(newBlock);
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

    protected override void SetDefaultValues(SuperCaseView? caseView)
    {
        ValidOrientations = Enum.GetValues<BPMNDiagramOrientation>().ToList();

        // A fresh instance means editing never changes the existing block's calculator; only its
        // field values are copied across.
        Calculator = new CalculatorBpmn();
        Calculator.IsDiagramHorizontal = true;

        if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
        {
            var currentBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
            // Edit mode requires a CalculatorBlock holding a CalculatorBpmn, otherwise this
            // throws. OnInitialized catches it, and validation is then skipped.
            ArgumentNullException.ThrowIfNull(currentBlock, nameof(currentBlock));

            var currentCalculator = currentBlock.Calculator as CalculatorBpmn;
            ArgumentNullException.ThrowIfNull(currentCalculator, nameof(currentCalculator));

            Calculator.BorderLabel = currentCalculator.BorderLabel;
            Calculator.Eta = currentCalculator.Eta;
            Calculator.Ebsilon = currentCalculator.Ebsilon;
            Calculator.IsDiagramHorizontal = currentCalculator.IsDiagramHorizontal;
            Calculator.DiscoveryAlgorithm = currentCalculator.DiscoveryAlgorithm;
            SelectedDiscoveryAlgorithm = currentCalculator.DiscoveryAlgorithm;


            // Re-renders so the inputs show the copied values.
            this.StateHasChanged();
        }

        // Runs in both modes, so the parent receives either a valid block or errors straight after
        // initialization.
        ValidateInputSettings();
    }

    public override void ValidateInputSettings()
    {
        try
        {
            // The validator is created only once and reused on later calls.
            Validator ??= new CalculatorBpmnValidator();
            if (Calculator != null)
            {
                var validationResult = Validator.Validate(Calculator);
                // Replaces any earlier messages, so stale errors don't carry over.
                ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();

                if (ValidationErrorMessages.Any())
                {
                    NotifyParent(false);
                }
                else
                {
                    NotifyParent(true);
                }
            }

        }
        catch (Exception e)
        {
            RaiseException(e);
        }
    }

    private void HandleOnCopilotStatusChanged(DiscoveryAlgorithmEnum selectedAlgo)
    {
        // An undefined value, such as an out-of-range integer cast to the enum, falls back to
        // InductiveMinerV2.
        if (!Enum.IsDefined(typeof(DiscoveryAlgorithmEnum), selectedAlgo))
        {
            selectedAlgo = DiscoveryAlgorithmEnum.InductiveMinerV2;
        }
        SelectedDiscoveryAlgorithm = selectedAlgo;
    }
}
