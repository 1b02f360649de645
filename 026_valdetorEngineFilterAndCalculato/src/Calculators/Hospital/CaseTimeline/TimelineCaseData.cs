/*
 * One case as placed in a resource's day: its position, patient and procedure attributes,
 * in/out-room times and the step segments between them.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Hospital.CaseTimeline
{
	public class TimelineCaseData
	{
		public int CaseIndex { get; set; }
		public string ProcedureCode { get; set; }
		public string Specialty { get; set; }
		public string CaseType { get; set; }
		public string Age { get; set; }
		public string Sex { get; set; }
		public DateTime? InRoomTime { get; set; }
		public DateTime? OutRoomTime { get; set; }
		public List<TimelineSegment> Segments { get; set; } = new List<TimelineSegment>();
	}
}
