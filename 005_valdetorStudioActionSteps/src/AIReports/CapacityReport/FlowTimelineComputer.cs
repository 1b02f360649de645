using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations.MultiStep;
using valdetor.Engine.FilterAndCalculator.Calculators.Hospital.CaseTimeline;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport;

/// <summary>
/// The patient flow timeline of a set of rooms: the engine's case timeline calculator over the
/// theatre journey (OtReportPreset.OtSteps), cases grouped by room and day, one segment per step.
/// </summary>
public class FlowTimelineComputer
{
	public CalculatorCaseTimelineOutput Compute(SuperCaseView caseView, List<string> rooms)
	{
		ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));

		var calculator = new CalculatorCaseTimeline
		{
			ResourceColumnName = OtReportPreset.RoomColumnName,
			ResourceFilter = rooms,
			// "OR1_ROOM" shows as "OR1".
			ResourceDisplaySuffix = "_ROOM",
			Steps = OtReportPreset.OtSteps
				.Select(s => new StepDefinition { Label = s.Label, FromActivityName = s.FromActivityName, ToActivityName = s.ToActivityName, Color = s.Color })
				.ToList()
		};
		return calculator.Calculate(caseView);
	}
}
