/*
 * Counts events by a value of the case they belong to, so each case's value is weighted by its
 * number of events. It returns value, count and fraction rows sorted by count, with no row limit.
 * Calculate rejects a null CaseColumnName and numeric or unknown column types before grouping
 * every event in the view. The column name is the only setting saved and loaded as JSON.
 * GetValidCaseColumns lists the usable case columns.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using Log = valdetor.SuperLogging.Log;


namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class CalculatorEventFrequencyByCaseColumn : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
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

		public CalculatorEventFrequencyByCaseColumn( string caseColumnName )
		{
			CaseColumnName = caseColumnName;
		}

		public CalculatorEventFrequencyByCaseColumn()
		{
		}

		public string CaseColumnName { get; set; }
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
			// Only null is rejected here; an empty name goes on to GetColumn.
			ArgumentNullException.ThrowIfNull( CaseColumnName, "CaseColumnName" );
			var column = caseView.CaseTable.GetColumn( CaseColumnName );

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
					// Each event is keyed by its owning case's value. For case A with value x and
					// 3 events, and case B with value y and 1 event, x gets 3 (0.75) and y gets 1
					// (0.25).
					var values = caseView.GetAllEvents()
						.GroupBy( e => e.GetCase().GetValue( CaseColumnName ) )
						.Select( grp => new ColumnFrequency { Value = string.Format( "{0}", grp.Key ), Count = grp.Count() } );

					var log = caseView.CaseTable.Log;

					var returnTable = new DataTable();
					returnTable.Columns.Add( CaseColumnName, typeof( string ) );
					returnTable.Columns.Add( "Count", typeof( long ) );
					returnTable.Columns.Add( "Percent", typeof( double ) );

					// values is a deferred query, so the Sum and the ordered loop each walk
					// GetAllEvents and regroup.
					var sum = values.Sum( p => p.Count );
					var frequency = values.OrderByDescending( p => p.Count );
					foreach (var item in frequency)
					{
						var newRow = returnTable.NewRow();
						newRow[CaseColumnName ?? string.Empty] = item.Value;
						newRow.SetField( "Count", item.Count );
						// Percent is a fraction between 0 and 1 of all events in the view.
						newRow.SetField( "Percent", item.Count / (double)sum );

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
						Log.Error( ex, ex.Message ?? "" );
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
			// Only CaseColumnName is copied; a null deserialization result leaves it unchanged.
			var settings = JsonConvert.DeserializeObject<CalculatorEventFrequencyByCaseColumn>( text );
			if (settings != null)
			{
				CaseColumnName = settings.CaseColumnName;
			}
		}

		#region Static Functions
		/// <summary>
		/// Retrieves the valid case columns that can be used for frequency analysis.
		/// </summary>
		/// <param name="caseView">The case view containing the case table.</param>
		/// <returns>An array of valid case column names.</returns>
		public static string[] GetValidCaseColumns( SuperCaseView caseView)
		{
			// Offers visible String, Boolean, DateTime and TimeSpan case columns, excluding the
			// case id column.
			return caseView.CaseTable.ColumnList.Where( column => (column.DataType == Model.TypeEnum.String || column.DataType == Model.TypeEnum.Boolean || column.DataType == Model.TypeEnum.DateTime || column.DataType == Model.TypeEnum.TimeSpan) 
            && column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName
            && column.Hidden == false).Select( column => column.ColumnName).ToArray();
		}
		#endregion Static Functions
	}
}
