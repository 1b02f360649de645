using System.Collections.Generic;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport;

/// <summary>
/// The operating theatre journey the procedure report reads: the activities a case passes, in the
/// order ProcedureReportComputer reads them, with one timed step between each two that follow; and
/// the site's rooms the capacity, PACU and flow timeline reports group cases by.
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

	/// <summary>
	/// The case attribute naming the room a case was done in, e.g. "OR1_ROOM".
	/// </summary>
	public const string RoomColumnName = "PROCEDURAL_ROOM";

	/// <summary>
	/// The site's operating theatres (source room type "OR" of the PACU report).
	/// </summary>
	public static List<string> OrRooms { get; } = new List<string>
	{
		"OR1_ROOM", "OR2_ROOM", "OR3_ROOM", "OR4_ROOM", "OR5_ROOM", "OR6_ROOM", "OR7_ROOM", "OR8_ROOM",
	};

	/// <summary>
	/// The site's procedure (endoscopy) rooms (source room type "END" of the PACU report).
	/// </summary>
	public static List<string> ProcedureRooms { get; } = new List<string>
	{
		"END1_ROOM", "END2_ROOM", "END3_ROOM", "END4_ROOM",
	};

	/// <summary>
	/// Capacity of the operating theatres: time in the room (In Room to Out of Room) per theatre,
	/// elective share from CASE_TYPE, case mix by SPECIALTY.
	/// </summary>
	public static CapacityReportConfig CreateOtCapacityConfig(string title) => CreateRoomConfig(title, OrRooms);

	public static CapacityReportConfig CreateProcedureCapacityConfig() =>
		CreateRoomConfig("Procedure Room Capacity Report", ProcedureRooms);

	private static CapacityReportConfig CreateRoomConfig(string title, List<string> rooms) => new CapacityReportConfig
	{
		ReportTitle = title,
		ResourceTerm = "Room",
		ResourceColumnName = RoomColumnName,
		ResourceFilter = new List<string>(rooms),
		CategoryColumnName = "CASE_TYPE",
		SpecialtyColumnName = "SPECIALTY",
		InResourceActivityName = "In Room",
		OutResourceActivityName = "Out of Room",
		Steps = new List<CapacityProcessStep>(OtSteps),
	};

	/// <summary>
	/// "OR" for an operating theatre, "END" for a procedure room, "Other" for any other room or none.
	/// </summary>
	public static string RoomType(string? room) =>
		room != null && OrRooms.Contains(room) ? "OR" : room != null && ProcedureRooms.Contains(room) ? "END" : "Other";
}
