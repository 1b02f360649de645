using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DotNet.Extensions;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Process.ProcessFollows
{
  /// <summary>
  /// Editor for configuring the Process Follows Calculator
  /// </summary>
  public partial class CalculatorProcessFollowsEditor : ValdetorEditorBase
  {
    /// <summary>
    /// Use legacy process map
    /// </summary>
    public bool UseLegacyMap { get; set; }

    /// <summary>
    /// Top variant count
    /// </summary>
    public int TopVariantCount { get; set; }

    protected override void OnInitialized()
    {
      try
      {
        SetDefaultValues(EditorWrapper.CaseView);
      }
      catch (Exception ex)
      {
        RaiseException(ex);
      }
    }

    public override Dictionary<string, object> GetParameters(BaseBlock block)
    {
      return null;
    }

    public override Task AutoGenerateTitle()
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// Communicate back to the Editor Wrapper that this dialog is validate or not.
    /// </summary>
    /// <param name="success">Is this dialog considered completed</param>
    protected override void NotifyParent(bool success)
    {
      try
      {
        if (success)
        {
          var processFollows = new CalculatorProcessFollows
          {
            IsLegacyMap = UseLegacyMap,
            DefaultTopNVariants = TopVariantCount
          };

          CalculatorBlock block = new CalculatorBlock
          {
            Calculator = processFollows
          };

          EditorWrapper.SetValidBlock(block);
        }
        else
        {
          EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
        }
      }
      catch (Exception ex)
      {
        RaiseException(ex);
      }
    }

    protected override void SetDefaultValues(SuperCaseView caseView)
    {
      UseLegacyMap = false;
      // Defaults for a new block; in Edit mode they are replaced by the stored calculator's
      // values.
      TopVariantCount = 5;

      if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
      {
        var existingBlock = EditorWrapper.ExistingBlock as CalculatorBlock;

        var processFollows = existingBlock.Calculator as CalculatorProcessFollows;

        // If the stored calculator is some other type, the defaults above stay in place.
        if (processFollows != null)
        {
          UseLegacyMap = processFollows.IsLegacyMap;
          TopVariantCount = processFollows.DefaultTopNVariants;
        }

        // Re-render so the input shows the loaded count.
        StateHasChanged();
      }

      // Validation runs straight after loading, so the wrapper gets a valid block or error
      // messages before the user edits anything.
      ValidateInputSettings();
    }

    /// <summary>
    /// Validate the input setting and notify the parent editor wrapper if the setting should be saved or not.
    /// </summary>
    public override void ValidateInputSettings()
    {
      // A fresh list on each pass keeps messages from earlier runs from piling up.
      ValidationErrorMessages = new List<string>();
      string errorString = "";

      // Only a count of 1 or more is accepted; zero and negative counts are reported as errors.
      if (this.TopVariantCount > 0)
      {
        NotifyParent(true);
        return;
      }

      errorString = "Variant count must be greater than 0";
      ValidationErrorMessages.Add(errorString);
      NotifyParent(false);
    }
  }
}
