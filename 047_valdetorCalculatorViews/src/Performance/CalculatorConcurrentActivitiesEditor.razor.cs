/*
 * Edits the settings of a concurrent-activities calculator block by keeping a working
 * CalculatorConcurrentActivities instance and two UI-facing properties in step with it.
 * OnInitialized creates the calculator and validator. SetDefaultValues then either keeps the
 * constructor defaults or copies the stored settings from an existing block, and mirrors them into
 * the bindable properties. Change handlers write UI values back into the calculator,
 * ValidateInputSettings reports the result to the parent, and GetParameters formats any block's
 * settings as display strings. The threshold is stored as a fraction and shown as a percentage.
 */
namespace valdetor.CalculatorViews.Performance
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.SimpleComponents.Inputs;
using FluentValidation;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model.Super;

public partial class CalculatorConcurrentActivitiesEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Every call uses the null-conditional operator, so the editor still runs if no logger is
        /// injected.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject] private ILogger<CalculatorConcurrentActivitiesEditor> Logger { get; set; }

        /// <summary>
        /// The working instance that the handlers change and GetCalculator returns; it stays null
        /// until OnInitialized assigns it, which is why each method checks for null.
        /// </summary>
        private CalculatorConcurrentActivities Calculator { get; set; }
        private CalculatorConcurrentActivitiesValidator Validator { get; set; }

        // UI Support Properties (Bound to Calculator)
        // Expressed as percentage (0-100 range) for UI display
        public double CasePercentThreshold { get; private set; }

        /// <summary>
        /// Bindable mirror of Calculator.IncludeSelfLoops, set from it at the end of
        /// SetDefaultValues.
        /// </summary>
        public bool IncludeSelfLoops { get; private set; }

        /// <summary>
        /// Calculator and Validator must be created before SetDefaultValues runs, because that
        /// method returns early when Calculator is null. Exceptions are logged and passed to
        /// RaiseException, not rethrown.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Logger?.LogInformation("Initializing CalculatorConcurrentActivitiesEditor");

                // Initialize calculator with defaults
                Calculator = new CalculatorConcurrentActivities();
                Validator = new CalculatorConcurrentActivitiesValidator();

                // Log EditorWrapper state for debugging
                if (EditorWrapper?.CaseView == null)
                {
                    Logger?.LogWarning("EditorWrapper or CaseView is null during initialization");
                }

                // A null CaseView is only logged, not treated as fatal; this override never reads
                // the argument.
                SetDefaultValues(EditorWrapper?.CaseView);
            }
            catch (Exception e)
            {
                Logger?.LogError(e, "Failed to initialize CalculatorConcurrentActivitiesEditor");
                RaiseException(e);
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // Guard against null Calculator
                if (Calculator == null)
                {
                    Logger?.LogWarning("Calculator is null in SetDefaultValues");
                    return;
                }

                // Handle settings view state
                if (EditorWrapper?.SettingsViewState == ESettingsViewState.Add)
                {
                    Logger?.LogDebug("Setting default values for new calculator block");
                    // Keep default values from constructor
                }
                else if (EditorWrapper?.SettingsViewState == ESettingsViewState.Edit)
                {
                    // Try to load existing values
                    if (EditorWrapper?.ExistingBlock is CalculatorBlock existingBlock &&
                        existingBlock.Calculator is CalculatorConcurrentActivities existingCalculator)
                    {
                        // Values are copied onto the new instance rather than reusing
                        // existingCalculator, so changes made here do not alter the existing
                        // block's calculator object.
                        Calculator.MinCasePercentThreshold = existingCalculator.MinCasePercentThreshold;
                        Calculator.IncludeSelfLoops = existingCalculator.IncludeSelfLoops;

                        Logger?.LogDebug("Loaded existing calculator settings: Threshold={Threshold}, IncludeSelfLoops={IncludeSelfLoops}",
                            existingCalculator.MinCasePercentThreshold, existingCalculator.IncludeSelfLoops);
                    }
                    else
                    {
                        // The block may not be a CalculatorBlock holding this calculator type. The
                        // defaults then remain and are still synced below.
                        Logger?.LogWarning("Could not cast existing block to CalculatorConcurrentActivities in Edit mode");
                    }
                }

                // ALWAYS sync bindable properties from Calculator (regardless of path taken)
                // Multiply CasePercentThreshold by 100 because input shows 0-100 range
                CasePercentThreshold = Calculator.MinCasePercentThreshold * 100.0;
                IncludeSelfLoops = Calculator.IncludeSelfLoops;
            }
            catch (Exception e)
            {
                Logger?.LogError(e, "Error setting default values in CalculatorConcurrentActivitiesEditor");
                RaiseException(e);
            }
        }

        /// <summary>
        /// With a missing calculator or validator it reports false and leaves the message list
        /// alone. Otherwise it collects every failure message and reports true only when there are
        /// none.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                // Guard against null Calculator or Validator
                if (Calculator == null || Validator == null)
                {
                    Logger?.LogWarning("Calculator or Validator is null during validation");
                    NotifyParent(false);
                    return;
                }

                // A new list on each run, so messages from an earlier validation never carry over.
                ValidationErrorMessages = new List<string>();
                var validationResult = Validator.Validate(Calculator);

                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                    Logger?.LogDebug("Validation failed with {ErrorCount} errors", validationResult.Errors.Count);
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception e)
            {
                Logger?.LogError(e, "Error validating input settings in CalculatorConcurrentActivitiesEditor");
                RaiseException(e);
            }
        }

        /// <summary>
        /// Produces no title; returns a completed task so callers can still await it.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Example: a threshold of 0.125 with self-loops on gives "12.5%" and "Yes", and 0.5 gives
        /// "50%" because the 0.## format drops trailing zeros. Returns null for any other block or
        /// calculator type, and after a reported exception.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                if (block is CalculatorBlock calculatorBlock)
                {
                    if (calculatorBlock.Calculator is CalculatorConcurrentActivities
                        calculatorConcurrentActivities)
                    {
                        return new Dictionary<string, object>
                        {
                            { "Case Percent Threshold", $"{calculatorConcurrentActivities.MinCasePercentThreshold * 100.0:0.##}%" },
                            { "Include Self-Loops", calculatorConcurrentActivities.IncludeSelfLoops ? "Yes" : "No" }
                        };
                    }
                }
            }
            catch (Exception e)
            {
                Logger?.LogError(e, "Error getting parameters in CalculatorConcurrentActivitiesEditor");
                RaiseException(e);
            }

            return null;
        }

        // UI Event Handlers
        public void HandleCasePercentThresholdChanged(double value)
        {
            try
            {
                // Guard against null Calculator
                if (Calculator == null)
                {
                    Logger?.LogWarning("Calculator is null when handling threshold change");
                    return;
                }

                // Convert from UI percentage (0-100) to internal value (0.0-1.0)
                Calculator.MinCasePercentThreshold = value / 100.0;
                // Example: entering 12.5 stores 0.125, which passes validation; entering 150
                // stores 1.5, which fails the 0 to 1 range check.
                Logger?.LogDebug("Case percent threshold changed to {Value}% (internal: {InternalValue})",
                    value, Calculator.MinCasePercentThreshold);
            }
            catch (Exception e)
            {
                Logger?.LogError(e, "Error handling case percent threshold change");
                RaiseException(e);
            }
        }

        /// <summary>
        /// Takes no argument. It copies the current IncludeSelfLoops property into the calculator,
        /// so that property must already hold the new state when this runs.
        /// </summary>
        public void HandleIncludeSelfLoopsChanged()
        {
            try
            {
                // Guard against null Calculator
                if (Calculator == null)
                {
                    Logger?.LogWarning("Calculator is null when handling self-loops change");
                    return;
                }

                Calculator.IncludeSelfLoops = IncludeSelfLoops;
                Logger?.LogDebug("Include self-loops changed to {Value}", IncludeSelfLoops);
            }
            catch (Exception e)
            {
                Logger?.LogError(e, "Error handling include self-loops change");
                RaiseException(e);
            }
        }
    }
}
