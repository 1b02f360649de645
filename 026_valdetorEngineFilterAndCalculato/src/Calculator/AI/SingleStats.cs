/*
 * Describes one column value against an outcome using four counts the caller sets: all cases, all
 * cases with the outcome, cases with the value, and those that also have the outcome. From these
 * it derives likelihoods, a risk ratio, the share of outcome cases the value explains, a priority
 * band and a score. It can also render the result as an English sentence. Each derived value is
 * recomputed on every read, so it follows later changes to the counts.
 */
#pragma warning disable CS0472
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

#nullable enable
namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
	public class SingleStats
	{
		public const string PriorityHigh = "High";
		public const string PriorityMedium = "Medium";
		public const string PriorityLow = "Low";

		public string? Category { get; set; }

		public string? ColumnName { get; set; }

		public string? ColumnDisplayName { get; set; }

		public object? ColumnValue { get; set; }

		public SuperCaseView? CaseView { get; set; }

		public int CaseCountAllData { get; set; }

		public int CaseCountAllDataWithOutcome { get; set; }

		public int CaseCountAllDataWithoutOutcome
		{
			get { return CaseCountAllData - CaseCountAllDataWithOutcome; }
		}

		public int CaseCountCategory { get; set; }

		public int CaseCountCategoryWithOutcome { get; set; }

		public int CaseCountWithOutcomeForNonCategory
		{
			get { return CaseCountAllDataWithOutcome - CaseCountCategoryWithOutcome; }
		}

		public int CaseCountForNonCategory
		{
			get { return CaseCountAllData - CaseCountCategory; }
		}

		public double CategoryPercent
		{
			get { return CaseCountCategory / (double) CaseCountAllData; }
		}

		public double LikelihoodWithOutcomeForNonCategory
		{
			get
			{
				if (CaseCountForNonCategory == 0)
					return 0;
				return CaseCountWithOutcomeForNonCategory / (double) CaseCountForNonCategory;
			}
		}

		public double LikelihoodWithOutcomeForCategory
		{
			get { return CaseCountCategoryWithOutcome / (double) CaseCountCategory; }
		}

		public double Likelihood
		{
			get { return LikelihoodWithOutcomeForCategory; }
		}

		/// <summary>
		/// Likelihood inside the category over likelihood outside it. For example, 30 of 40
		/// category cases and 20 of 160 other cases give 0.75 / 0.125 = 6. A zero category
		/// likelihood gives 0, and a zero outside likelihood gives the cap 1000 instead of a
		/// division by zero.
		/// </summary>
		public double RiskRatio
		{
			get
			{
				if (Likelihood == 0)
					return 0;

				if (LikelihoodWithOutcomeForNonCategory == 0)
					return 1000;

				return Likelihood / LikelihoodWithOutcomeForNonCategory;
			}
		}

		/// <summary>
		/// Share of all outcome cases that lie in the category; in the example above, 30 / 50 =
		/// 0.6.
		/// </summary>
		public double FractionExplained
		{
			get
			{
				if (CaseCountAllDataWithOutcome == 0)
					return 0;
				return CaseCountCategoryWithOutcome / (double) CaseCountAllDataWithOutcome;
			}
		}

		public bool IsUsed { get; set; }

		/// <summary>
		/// The thresholds are strict, so a likelihood of exactly 0.75 is Medium and exactly 0.5 is
		/// Low.
		/// </summary>
		public string Priority
		{
			get
			{
				if (Likelihood > 0.75)
					return PriorityHigh;
				if (Likelihood > 0.5)
					return PriorityMedium;
				return PriorityLow;
			}
		}

		/// <summary>
		/// Priority sets the thousands band and FractionExplained adds a truncated 0 to 1000; for
		/// example, High with 0.6 gives 2000 + 600 = 2600.
		/// </summary>
		public int Score
		{
			get
			{
				switch (Priority)
				{
					case PriorityHigh:
						return 2000 + (int)(1000 * FractionExplained);
					case PriorityMedium:
						return 1000 + (int)(1000 * FractionExplained);
					case PriorityLow:
						return (int)(1000 * FractionExplained);
				}

				return 0;
			}
		}

		public string? FilterName { get; internal set; }

		public string GetSentence ()
		{
			var outcome = "the selected outcome";
			// When FilterName is set, it replaces the generic outcome wording in every
			// placeholder.
			if (!string.IsNullOrEmpty (FilterName))
			{
				outcome = FilterName;
			}

			string sentence;
			// The risk-ratio clause appears only when some outcome cases lie outside the category;
			// otherwise RiskRatio would be the 1000 cap or 0.
			if (CaseCountWithOutcomeForNonCategory > 0)
			{
				sentence = string.Format (
					"If {0} is {1}, then {2:0.0}% of cases have {3} [{4}] (the likelihood of {5} increases {6:0.0} times), this explains {7:0.0}% of cases with {8}.",
					ColumnName,
					ColumnValue,
					100.0 * Likelihood,
					outcome,
					CaseCountCategoryWithOutcome,
					outcome,
					RiskRatio,
					100.0 * FractionExplained,
					outcome);
			}
			else
			{
				sentence = string.Format (
					"If {0} is {1}, then {2:0.0}% of cases have {3} [{4}], this explains {5:0.0}% of cases with {6}.",
					ColumnName,
					ColumnValue,
					100.0 * Likelihood,
					outcome,
					CaseCountCategoryWithOutcome,
					100.0 * FractionExplained,
					outcome);
			}

			return sentence;
		}
	}
}
#pragma warning restore CS0472
