/*
 * Groups the rows of a case view by variant. Each variant gets its row count, its first row's
 * event count, its mean first-to-last event span and its share of all rows.
 */
using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculators.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Unvarified
{
	/// <summary>
	/// Determines the variants from the current log view
	/// </summary>
	public class Calculator_Variants
	{
		/// <summary>
		/// Calculates the variants from the associated log view
		/// </summary>
		public VariantCaseInfo[] Calculate(SuperCaseView logView)
		{
			var groupsInLogView =
				from c in logView.Rows
				group c by c.Variant into grp
				select new VariantCaseInfo()
				{
					// In MeanDuration, rows without events are skipped, and DefaultIfEmpty
					// supplies 0 so that Average does not throw when none remain.
					Variant = grp.Key,
					CaseCount = grp.Count(),
					EventCount = grp.First().EventCount,
					MeanDuration = (
						from p in grp
						where p.EventCount > 0
						select (p.Events.Last().Time - p.Events.First().Time).TotalSeconds).DefaultIfEmpty().Average().SecondsToTimespanSafe()
				};

			var total = groupsInLogView.Sum(p => p.CaseCount);
			var found = groupsInLogView.ToArray();

			// Percent is set on the materialised array, because enumerating the deferred query
			// again would build new objects.
			foreach (var variant in found)
			{
				variant.Percent = (double)variant.CaseCount / (double)total;
			}

			return found;
		}
	}
}
