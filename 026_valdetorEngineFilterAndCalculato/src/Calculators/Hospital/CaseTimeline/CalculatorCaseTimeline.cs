/*
 * Turns each case into a patient-flow timeline row for one resource, the value of the configured
 * resource column, then groups the rows by resource and by the calendar day of their in-room time.
 * Calculate builds a first-occurrence activity-to-time lookup per case with
 * BuildActivityTimeLookup, derives in/out times and one segment per configured step, and collects
 * RawCaseData before grouping. Resource names are shown through FormatDisplayName, which trims
 * ResourceDisplaySuffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations.MultiStep;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Hospital.CaseTimeline
{
	public class CalculatorCaseTimeline : Calculator.CalculatorBase, ICalculator<CalculatorCaseTimelineOutput>
	{
		public string ResourceColumnName { get; set; } = string.Empty;
		/// <summary>
		/// Ordered step definitions; the first step's From activity marks in-room time and the last
		/// step's To activity marks out-room time.
		/// </summary>
		public List<StepDefinition> Steps { get; set; } = new List<StepDefinition>();
		/// <summary>
		/// Null or empty keeps every resource; otherwise only exact matches of the resource value
		/// pass.
		/// </summary>
		public List<string> ResourceFilter { get; set; }
		public string ResourceDisplaySuffix { get; set; }

		public event CalculateProgressChangedEventHandler ProgressEvent;

		public CalculatorCaseTimelineOutput Calculate(SuperCaseView caseView)
		{
			ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));

			var output = new CalculatorCaseTimelineOutput
			{
				OperatorName = "CalculatorCaseTimeline"
			};

			// With no cases or no steps the output comes back with TotalCases 0, empty collections
			// and no progress event.
			if (caseView.Rows.Count == 0 || Steps.Count == 0)
				return output;

			// Step 1: Collect raw data, one entry per case
			var rawData = new List<RawCaseData>();

			foreach (var caseRow in caseView.Rows)
			{
				var caseTimeLookup = BuildActivityTimeLookup(caseRow);

				// Get resource from case or event attributes
				var resource = CalculatorMultiStepDuration.GetCaseOrEventAttribute(caseRow, ResourceColumnName);
				// A case with no resource value is dropped before counting, so it never appears in
				// TotalCases.
				if (resource == null)
					continue;

				// Apply resource filter
				if (ResourceFilter != null && ResourceFilter.Count > 0 && !ResourceFilter.Contains(resource))
					continue;

				// Get case or event attributes
				var procedureCode = CalculatorMultiStepDuration.GetCaseOrEventAttribute(caseRow, "STANDARD_PROCEDURE_CODE");
				var specialty     = CalculatorMultiStepDuration.GetCaseOrEventAttribute(caseRow, "SPECIALTY");
				var caseType      = CalculatorMultiStepDuration.GetCaseOrEventAttribute(caseRow, "CASE_TYPE");
				var age           = CalculatorMultiStepDuration.GetCaseOrEventAttribute(caseRow, "AGE");
				var sex           = CalculatorMultiStepDuration.GetCaseOrEventAttribute(caseRow, "SEX");

				// InRoomTime = first step's FromTime, OutRoomTime = last step's ToTime
				DateTime? inRoomTime = null;
				DateTime? outRoomTime = null;
				if (Steps.Count > 0)
				{
					if (caseTimeLookup.TryGetValue(Steps[0].FromActivityName, out var firstStart))
						inRoomTime = firstStart;
					if (caseTimeLookup.TryGetValue(Steps[Steps.Count - 1].ToActivityName, out var lastEnd))
						outRoomTime = lastEnd;
				}

				// Build segments
				var segments = new List<TimelineSegment>();
				foreach (var step in Steps)
				{
					// A step yields a segment only when both activities occurred and the end is
					// strictly after the start; e.g. steps A→B and B→C with A 08:00, B 08:30, C
					// 09:10 give two segments, while a missing B gives none even though in-room
					// 08:00 and out-room 09:10 are still set.
					if (!caseTimeLookup.TryGetValue(step.FromActivityName, out var from))
						continue;
					if (!caseTimeLookup.TryGetValue(step.ToActivityName, out var to))
						continue;
					if (to <= from)
						continue;

					segments.Add(new TimelineSegment
					{
						StepLabel = step.Label,
						StartTime = from,
						EndTime = to,
						Color = step.Color
					});
				}

				rawData.Add(new RawCaseData
				{
					Resource = resource,
					InRoomTime = inRoomTime,
					OutRoomTime = outRoomTime,
					ProcedureCode = procedureCode,
					Specialty = specialty,
					CaseType = caseType,
					Age = age,
					Sex = sex,
					Segments = segments
				});
			}

			// Counts every case that passed the resource checks, including those without an
			// in-room time, which are left out of RoomDateCases below.
			output.TotalCases = rawData.Count;
			if (rawData.Count == 0)
				return output;

			// Step 2: Build ordered resource list
			var resources = new SortedSet<string>(rawData.Select(c => c.Resource));
			output.Resources = resources.ToList();
			output.ResourceDisplayNames = output.Resources.Select(FormatDisplayName).ToList();

			// Step 3: Group by resource → date (based on in-room time) → sorted cases
			output.RoomDateCases = new Dictionary<string, Dictionary<string, List<TimelineCaseData>>>();

			foreach (var resource in output.Resources)
			{
				// Cases lacking an in-room time are skipped here; yyyy-MM-dd keys make ordering by
				// the key string follow date order.
				var grouped = rawData
					.Where(c => c.Resource == resource && c.InRoomTime.HasValue)
					.GroupBy(c => c.InRoomTime.Value.Date.ToString("yyyy-MM-dd"))
					.OrderBy(g => g.Key);

				var dateDict = new Dictionary<string, List<TimelineCaseData>>();
				foreach (var grp in grouped)
				{
					// OrderBy is stable, so cases with equal in-room times keep their input order;
					// CaseIndex is the 1-based position within that resource and day.
					var sorted = grp.OrderBy(c => c.InRoomTime).ToList();
					var cases = new List<TimelineCaseData>();
					for (var i = 0; i < sorted.Count; i++)
					{
						var raw = sorted[i];
						cases.Add(new TimelineCaseData
						{
							CaseIndex = i + 1,
							ProcedureCode = raw.ProcedureCode,
							Specialty = raw.Specialty,
							CaseType = raw.CaseType,
							Age = raw.Age,
							Sex = raw.Sex,
							InRoomTime = raw.InRoomTime,
							OutRoomTime = raw.OutRoomTime,
							Segments = raw.Segments
						});
					}
					dateDict[grp.Key] = cases;
				}

				// A resource whose cases all lack an in-room time still gets an entry, with an
				// empty date dictionary.
				output.RoomDateCases[resource] = dateDict;
			}

			RaiseProgress();
			return output;
		}

		/// <summary>
		/// Per-case working record from the first pass, copied into TimelineCaseData after sorting;
		/// the same Segments list object is handed on.
		/// </summary>
		private class RawCaseData
		{
			public string Resource { get; set; } = string.Empty;
			public DateTime? InRoomTime { get; set; }
			public DateTime? OutRoomTime { get; set; }
			public string ProcedureCode { get; set; }
			public string Specialty { get; set; }
			public string CaseType { get; set; }
			public string Age { get; set; }
			public string Sex { get; set; }
			public List<TimelineSegment> Segments { get; set; } = new List<TimelineSegment>();
		}

		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

		public string ToEnglish(SuperCaseView caseView)
		{
			// Filter values are shown with the suffix trimmed, joined by commas.
			var resourceText = ResourceFilter != null && ResourceFilter.Count > 0
				? " for " + string.Join(", ", ResourceFilter.Select(FormatDisplayName))
				: "";
			return $"Show patient flow timeline by {ResourceColumnName}{resourceText}";
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			if (string.IsNullOrEmpty(ResourceColumnName))
				return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings,
					"ResourceColumnName is required");

			if (Steps.Count == 0)
				return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings,
					"At least one step must be configured");

			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		public void LoadSettingsFromText(string text)
		{
			// Only the four settings are copied across; text that deserializes to null raises
			// ArgumentException.
			var loaded = JsonConvert.DeserializeObject<CalculatorCaseTimeline>(text);
			if (loaded == null)
				throw new ArgumentException("Failed to deserialize CalculatorCaseTimeline settings");

			ResourceColumnName = loaded.ResourceColumnName;
			Steps = loaded.Steps;
			ResourceFilter = loaded.ResourceFilter;
			ResourceDisplaySuffix = loaded.ResourceDisplaySuffix;
		}

		/// <summary>
		/// Maps each activity name to the time of its first event in the row's event order; later
		/// repeats and events with a null activity are ignored.
		/// </summary>
		private static Dictionary<string, DateTime> BuildActivityTimeLookup(SuperCaseRow caseRow)
		{
			var lookup = new Dictionary<string, DateTime>();
			foreach (var evt in caseRow.Events)
			{
				var activity = evt.Activity;
				if (activity != null && !lookup.ContainsKey(activity))
					lookup[activity] = evt.Time;
			}
			return lookup;
		}

		/// <summary>
		/// Removes the suffix once when the name ends with it, e.g. suffix " Room" turns "OR 3
		/// Room" into "OR 3"; other names pass through unchanged.
		/// </summary>
		private string FormatDisplayName(string name)
		{
			if (ResourceDisplaySuffix != null && name.EndsWith(ResourceDisplaySuffix))
				return name.Substring(0, name.Length - ResourceDisplaySuffix.Length);
			return name;
		}

		/// <summary>
		/// Reports completion as 100 once; an exception thrown by a handler is logged and not
		/// passed to the caller.
		/// </summary>
		private void RaiseProgress()
		{
			try { ProgressEvent?.Invoke(100); }
			catch (Exception ex) { Log.Error(ex, ex.Message); }
		}
	}
}
