using System;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Durations
{
	/// <summary>
	/// One case with the two events a duration runs between.
	/// </summary>
	public class EventsDuration
	{
		public SuperCaseRow Case { get; set; }

		public SuperEventRow StartEvent { get; set; }

		public SuperEventRow EndEvent { get; set; }

		/// <summary>Null leaves the working-calendar choice to the log.</summary>
		public bool? UseWorkingCalendar { get; set; }

		/// <summary>The time from the start event to the end event, through the log's working calendar when it applies.</summary>
		public TimeSpan Duration => WorkingCalendarCalculator.CalculateDuration(StartEvent.Time, EndEvent.Time, Case.GetLog(), UseWorkingCalendar);
	}
}
