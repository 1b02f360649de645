/*
 * Evaluates an alert by reading the single output value of a dashboard block in the notebook and
 * comparing it with a configured threshold. Execute finds the block whose BlockId equals
 * SelectorBlockId, converts a supported numeric output to double and passes it to CompareValue.
 * CompareValue sets AlertTriggered and AlertSystemText on the shared AlertOutput. Problems are
 * reported through HasError and ErrorMessage on that same output. The three settings properties
 * round-trip through SaveSettingsToString and LoadSettingsFromText as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.AlertOperators
{
    /// <summary>
    /// The properties SelectorBlockId, CompareMethod and Threshold are the whole configuration that
    /// Execute reads and that the JSON settings carry.
    /// </summary>
    public class AlertOperatorSingleValueSelector : AlertOperatorBase
    {
        /// <summary>
        /// The ID of the selector block for the Alert
        /// </summary>
        public Guid SelectorBlockId { get; set; }

        /// <summary>
        /// The comparison Method from CompareMethodEnum
        /// </summary>
        public CompareMethodEnum CompareMethod { get; set; } = CompareMethodEnum.GreaterThan;

        /// <summary>
        /// The threshold to trigger the Alert
        /// </summary>
        public double Threshold { get; set; }

        /// <summary>
        /// The Execute Method
        /// </summary>
        /// <param name="parentBlock">The Alert Block</param>
        /// <param name="notebook">The Notebook</param>
        /// <returns>The AlertOutput</returns>
        public override AlertOutput Execute(BaseBlock parentBlock, ValdetorNotebook notebook)
        {
            // The timestamp is taken when execution starts, whether or not the alert later
            // triggers, and every return path hands back this same instance.
            var retVal = new AlertOutput()
            {
                AlertOperatorType = AlertOperatorTypeEnum.AlertSingleValueSelector,
                AlertTriggered = false,
                AlertTrigerredDateTime = DateTime.UtcNow,
            };

            if (parentBlock != null)
            {
                // This check sits outside the try block, so a parent block with no OutputCaseView
                // throws to the caller instead of being turned into an error result.
                ArgumentNullException.ThrowIfNull(parentBlock.OutputCaseView, nameof(parentBlock.OutputCaseView));
                retVal.CaseView = parentBlock.OutputCaseView;
            }

            try
            {
                // Inside the try block a null parent is caught below and comes back as HasError
                // with the exception message, unlike the OutputCaseView check above.
                if (parentBlock == null)
                {
                    throw new ArgumentNullException(nameof(parentBlock));
                }

                if (notebook == null)
                {
                    throw new ArgumentNullException(nameof(notebook));
                }

                if (notebook.DashboardBlocks != null)
                {
                    // If several dashboard blocks share the id, the first one wins. If none
                    // matches, execution falls through to a result with AlertTriggered false and
                    // no error.
                    DashboardBlock selectorBlock = notebook.DashboardBlocks.Where(p => p.BlockId == SelectorBlockId).FirstOrDefault();

                    if (selectorBlock != null)
                    {
                        if (selectorBlock.Output?.OutputValue != null)
                        {
                            var outputValue = selectorBlock.Output.OutputValue;
                            // The checks compare exact runtime types, so a boxed int 5 is unboxed
                            // as int and widened to 5.0 before comparing. A boxed decimal or
                            // string falls to the unsupported branch.
                            if (outputValue.GetType() == typeof(double))
                            {
                                CompareValue(retVal, (double)outputValue);
                            }
                            else if (outputValue.GetType() == typeof(float))
                            {
                                CompareValue(retVal, (float)outputValue);
                            }
                            else if (outputValue.GetType() == typeof(int))
                            {
                                CompareValue(retVal, (int)outputValue);
                            }
                            else if (outputValue.GetType() == typeof(Int64))
                            {
                                CompareValue(retVal, (Int64)outputValue);
                            }
                            else
                            {
                                retVal.HasError = true;
                                retVal.ErrorMessage = "Unsupported datatype {}";
                                return retVal;
                            }

                        }
                        else
                        {
                            retVal.HasError = true;
                            retVal.ErrorMessage = "selectorBlock.Output.OutputValue is null";
                            return retVal;
                        }


                    }
                }
                else
                {
                    retVal.HasError = true;
                    retVal.ErrorMessage = "No dashboard blocks";
                    return retVal;
                }

                return retVal;
            }
            catch (Exception exception)
            {
                // Any exception raised within the try block is logged and folded into the result
                // rather than rethrown, including the FilterErrorException from CompareValue.
                Log.Error(exception, "AlertOperatorSingleValueSelector Error");

                retVal.HasError = true;
                retVal.ErrorMessage = $"AlertOperatorSingleValueSelector Error: {exception.Message}";
                return retVal;
            }
        }

        /// <summary>
        /// The method only ever sets fields when its condition holds, so a non-matching value
        /// leaves the defaults from Execute in place. For example, with GreaterThan, Threshold 10
        /// and value 12, the text becomes "CaseCount [12] &gt; Threshold [10]".
        /// </summary>
        private void CompareValue(AlertOutput retVal, double value)
        {
            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
                    {
                        // This is an exact floating point equality, so a value converted from
                        // float, such as 0.1f, does not equal a Threshold of 0.1.
                        if (value == Threshold)
                        {
                            retVal.AlertTriggered = true;
                            retVal.AlertSystemText = $"Undesired [{Threshold}], Actual [{value}]";
                        }

                        break;
                    }
                case CompareMethodEnum.NotEqual:
                    {
                        if (value != Threshold)
                        {
                            retVal.AlertTriggered = true;
                            retVal.AlertSystemText = $"Desired [{Threshold}], Actual [{value}]";
                        }

                        break;
                    }
                case CompareMethodEnum.GreaterThan:
                    {
                        if (value > Threshold)
                        {
                            retVal.AlertTriggered = true;
                            retVal.AlertSystemText = $"CaseCount [{value}] > Threshold [{Threshold}]";
                        }

                        break;
                    }
                case CompareMethodEnum.GreaterThanOrEqual:
                    {
                        if (value >= Threshold)
                        {
                            retVal.AlertTriggered = true;
                            retVal.AlertSystemText = $"CaseCount [{value}] >= Threshold [{Threshold}]";
                        }

                        break;
                    }
                case CompareMethodEnum.LessThan:
                    {
                        if (value < Threshold)
                        {
                            retVal.AlertTriggered = true;
                            retVal.AlertSystemText = $"CaseCount [{value}] < Threshold [{Threshold}]";
                        }

                        break;
                    }
                case CompareMethodEnum.LessThanOrEqual:
                    {
                        if (value <= Threshold)
                        {
                            retVal.AlertTriggered = true;
                            retVal.AlertSystemText = $"CaseCount [{value}] <= Threshold [{Threshold}]";
                        }

                        break;
                    }

                default:
                    // An enum value outside the handled cases ends up here, and Execute's catch
                    // turns the exception into an error result.
                    throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is invalid");
            }
        }

        /// <summary>
        /// Get a list of Valid Compare Methods
        /// </summary>
        /// <returns>An array of Compare Method enum</returns>
        public static CompareMethodEnum[] GetValidCompareMethods()
        {
            // The list holds Equal and the four ordering comparisons. NotEqual, which CompareValue
            // also handles, is not included.
            List<CompareMethodEnum> retVal = new List<CompareMethodEnum>() { CompareMethodEnum.Equal, CompareMethodEnum.GreaterThan, CompareMethodEnum.GreaterThanOrEqual, CompareMethodEnum.LessThan, CompareMethodEnum.LessThanOrEqual };
            // A new array is built on every call, so callers can change it without affecting other
            // callers.
            return retVal.ToArray();
        }

        /// <summary>
        /// Save the Setting to string
        /// </summary>
        /// <returns>A Json string representing the setting</returns>
        public override string SaveSettingsToString()
        {
            // The settings are written with ValdetorJson, while loading below uses
            // Newtonsoft.Json's JsonConvert directly.
            return  ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Load the settings from the supplied string
        /// </summary>
        /// <param name="text">The Json setting string</param>
        public override void LoadSettingsFromText(string text)
        {
            // Malformed JSON makes JsonConvert throw, and that exception is not caught here.
            var answer = Newtonsoft.Json.JsonConvert.DeserializeObject<AlertOperatorSingleValueSelector>(text);

            // A null result, as from the text "null", leaves the current settings unchanged.
            // Otherwise only these three properties are copied onto this instance.
            if (answer != null)
            {
                SelectorBlockId = answer.SelectorBlockId;
                CompareMethod = answer.CompareMethod;
                Threshold = answer.Threshold;
            }
        }
    }
}
