/*
 * Counts how many rows of a case view share each pair of values read from two named variables. It
 * produces one (value1, value2, count) entry per distinct pair. Calculate reads the two variable
 * names at call time, so they must be set first, either by the constructor or by loading settings
 * text. Settings round-trip through SaveSettingsToString and LoadSettingsFromText.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Unvarified
{
    public class Calculator_TwoVariableMatrixCounter : CalculatorBase, ICalculator<(string value1, string value2, int count)[]>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }
        public Calculator_TwoVariableMatrixCounter(string variable1, string variable2)
        {
            Variable1 = variable1;
            Variable2 = variable2;
        }

        public string Variable1 { get; set; }
        public string Variable2 { get; set; }



        #region NLG

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return (new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented));
        }

        #endregion

        public (string value1, string value2, int count)[] Calculate(SuperCaseView caseView)
        {

            // Value tuples compare element by element, so rows with equal pairs land in one group,
            // and groups come out in the order each pair first appears. For rows (A,X), (A,X),
            // (B,X) the result is [(A,X,2), (B,X,1)].
            var groupsInLogView = from c in caseView.Rows
                                  group c by (c.GetValue(Variable1),c.GetValue(Variable2)) into grp
                                  select grp;

            List<(string value1, string value2, int count)> groupList = new List<(string value1, string value2, int count)>();

            foreach (var grp in groupsInLogView)
            {
               
                groupList.Add((
                    (string)grp.Key.Item1,
                    (string)grp.Key.Item2,
                    grp.Count()));
            }

			// A failing progress handler is logged and swallowed, so the counts are still
			// returned.
			try { ProgressEvent?.Invoke(100); } catch (Exception err) { valdetor.SuperLogging.Log.Error(err, err.Message ?? ""); }

			return groupList.ToArray();
        }


        /// <summary>
        /// Reads back the settings that SaveSettingsToString wrote.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            Newtonsoft.Json.JsonConvert.PopulateObject(text, this);
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
