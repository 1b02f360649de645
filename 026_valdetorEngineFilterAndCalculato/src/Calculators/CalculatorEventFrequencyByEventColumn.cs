/*
 * Counts how many events in the view carry each value of one event column. It returns up to
 * MaxRows rows of value, count and percentage, most frequent first. The column is looked up in the
 * log's event table, numeric and unknown types are rejected, and every event from GetAllEvents is
 * grouped by its text value. EventColumnName and MaxRows are the saved and loaded settings.
 * GetValidEventColumns lists the visible event columns whose types pass the check.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;


namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class CalculatorEventFrequencyByEventColumn : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
		/// <summary>
		/// Raised only once, with 100, after the table is built.
		/// </summary>
		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Check that the caseview is valid and the calculator can be executed on it
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public CalculatorResult IsCaseViewValid( SuperCaseView caseView )
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

		/// <summary>
		/// A maxRows of zero or less means Calculate returns every value.
		/// </summary>
		public CalculatorEventFrequencyByEventColumn( string eventColumnName, int maxRows = 100 )
		{
			EventColumnName = eventColumnName;
			MaxRows = maxRows;
		}

		public CalculatorEventFrequencyByEventColumn()
		{
			MaxRows = 100;
		}

		public string EventColumnName { get; set; }
		public int MaxRows { get; set; }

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
			// Only null is rejected; an empty name goes on to the event table lookup.
			if (EventColumnName == null)
				throw new ArgumentException( "EventColumnName cannot be null" );


			var column = caseView.CaseTable.Log.EventTable.GetColumn( EventColumnName );

			// Double, Int32 and Unknown throw ArgumentException; every other type, including
			// TimeSpan through the default branch, is grouped.
			switch (column.DataType)
			{
				case Model.TypeEnum.Double:
				case Model.TypeEnum.Unknown:
				case Model.TypeEnum.Int32:
					throw new ArgumentException( "Calculator_Frequency - Not a valid column type: " + column.ColumnName + ", Source: " + column.Source );
				case Model.TypeEnum.String:
				case Model.TypeEnum.DateTime:
				case Model.TypeEnum.Boolean:
				default:
					// string.Format turns each key into text, so a null value appears as an empty
					// string while still grouping apart from real empty strings.
					var values = caseView.GetAllEvents()
						.GroupBy( e => e.GetValue( EventColumnName ) )
						.Select( grp => new ColumnFrequency { Value = string.Format("{0}", grp.Key), Count = grp.Count() } )
						.ToArray();

					var log = caseView.CaseTable.Log;

					var returnTable = new DataTable( "EventFrequencyByColumn" );
					returnTable.Columns.Add( EventColumnName, typeof( string ) );
					returnTable.Columns.Add( "Count", typeof( long ) );
					returnTable.Columns.Add( "Percent", typeof( double ) );

					// The sum is taken over all groups before the MaxRows cut, so the shown
					// percentages can add up to less than 100.
					var sum = values.Sum( p => p.Count );
					var frequency = MaxRows > 0
						? values.OrderByDescending( p => p.Count ).Take( MaxRows )
						: values.OrderByDescending( p => p.Count );
					foreach ( var item in frequency )
					{
						var newRow = returnTable.NewRow();
						newRow[EventColumnName] = item.Value ?? (object)DBNull.Value;
						newRow.SetField( "Count", item.Count );
						// Unlike the other frequency calculators, Percent here is scaled to 0 to
						// 100 and rounded to two places: 1 event out of 3 gives 33.33.
						newRow.SetField( "Percent", Math.Round(item.Count / (double)sum * 100, 2 ) );

						returnTable.Rows.Add( newRow );
					}
					// A failing progress handler is logged and swallowed, so the table is still
					// returned.
					try
					{
						ProgressEvent?.Invoke( 100 );
					}
					catch (Exception ex)
					{
						valdetor.SuperLogging.Log.Error( ex, ex.Message ?? "" );
					}

					return new CalculatorOutputBase( GetType().Name ?? "", null, returnTable );
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject( this );
		}

		public void LoadSettingsFromText( string text )
		{
			// Both settings are copied; a null deserialization result leaves them unchanged.
			var settings = JsonConvert.DeserializeObject<CalculatorEventFrequencyByEventColumn>( text );
			if (settings != null)
			{
				EventColumnName = settings.EventColumnName;
				MaxRows = settings.MaxRows;
			}
		}

		#region Static Functions
		/// <summary>
		/// Retrieves the valid event columns that can be used for frequency analysis.
		/// </summary>
		/// <param name="caseView">The case view containing the case table.</param>
		/// <returns>An array of valid event column names.</returns>
		public static string[] GetValidEventColumns( SuperCaseView caseView )
		{
			// Lists visible String, Boolean, DateTime and TimeSpan event columns; unlike the case
			// column lists, no id column is excluded.
			return caseView.CaseTable.Log.EventTable.ColumnList.Where( column => (column.DataType == Model.TypeEnum.String 
			|| column.DataType == Model.TypeEnum.Boolean
			|| column.DataType == Model.TypeEnum.DateTime
			|| column.DataType == Model.TypeEnum.TimeSpan)
            && column.Hidden == false).Select( column => column.ColumnName ).ToArray();
		}

		#endregion Static Functions
	}
}
