/*
 * Carries the outcome of comparing two logs: the case rows removed, added and kept, the case and
 * event column names on each side, and the activity frequency lists. ToString turns these into a
 * text report. The report gives counts, lists the added and removed column names, and shows each
 * activity's count in the old and new logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Compare
{
	public class CompareResults
	{
		public SuperCaseRow[] RemovedCases { get; set; }

		public SuperCaseRow[] NewCases { get; set; }

		public SuperCaseRow[] SameCases { get; set; }

		public IEnumerable<string> RemovedCaseColumnNames { get; set; }

		public IEnumerable<string> NewCaseColumnNames { get; set; }

		public IEnumerable<string> NewEventColumnNames { get; set; }

		public IEnumerable<string> RemovedEventColumnNames { get; set; }

		public IEnumerable<string> OriginalCaseColumnNames { get; internal set; }

		public IEnumerable<string> AddedCaseColumnNames { get; internal set; }

		public IEnumerable<string> OriginalEventColumnNames { get; internal set; }

		public IEnumerable<string> AddedEventColumnNames { get; internal set; }

		public string[] SameCaseColumnNames { get; internal set; }

		public string[] SameEventColumnNames { get; set; }

		public SuperAttributeCountList OriginalActivities { get; set; }

		public SuperAttributeCountList NewActivities { get; set; }

		public override string ToString()
		{
			var output = new StringBuilder();
			// Null-conditional access prints an empty count for any property left unset instead of
			// throwing.
			output.AppendLine($"New cases: {NewCases?.Length}");
			output.AppendLine($"Removed cases: {RemovedCases?.Length}");
			output.AppendLine($"Unchanged cases:  {SameCases?.Length}");
			// Count() and the foreach below each enumerate the sequence, which re-runs it when it
			// is a deferred LINQ query.
			output.AppendLine($"Added Case Columns: {AddedCaseColumnNames?.Count()}");
            if (AddedCaseColumnNames != null)
            {
				foreach (var n in AddedCaseColumnNames)
					output.AppendLine($"      {n}");
            }
			output.AppendLine($"Removed Case Columns: {RemovedCaseColumnNames?.Count()}");
			if (RemovedCaseColumnNames != null)
			{
				foreach (var n in RemovedCaseColumnNames)
					output.AppendLine($"      {n}");
			}
			output.AppendLine($"Unchanged Case Columns: {SameCaseColumnNames?.Length}");
			output.AppendLine($"Added Event Columns: {AddedEventColumnNames?.Count()}");
			if (AddedEventColumnNames != null)
			{
				foreach (var n in AddedEventColumnNames)
					output.AppendLine($"      {n}");
			}
			output.AppendLine($"Removed Event Columns: {RemovedEventColumnNames?.Count()}");
			if (RemovedEventColumnNames != null)
			{
				foreach (var n in RemovedEventColumnNames)
					output.AppendLine($"      {n}");
			}
			output.AppendLine($"Unchanged Event Columns: {SameEventColumnNames?.Length}");
			if (OriginalActivities != null && NewActivities != null)
			{
				// Activity values are turned into strings and unioned, giving each distinct name
				// once in order of first appearance: original names first, then names found only
				// in the new list.
				var b = OriginalActivities.List.Select(p => $"{p.Value}").ToList().Union(NewActivities.List.Select(p => $"{p.Value}").ToList()).ToList();
				foreach (var name in b)
				{
					var valueOld = OriginalActivities.List.Where(p => p.Value == name).FirstOrDefault();
					var valueNew = NewActivities.List.Where(p => p.Value == name).FirstOrDefault();
					// When no entry's Value equals the name, FirstOrDefault returns null and that
					// side of the line prints empty.
					output.AppendLine($"{name}: {valueOld?.Count}, {valueNew?.Count}");
				}
			}
            return output.ToString();
		}
	}
}
