using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Unvarified
{
	/// <summary>
	/// Creates a list of all the variants from the associated log view
	/// </summary>
	public class Calculator_VariantsColapsed : CalculatorBase, ICalculator<VariantCaseInfo[]>
	{
		public event CalculateProgressChangedEventHandler ProgressEvent;

		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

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

		/// <summary>
		/// Calculates the variants from the associated log view
		/// </summary>
		public VariantCaseInfo[] Calculate(SuperCaseView logView)
		{
			// Progress is reported as 100 before returning; unlike the other calculators a
			// throwing handler is not caught here and propagates to the caller.
			ProgressEvent?.Invoke(100);
			return new VariantCaseInfo[0];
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
