/*
 * Decides whether an alert block should lead to an email, and how many results it reports.
 * IsTriggeredWithImportanceScore filters blocks on their triggered output, an importance threshold
 * and an optional frequency. GetAlertOutputCount reads the count in one of two ways: from the rows
 * of the block's case view, or from the numeric value of a selector block found among the
 * notebook's dashboard blocks.
 */
using valdetor.Engine.Blocks;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace valdetor.Email.Alert.Helpers
{
    public static class AlertBlockHelper
    {
        /// <summary>
        /// The threshold is strict, so with importanceScore 50 a block scoring 50 returns false and
        /// one scoring 51 returns true. After a true result, NotNullWhen(true) lets callers use
        /// alertBlock without checking it for null again.
        /// </summary>
        public static bool IsTriggeredWithImportanceScore([NotNullWhen(true)] this AlertBlock? alertBlock, int importanceScore, string? frequency = null)
        {
            if (alertBlock == null || alertBlock.Output == null)
            {
                return false;
            }

            var triggered = alertBlock.Output.AlertTriggered &&
                            alertBlock.ImportanceScore != null && alertBlock.ImportanceScore > importanceScore;

            // A null frequency skips this filter; otherwise the enum name given by ToString must
            // match the string exactly.
            if(frequency != null)
            {
                triggered = triggered && alertBlock.EmailFrequency.ToString() == frequency;
            }

            return triggered;
        }

        /// <summary>
        /// A null notebook or a missing output gives 0, but an unknown operator type, a missing
        /// case view or a missing selector throws instead.
        /// </summary>
        public static int GetAlertOutputCount(ValdetorNotebook notebook, AlertBlock alertBlock)
        {
            if (notebook == null)
            {
                return 0;
            }
            if (alertBlock?.Output == null)
            {
                return 0;
            }

            switch (alertBlock.Output.AlertOperatorType)
            {
                case Engine.Blocks.AlertOperators.AlertOperatorTypeEnum.Unknown:
                    throw new ArgumentException("AlertOperatorType is unknown");
                case Engine.Blocks.AlertOperators.AlertOperatorTypeEnum.AlertCaseCount:
                    ArgumentNullException.ThrowIfNull(alertBlock.Output.CaseView, nameof(alertBlock.Output.CaseView));
                    return alertBlock.Output.CaseView.Rows.Count;
                case Engine.Blocks.AlertOperators.AlertOperatorTypeEnum.AlertSingleValueSelector:
                    // The operator must be a single value selector whose SelectorBlockId matches a
                    // dashboard block, or ArgumentNullException is thrown.
                    var selector = alertBlock.AlertOperator as Engine.Blocks.AlertOperators.AlertOperatorSingleValueSelector;
                    ArgumentNullException.ThrowIfNull(selector, nameof(selector));
                    var selectorBlock = notebook.DashboardBlocks.FirstOrDefault(x => x.BlockId == selector.SelectorBlockId);
                    ArgumentNullException.ThrowIfNull(selectorBlock, nameof(selectorBlock));
                    if (selectorBlock.Output?.OutputValue != null)
                    {
                        var valueType = selectorBlock.Output.OutputValue.GetType();
                        // Only these four runtime types are counted; any other type, such as
                        // decimal or string, gives 0.
                        if (valueType == typeof(double) || valueType == typeof(float) || valueType == typeof(int) || valueType == typeof(long))
                        {
                            // The boxed value is converted to double first, so a double, float
                            // or long is truncated to int just like an int value.
                            return (int)Convert.ToDouble(selectorBlock.Output.OutputValue);
                        }
                        return 0;
                    }
                    // A selector block without an output value, and any operator type not handled
                    // above, fall through to 0.
                    break;        
            }

            return 0;
        }
    }
}
