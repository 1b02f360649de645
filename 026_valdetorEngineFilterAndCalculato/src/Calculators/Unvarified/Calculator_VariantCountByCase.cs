/*
 * Groups the rows of a case view by case id and returns one VariantFrequency per case. Each entry
 * holds the case's row count, its share of all rows and the number of distinct variants among its
 * rows. When there are more cases than a positive MaxGroups, the result is an empty array.
 * Progress is reported once, at 100, after every case is processed.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Unvarified
{
	/// <summary>
	/// Counts the variants found per case in the supplied log view
	/// </summary>
	public class Calculator_VariantCountByCase : CalculatorBase, ICalculator<VariantFrequency[]>
	{
        public int MaxGroups { get; set; }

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


		public VariantFrequency[] Calculate(SuperCaseView logView)
		{
			var results = (
				from c in logView.Rows
				group c by c.CaseIdString into grp
				select new ColumnFrequency() { Value = grp.Key, Count = grp.Count() });

			// MaxGroups defaults to zero, which is treated as no limit on the number of
			// cases.
			if (MaxGroups > 0 && results.Count() > MaxGroups)
			{
				// Returning here also skips the progress notification at the end.
				return new VariantFrequency[0];
			}

			// This total row count over all cases is the denominator for each case's Percent. With
			// no rows the loop below never runs, so a zero total is never divided by.
			var total = results.Sum(p => p.Count);
			List<VariantFrequency> variants = new List<VariantFrequency>();

			foreach (var caseGrp in results)
			{
				// This rescans every row for each case to collect that case's variants and group
				// them into distinct values.
				var stats =
					from t in (
						from t in logView.Rows
						where t.CaseIdString == caseGrp.Value
						select t.Variant)
					group t by t into grp
					select new ColumnFrequency() { Value = grp.Key, Count = grp.Count() };

				var VariantCount = stats.Count();

				var stat = new VariantFrequency()
				{ 
					Value = caseGrp.Value,
					Count = caseGrp.Count,
					Percent = (double)caseGrp.Count / (double)total,
					VariantCount = stats.Count()
				};

				// The guard keeps a zero variant count out of the divisors. For a case with 4 rows
				// and 2 distinct variants, CasesPerVariant is 4/2 = 2 and VariantPer1000 is
				// 2/(4/1000) = 500.
				if (VariantCount > 0)
				{
					stat.CasesPerVariant = (double)caseGrp.Count / (double)VariantCount;
					stat.VariantPer1000 = (double)VariantCount / ((double)caseGrp.Count / (double)1000);
				}

				variants.Add(stat);
			}

			try { ProgressEvent?.Invoke(100); } catch (Exception err) { valdetor.SuperLogging.Log.Error(err, err.Message ?? ""); }

			return variants.ToArray();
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
