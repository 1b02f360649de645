/*
 * Subclasses supply a calculator object through GetCalculator, and SetSettings stores its settings
 * as text on the editor wrapper. On success, NotifyParent wraps the calculator in a
 * CalculatorBlock, reapplies any stored text and hands the block over; otherwise it forwards
 * validation errors.
 */
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using System;
using valdetor.Engine.Blocks;

namespace valdetor.CalculatorViews
{
    public class CalculatorDashboardPanelSetting
    {
        public string DisplayType { get; set; }
    }

    public abstract class ValdetorCalculatorEditorBase : ValdetorEditorBase
    {
        protected abstract object GetCalculator();

        public void SetSettings()
        {
            var calculator = GetCalculator();

            if (calculator != null && EditorWrapper != null)
                EditorWrapper.Settings = ((dynamic)calculator).SaveSettingsToString();
        }

        protected override void NotifyParent(bool success)
        {
            try
            {
                if (success)
                {
                    var calculator = GetCalculator();
                    CalculatorBlock calculatorBlock = new CalculatorBlock() { Calculator = calculator };
                    // Null or empty settings skip reloading.
                    if (!string.IsNullOrEmpty(EditorWrapper.Settings))
                    {
                        ((dynamic)calculatorBlock.Calculator).LoadSettingsFromText(EditorWrapper.Settings);
                    }

                    EditorWrapper.SetValidBlock(calculatorBlock);
                }
                else
                {
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception ex)
            {
                // Errors, including failed dynamic binding, go to RaiseException instead of
                // propagating.
                RaiseException(ex);
            }
        }
    }
}
