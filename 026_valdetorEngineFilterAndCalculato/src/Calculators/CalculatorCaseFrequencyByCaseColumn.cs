/*
 * Counts how many cases carry each value of one case column and returns a table of value, count
 * and share, most frequent first, cut to MaxRows rows. Calculate first looks up the column's type
 * and rejects numeric and unknown columns, then groups the view's case rows by their value. The
 * two settings, CaseColumnName and MaxRows, round-trip through SaveSettingsToString and
 * LoadSettingsFromText. GetValidCaseColumns lists the column names a caller can offer for
 * CaseColumnName.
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
	public class CalculatorCaseFrequencyByCaseColumn : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
		/// <summary>
		/// Raised only once, with 100, after the result table is filled; there is no intermediate
		/// progress.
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
		/// A maxRows of zero or less means Calculate returns every value with no row limit.
		/// </summary>
		public CalculatorCaseFrequencyByCaseColumn( string caseColumnName, int maxRows = 100 )
		{
			CaseColumnName = caseColumnName;
			MaxRows = maxRows;
		}

		public CalculatorCaseFrequencyByCaseColumn()
		{
			MaxRows = 100;
		}

		public string CaseColumnName { get; set; }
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
			var caseColumnName = CaseColumnName ?? string.Empty;
			var column = caseView.CaseTable.GetColumn( caseColumnName );
			// Double, Int32 and Unknown columns throw ArgumentException; every other type,
			// including TimeSpan through the default branch, is grouped.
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
					// string.Format turns each key into text, so a null value shows as an empty
					// string, although it still forms its own group apart from real empty strings.
					var values = caseView.Rows
						.GroupBy( c => c.GetValue( CaseColumnName ) )
						.Select( grp => new ColumnFrequency { Value = string.Format( "{0}", grp.Key ), Count = grp.Count() } )
						.ToArray();

					var log = caseView.CaseTable.Log;

					var returnTable = new DataTable();
					returnTable.Columns.Add( CaseColumnName, typeof( string ) );
					returnTable.Columns.Add( "Count", typeof( long ) );
					returnTable.Columns.Add( "Percent", typeof( double ) );

					// The sum covers all groups before the MaxRows cut. With counts 5, 3 and 2 and
					// MaxRows 2, the table holds 0.5 and 0.3, so the shares no longer add up to 1.
					var sum = values.Sum( p => p.Count );
					var frequency = MaxRows > 0
						? values.OrderByDescending( p => p.Count ).Take( MaxRows )
						: values.OrderByDescending( p => p.Count );
					foreach (var item in frequency)
					{
						var newRow = returnTable.NewRow();
						newRow[CaseColumnName ?? string.Empty] = item.Value;
						newRow.SetField( "Count", item.Count );
						// Percent is a fraction between 0 and 1, not multiplied by 100.
						newRow.SetField( "Percent", item.Count / (double)sum );

						returnTable.Rows.Add( newRow );
					}

					// A failing progress handler is logged and swallowed, so the computed table is
					// still returned.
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
			// Only the two settings are copied from the deserialized object; a null result leaves
			// the current settings unchanged.
			var settings = JsonConvert.DeserializeObject<CalculatorCaseFrequencyByCaseColumn>( text );
			if (settings != null)
			{
				CaseColumnName = settings.CaseColumnName;
				MaxRows = settings.MaxRows;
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
			// Offers visible String, Boolean, DateTime and TimeSpan columns other than the case id
			// column; all of these types pass the type check in Calculate.
			return caseView.CaseTable.ColumnList.Where( column => (column.DataType == Model.TypeEnum.String || column.DataType == Model.TypeEnum.Boolean || column.DataType == Model.TypeEnum.DateTime || column.DataType == Model.TypeEnum.TimeSpan) 
            && column.Hidden == false
            && column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName).Select( column => column.ColumnName).ToArray();
		}
		#endregion Static Functions
	}
}
