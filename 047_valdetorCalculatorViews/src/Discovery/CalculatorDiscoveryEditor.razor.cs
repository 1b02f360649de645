/*
 * Editor component that builds a process-discovery calculator block from the chosen algorithm and
 * output format. On initialization, SetDefaultValues creates a fresh calculator, copying settings
 * from the existing block in edit mode. It then calls ValidateInputSettings, which clears the
 * errors and calls NotifyParent(true) to hand a new CalculatorBlock to EditorWrapper. Each
 * algorithm or format change updates the selection and the calculator, then revalidates, so the
 * wrapper receives an updated block after every edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.FilterAndCalculator.Calculator.Discovery;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.Discovery;

public partial class CalculatorDiscoveryEditor : ValdetorEditorBase
{
    /// <summary>
    /// Setup failures, such as an edit-mode block of the wrong type, go to RaiseException instead
    /// of escaping the component lifecycle.
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            SetDefaultValues(EditorWrapper.CaseView);
        }
        catch (System.Exception exception)
        {
            RaiseException(exception);
        }
    }

    // Required by ValdetorEditorBase - not used for our editor (no parameters)
    public override Dictionary<string, object> GetParameters(BaseBlock block)
    {
        return null;
    }

    // Required by ValdetorEditorBase - no auto-title for our editor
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
                // The existing instance is reused so that values copied in SetDefaultValues, such
                // as Epsilon and Eta, survive. The selected algorithm and format always overwrite
                // the calculator's own values, and each call wraps it in a new CalculatorBlock.
                Calculator ??= new CalculatorProcessDiscovery();
                Calculator.Algorithm = SelectedAlgorithm;
                Calculator.OutputFormat = SelectedOutputFormat;

                var calculatorBlock = new CalculatorBlock
                {
                    Calculator = Calculator
                };

                EditorWrapper.SetValidBlock(calculatorBlock);
            }
            else
            {
                // On failure no block is set; the collected messages go to the wrapper instead.
                EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
            }
        }
        catch (System.Exception exception)
        {
            RaiseException(exception);
        }
    }

    protected override void SetDefaultValues(SuperCaseView caseView)
    {
        // The previous calculator is always replaced; horizontal layout is the default for new
        // blocks and is overwritten in edit mode.
        Calculator = new CalculatorProcessDiscovery();
        Calculator.IsDiagramHorizontal = true;

        if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
        {
            var currentBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
            // Edit mode requires a CalculatorBlock holding a CalculatorProcessDiscovery; otherwise
            // this throws, and OnInitialized catches it.
            ArgumentNullException.ThrowIfNull(currentBlock, nameof(currentBlock));

            var currentCalculator = currentBlock.Calculator as CalculatorProcessDiscovery;
            ArgumentNullException.ThrowIfNull(currentCalculator, nameof(currentCalculator));

            // Copy values from existing calculator
            Calculator.Algorithm = currentCalculator.Algorithm;
            Calculator.OutputFormat = currentCalculator.OutputFormat;
            Calculator.Epsilon = currentCalculator.Epsilon;
            Calculator.Eta = currentCalculator.Eta;
            Calculator.BorderLabel = currentCalculator.BorderLabel;
            Calculator.DependencyThreshold = currentCalculator.DependencyThreshold;
            Calculator.IsDiagramHorizontal = currentCalculator.IsDiagramHorizontal;

            // Update UI state
            SelectedAlgorithm = currentCalculator.Algorithm;
            SelectedOutputFormat = currentCalculator.OutputFormat;
            StateHasChanged();
        }

        // This runs in both new and edit modes, so the wrapper holds a block right after
        // initialization.
        ValidateInputSettings();
    }

    public override void ValidateInputSettings()
    {
        try
        {
            // A new list on each run keeps messages from earlier runs from accumulating.
            ValidationErrorMessages = new List<string>();

            // No validation needed - all values are enum-based with sensible defaults
            NotifyParent(true);
        }
        catch (System.Exception exception)
        {
            RaiseException(exception);
        }
    }

    private void HandleAlgorithmChanged(DiscoveryAlgorithmEnum selectedAlgo)
    {
        SelectedAlgorithm = selectedAlgo;
        // If Calculator is null, NotifyParent still creates it and applies SelectedAlgorithm.
        if (Calculator != null)
        {
            Calculator.Algorithm = selectedAlgo;
        }
        ValidateInputSettings();
    }

    private void HandleOutputFormatChanged(DiscoveryOutputFormat selectedFormat)
    {
        SelectedOutputFormat = selectedFormat;
        if (Calculator != null)
        {
            Calculator.OutputFormat = selectedFormat;
        }
        ValidateInputSettings();
    }

    #region Private properties

    private DiscoveryAlgorithmEnum SelectedAlgorithm { get; set; } = DiscoveryAlgorithmEnum.AlphaMiner;

    /// <summary>
    /// Offers every defined value of the enum.
    /// </summary>
    public List<DiscoveryAlgorithmEnum> ValidAlgorithms { get; set; } = System.Enum.GetValues<DiscoveryAlgorithmEnum>().ToList();

    public List<DiscoveryOutputFormat> ValidOutputFormats { get; set; } = System.Enum.GetValues<DiscoveryOutputFormat>().ToList();

    /// <summary>
    /// Assigned only inside this class; null until SetDefaultValues or NotifyParent creates it.
    /// </summary>
    public CalculatorProcessDiscovery Calculator { get; private set; } = null;
    private DiscoveryOutputFormat SelectedOutputFormat { get; set; } = DiscoveryOutputFormat.BPMN;
    #endregion
}
