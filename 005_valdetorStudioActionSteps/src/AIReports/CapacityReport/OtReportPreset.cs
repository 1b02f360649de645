using System.Collections.Generic;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport;

/// <summary>
/// The operating theatre journey the procedure report reads: the activities a case passes, in the
/// order ProcedureReportComputer reads them, with one timed step between each two that follow.
/// </summary>
public static class OtReportPreset
{
	/// <summary>
	/// Steps of the journey in order. "Surgery", "Recovery" and "Room Clearance" are the labels the
	/// capacity report's KPI cards look for.
	/// </summary>
	public static List<CapacityProcessStep> OtSteps { get; } = new List<CapacityProcessStep>
	{
		new CapacityProcessStep { Label = "Check-in to Anaesthesia", FromActivityName = "Check-in", ToActivityName = "Anaesthesia Start" },
		new CapacityProcessStep { Label = "Anaesthesia to In Room", FromActivityName = "Anaesthesia Start", ToActivityName = "In Room" },
		new CapacityProcessStep { Label = "In Room to Surgery", FromActivityName = "In Room", ToActivityName = "Surgery Start" },
		new CapacityProcessStep { Label = "Surgery", FromActivityName = "Surgery Start", ToActivityName = "Surgery End" },
		new CapacityProcessStep { Label = "Anaesthesia End", FromActivityName = "Surgery End", ToActivityName = "Anaesthesia End" },
		new CapacityProcessStep { Label = "Room Clearance", FromActivityName = "Anaesthesia End", ToActivityName = "Out of Room" },
		new CapacityProcessStep { Label = "Transfer to PACU", FromActivityName = "Out of Room", ToActivityName = "PACU In" },
		new CapacityProcessStep { Label = "Recovery", FromActivityName = "PACU In", ToActivityName = "PACU Out" },
	};
}
