/*
 * Counts all events in the view by the minute component of their time, 0 to 59. It returns one row
 * per minute that occurs, in ascending minute order, with the count and the fraction of all
 * events. The calculator has no settings, so save returns an empty string and load ignores its
 * text.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using System.Data;
using System.Linq;
using valdetor.Engine.Helpers;
using System;
using Log = valdetor.SuperLogging.Log;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class CalculatorEventFrequencyByMinuteOfHour : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
		public event CalculateProgressChangedEventHandler ProgressEvent;

		public CalculatorResult IsCaseViewValid( SuperCaseView caseView )
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

		public string ToEnglish( SuperCaseView caseView )
		{
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest( SuperCaseView caseView )
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		public CalculatorOutputBase Calculate( SuperCaseView caseView )
		{
			// Minutes with no events get no row. For events at 10:05, 11:05 and 10:30, the rows
			// are minute 5 with 2 (0.667) and minute 30 with 1 (0.333).
			var values = caseView.GetAllEvents()
				.GroupBy( e => e.Time.Minute )
				.Select( grp => new { Minute = grp.Key, Count = grp.Count() } );

				var log = caseView.CaseTable.Log;

				var returnTable = new DataTable();
				returnTable.Columns.Add( "Minute", typeof( int ) );
				returnTable.Columns.Add( "Count", typeof( long ) );
				returnTable.Columns.Add( "Percent", typeof( double ) );
				// values is a deferred query, so the Sum and the ordered loop each walk
				// GetAllEvents and regroup.
				var sum = values.Sum( p => p.Count );
				foreach ( var item in values.OrderBy(p => p.Minute))
				{
					var newRow = returnTable.NewRow();
					newRow.SetField( "Minute", item.Minute );
					newRow.SetField( "Count", item.Count );
					newRow.SetField( "Percent", (item.Count / ( double ) sum) );

					returnTable.Rows.Add( newRow );
				}

				// A failing progress handler is logged and swallowed, so the table is still
				// returned.
				try
				{
					ProgressEvent?.Invoke( 100 );
				}
				catch ( Exception ex )
				{
					Log.Error( ex, ex.Message ?? "" );
				}

				return new CalculatorOutputBase( GetType().Name ?? "", null, returnTable );
		}

		public string SaveSettingsToString()
		{
			return string.Empty;
		}

		public void LoadSettingsFromText( string text )
		{
		}
	}
}
