/*
 * Builds a table of how many cases start with each value of a chosen event column, read from the
 * first entry of each case's event array. Calculate checks its inputs and groups the cases that
 * have events. It then fills rows of value, count and fraction of counted cases, ordered by count,
 * with no row limit. EventColumnName is the only setting, saved and loaded as JSON.
 * GetValidEventColumns supplies candidate column names from the log's event table.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Log = valdetor.SuperLogging.Log;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	/// <summary>
	/// Enumerate cases by the value of a chosen event column on the FIRST event of each
	/// case. No filter - every case is counted. Used for "case start activity" distributions
	/// like BPMN Mining's "Start Activity Changes" metric.
	/// </summary>
	public class CalculatorCaseFrequencyByFirstEvent : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
		/// <summary>
		/// Raised only once, with 100, after the table is filled.
		/// </summary>
		public event CalculateProgressChangedEventHandler ProgressEvent;

		public CalculatorResult IsCaseViewValid( SuperCaseView caseView )
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

		public CalculatorCaseFrequencyByFirstEvent( string eventColumnName )
		{
			EventColumnName = eventColumnName;
		}

		public CalculatorCaseFrequencyByFirstEvent()
		{
		}

		public string EventColumnName { get; set; }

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
			// All three checks run before any grouping, and each throws InvalidOperationException;
			// an empty EventColumnName is rejected as well as a null one.
			if (caseView == null)
				throw new InvalidOperationException( "CalculatorCaseFrequencyByFirstEvent cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view." );
			if (caseView.CaseTable == null)
				throw new InvalidOperationException( "CalculatorCaseFrequencyByFirstEvent cannot run: case view has no CaseTable. The parent block emitted an incomplete case view - re-run the parent block and verify it produced data." );
			if (string.IsNullOrEmpty( EventColumnName ))
				throw new InvalidOperationException( "CalculatorCaseFrequencyByFirstEvent cannot run: EventColumnName is not configured. Set EventColumnName to the activity column you want to group by." );
			// Tally the first event's column value across ALL cases. Cases without events are
			// skipped (no first event to report on).
			var values = caseView.Rows
				.Where( t => t.Events != null && t.Events.Length > 0 )
				.GroupBy( t => t.Events[0].GetValue( EventColumnName ) )
				.Select( grp => new KeyValuePair<object, int>( grp.Key, grp.Count() ) )
				.ToList();

			var log = caseView.CaseTable.Log;

			var returnTable = new DataTable( "CaseFrequencyByFirstEvent" );
			returnTable.Columns.Add( "Value", typeof( string ) );
			returnTable.Columns.Add( "Count", typeof( long ) );
			returnTable.Columns.Add( "Percent", typeof( double ) );

			// The sum counts only cases that have events. With 10 cases of which 2 have none, a
			// value found on 6 first events gets 6 / 8 = 0.75.
			var sum = values.Sum( p => p.Value );
			foreach (var item in values.OrderByDescending( p => p.Value ))
			{
				var newRow = returnTable.NewRow();
				// A null key is stored as DBNull; other keys go into the string-typed Value
				// column.
				newRow["Value"] = item.Key ?? DBNull.Value;
				newRow["Count"] = item.Value;
				// Percent is a fraction between 0 and 1 of the counted cases.
				newRow["Percent"] = item.Value / (double)sum;
				returnTable.Rows.Add( newRow );
			}

			// A failing progress handler is logged and swallowed, so the result is still returned.
			try
			{
				ProgressEvent?.Invoke( 100 );
			}
			catch (Exception ex)
			{
				Log.Error( ex, ex.Message ?? "" );
			}

			return new CalculatorOutputBase( GetType().Name ?? "", null, returnTable );
		}
		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject( this );
		}

		public void LoadSettingsFromText( string text )
		{
			// Only EventColumnName is copied; a null deserialization result leaves it unchanged.
			var settings = JsonConvert.DeserializeObject<CalculatorCaseFrequencyByFirstEvent>( text );
			if (settings != null)
			{
				EventColumnName = settings.EventColumnName;
			}
		}

		#region Static Functions
		/// <summary>
		/// Returns the event columns usable as the group-by value (string/bool -
		/// excludes decimal which has no meaningful grouping semantics, and hidden columns).
		/// </summary>
		public static string[] GetValidEventColumns( SuperCaseView caseView )
		{
			// Unlike Calculate, this method reports a missing view or case table as
			// ArgumentNullException.
			if (caseView == null)
				throw new ArgumentNullException( nameof( caseView ) );
			if (caseView.CaseTable == null)
				throw new ArgumentNullException( "caseView.CaseTable", "caseView.CaseTable is null" );
			// Columns come from the log's event table, not the case table. Only visible String or
			// Boolean columns are listed, although Calculate itself checks no column type.
			return caseView.CaseTable.Log.EventTable.ColumnList
				.Where( column => (column.DataType == Model.TypeEnum.String
					|| column.DataType == Model.TypeEnum.Boolean)
					&& column.Hidden == false )
				.Select( column => column.ColumnName )
				.ToArray();
		}
		#endregion Static Functions
	}
}
