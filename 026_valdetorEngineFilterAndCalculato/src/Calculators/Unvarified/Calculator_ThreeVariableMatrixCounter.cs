using valdetor.Engine.Analytics.CalculatorOutput;
using valdetor.Engine.Analytics.Layout;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System.Collections.Generic;
using System.Data;
using System.Linq;
#nullable enable

namespace valdetor.Engine.FilterAndCalculator.Calculators.Unvarified
{
    /// <summary>
    /// Counts cases by each distinct combination of three case attribute values. Only combinations
    /// that occur appear in the result, in the order they are first met.
    /// </summary>
    public class Calculator_ThreeVariableMatrixCounter : CalculatorBase, ICalculator<(string value1, string value2, string value3, int count)[]>
    {
        /// <summary>
        /// Parameterless constructor that leaves the variables unset.
        /// </summary>
        public Calculator_ThreeVariableMatrixCounter() : base() { }

        public Calculator_ThreeVariableMatrixCounter(string variable1, string variable2, string variable3)
        {
            Variable1 = variable1;
            Variable2 = variable2;
            Variable3 = variable3;
        }

        public string? Variable1 { get; set; }

        public string? Variable2 { get; set; }

        public string? Variable3 { get; set; }

        public event CalculateProgressChangedEventHandler? ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string? ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public (string value1, string value2, string value3, int count)[] Calculate(SuperCaseView log)
        {
            // Tuple keys compare item by item, so two cases fall into the same group only when all
            // three values are equal.
            var grpCollection = log.Rows.GroupBy(
                c => (c.GetValue(this.Variable1), c.GetValue(this.Variable2), c.GetValue(this.Variable3)))
                .Select(grp => grp);

            var resultList = new List<(string value1, string value2, string value3, int count)>();

            foreach (var group in grpCollection)
            {
                // The casts require each attribute value to be a string or null. Any other runtime
                // type throws InvalidCastException.
                resultList.Add((value1: (string)group.Key.Item1, value2: (string)group.Key.Item2, value3: (string)group.Key.Item3, count: group.Count()));
            }

            // A progress subscriber failure is logged and the counts are still returned.
            try
            {
                this.ProgressEvent?.Invoke(100);
            }
            catch (System.Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }

            return resultList.ToArray();
        }

        public string SaveSettingsToString()
        {
            // Serializes this instance, so Variable1, Variable2 and Variable3 are included in the
            // output.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
