using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
	/// <summary>
	/// Filters out cases or events by a column value
	/// </summary>
	public sealed partial class FilterAttribute : IFilter
	{
		#region Properties

		/// <summary>
		/// Defines the units for TimeSpan values when comparing a number column against
		/// a TimeSpan value from a Calculator.DifferenceBetween().
		/// For example, when GroupDurationAfterX has TimeSpan units Seconds, but values are stored in milliseconds,
		/// the filter will convert the calculator's TimeSpan value to the specified units before comparing.
		/// Defaults to cyraNex.TimeSpanDurationTypeEnum.Milliseconds.
		/// </summary>
		public TimeSpanDurationTypeEnum TimeSpanUnits { get; set; } = TimeSpanDurationTypeEnum.Milliseconds;

		#endregion

		#region Abstract Implementation

		/// <summary>
		/// Load the settings from the text string.
		/// </summary>
		/// <param name="text">The serialized settings</param>
		public void LoadSettingsFromText( string text )
		{
			// The settings are read into a temporary FilterAttribute and then copied field by
			// field, so this instance keeps its identity and its event subscribers.
			var settings = JsonConvert.DeserializeObject<FilterAttribute>( text );
			if ( settings == null )
				throw new FilterErrorException( "Failed to deserialize FilterAttribute settings" );

			this.ColumnName = settings.ColumnName;
			this.CompareMethod = settings.CompareMethod;
			this.RemoveFilter = settings.RemoveFilter;
			this.ActivityNameIfEventAttribute = settings.ActivityNameIfEventAttribute;
			this.TimeSpanUnits = settings.TimeSpanUnits;

			// Convert the stored JsonElement values back to proper primitive types using type hint.
			// We use dynamic dispatch to ensure overload resolution is based on the runtime type (JsonElement),
			// not the static type. Without this, C# would statically select LoadPrimitive(object value)
			// and always call JsonElement.ToString() instead of the correct typed overload.
			// See: https://learn.microsoft.com/en-us/dotnet/csharp/advanced-topics/interop/using-type-dynamic
			this.CompareValue = JsonHelper.ConvertToProperType( (dynamic)settings.CompareValue, settings.CompareValueType );
			// The array, lower and upper values are converted the same way, each with its own
			// hint. A hint saved from a value of one type is needed to get that type back.
			this.CompareArray = JsonHelper.ConvertToProperType( (dynamic)settings.CompareArray, settings.CompareArrayType );
			this.LowerValue = JsonHelper.ConvertToProperType( (dynamic)settings.LowerValue, settings.LowerValueType );
			this.UpperValue = JsonHelper.ConvertToProperType( (dynamic)settings.UpperValue, settings.UpperValueType );

			// The type hints are copied after the conversions above, which read them from the
			// deserialized settings rather than from this instance.
			this.CompareValueType = settings.CompareValueType;
			this.CompareArrayType = settings.CompareArrayType;
			this.LowerValueType = settings.LowerValueType;
			this.UpperValueType = settings.UpperValueType;
		}

		/// <summary>
		/// Indicates if the compare method is an exact match (Equal or IsOneOf).
		/// </summary>
		/// <returns>True if the compare method is Equal or IsOneOf</returns>
		public bool IsExactMatchCompareMethod()
		{
			return this.CompareMethod == CompareMethodEnum.Equal || this.CompareMethod == CompareMethodEnum.IsOneOf;
		}

		/// <summary>
		/// Save the settings as a string
		/// </summary>
		/// <returns>The serialized settings</returns>
		public string SaveSettingsToString()
		{
			// Set the type hints based on the actual stored values
			this.CompareValueType = JsonHelper.GetJsonType( (dynamic)this.CompareValue );
			this.CompareArrayType = JsonHelper.GetJsonType( (dynamic)this.CompareArray );
			this.LowerValueType = JsonHelper.GetJsonType( (dynamic)this.LowerValue );
			this.UpperValueType = JsonHelper.GetJsonType( (dynamic)this.UpperValue );

			// Serializes this whole instance, so the hint properties set above are written next to
			// their values.
			return ValdetorJson.SerializeObject( this );
		}

		#endregion

		private static bool IsValidType( TypeEnum typeEnum )
		{
			if ( typeEnum == TypeEnum.Int32
					|| typeEnum == TypeEnum.Double
					|| typeEnum == TypeEnum.String
					|| typeEnum == TypeEnum.Int64
					|| typeEnum == TypeEnum.DateTime
					|| typeEnum == TypeEnum.TimeSpan
					|| typeEnum == TypeEnum.TimeSpan
					|| typeEnum == TypeEnum.Boolean
					|| typeEnum == TypeEnum.DateTime )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets a collection of valid columns that the user can use for this filter (on this dataset)
		/// </summary>
		/// <param name="caseView">The source view</param>
		/// <returns>The visible columns of a supported type, ordered by display name</returns>
		public static SuperColumn[] GetValidColumns( SuperCaseView caseView )
		{
			// Boolean is accepted by IsValidType but is not offered here, so boolean columns are
			// never listed as choices.
			return caseView.Log.GetAllColumns().Where( column => ( column.Hidden == false )
				&& ( column.DataType == TypeEnum.String
				|| column.DataType == TypeEnum.Int32
				|| column.DataType == TypeEnum.Double
				|| column.DataType == TypeEnum.TimeSpan
				|| column.DataType == TypeEnum.DateTime
				|| column.DataType == TypeEnum.TimeSpan
				|| column.DataType == TypeEnum.Int64
				|| column.DataType == TypeEnum.DateTime ) ).OrderBy( p => p.DisplayName ).ToArray();
		}

		/// <summary>
		/// Get the valid compare methods for the supplied column list + table in a view
		/// </summary>
		/// <param name="caseView">The source view</param>
		/// <param name="columnName">The column in question</param>
		/// <returns>The compare methods allowed for the column's data type</returns>
		public static CompareMethodEnum[] GetValidCompareMethods( SuperCaseView caseView, string columnName )
		{
			var results = new List<CompareMethodEnum>();

			// A column name found in both tables resolves to the case table, because the case
			// table is checked first.
			var isCaseColumn = caseView.CaseTable.HasColumn( columnName );
			var isEventColumn = caseView.Log.EventTable.HasColumn( columnName );
			var dataType = TypeEnum.String;

			if ( isCaseColumn )
				dataType = caseView.CaseTable.GetColumn( columnName ).DataType;
			else if ( isEventColumn )
				dataType = caseView.CaseTable.Log.EventTable.GetColumn( columnName ).DataType;
			else
				return Array.Empty<CompareMethodEnum>();

			switch ( dataType )
			{
				case TypeEnum.String:
					results.Add( CompareMethodEnum.Equal );
					results.Add( CompareMethodEnum.NotEqual );
					results.Add( CompareMethodEnum.BeginsWith );
					results.Add( CompareMethodEnum.EndsWith );
					results.Add( CompareMethodEnum.IsOneOf );
					results.Add( CompareMethodEnum.Contains );
					break;
				case TypeEnum.Int32:
				case TypeEnum.Int64:
					results.Add( CompareMethodEnum.Equal );
					results.Add( CompareMethodEnum.GreaterThan );
					results.Add( CompareMethodEnum.GreaterThanOrEqual );
					results.Add( CompareMethodEnum.LessThan );
					results.Add( CompareMethodEnum.LessThanOrEqual );
					// IsOneOf is offered only for strings and integer types, where exact equality
					// of listed values is meaningful.
					results.Add( CompareMethodEnum.IsOneOf );
					results.Add( CompareMethodEnum.Between );
					break;
				case TypeEnum.Double:
				case TypeEnum.TimeSpan:
					results.Add( CompareMethodEnum.Equal );
					results.Add( CompareMethodEnum.GreaterThan );
					results.Add( CompareMethodEnum.GreaterThanOrEqual );
					results.Add( CompareMethodEnum.LessThan );
					results.Add( CompareMethodEnum.LessThanOrEqual );
					results.Add( CompareMethodEnum.Between );
					break;
				case TypeEnum.DateTime:
					results.Add( CompareMethodEnum.Equal );
					results.Add( CompareMethodEnum.GreaterThan );
					results.Add( CompareMethodEnum.GreaterThanOrEqual );
					results.Add( CompareMethodEnum.LessThan );
					results.Add( CompareMethodEnum.LessThanOrEqual );
					results.Add( CompareMethodEnum.DayEqual );
					results.Add( CompareMethodEnum.DayGreaterThan );
					results.Add( CompareMethodEnum.DayGreaterThanOrEqual );
					results.Add( CompareMethodEnum.DayLessThan );
					results.Add( CompareMethodEnum.DayLessThanOrEqual );
					results.Add( CompareMethodEnum.Between );
					break;
				case TypeEnum.Boolean:
					results.Add( CompareMethodEnum.Equal );
					break;
			}

			return results.ToArray();
		}

		/// <summary>
		/// Get the existing values for a column
		/// </summary>
		/// <param name="caseView">The source view</param>
		/// <param name="columnName">The column in question</param>
		/// <param name="maxRows">The maximum number of values to return</param>
		/// <returns>A array of values (converted to a string)</returns>
		public static object[] GetExistingValues( SuperCaseView caseView, string columnName, int maxRows )
		{
			if ( caseView.CaseTable.HasColumn( columnName ) )
			{
				var values = new CalculatorCaseFrequencyByCaseColumn( columnName, maxRows );
				var data = values.Calculate( caseView ).GetFirstTable();

				// Only the first column of the frequency table is read, as a string, so the
				// suggestions are the distinct values as text whatever the column's data type.
				return data.AsEnumerable().Select( row => row.Field<string>( 0 ) ).ToArray();
			}

			// Unlike GetValidCompareMethods, an unknown column here throws instead of returning an
			// empty result.
			if ( !caseView.CaseTable.Log.EventTable.HasColumn( columnName ) )
				throw new ArgumentException( "columnName" );

			{
				var values = new CalculatorEventFrequencyByEventColumn( columnName, maxRows );
				var data = values.Calculate( caseView ).GetFirstTable();

				return data.AsEnumerable().Select( row => row.Field<string>( 0 ) ).ToArray();
			}
		}

		/// <summary>
		/// Get the current list of activity infos in the case view.
		/// </summary>
		/// <param name="caseView">The view to look at</param>
		/// <returns>The activity infos of the view</returns>
		public static SuperActivityInfo[] GetValidActivityInfos( SuperCaseView caseView )
		{
			return caseView.GetAllActivityInfos();
		}

		/// <summary>
		/// Calls the progress event with no issue if the progress method is not set (OR has an exception)
		/// </summary>
		/// <param name="percent">The percent to fire in the event</param>
		public void SafelyFireProgressEvent( int percent )
		{
			try
			{
				// Values above 100 are clamped so listeners never see more than 100 percent.
				// Negative values are passed on unchanged.
				if ( percent > 100 )
				{
					percent = 100;
				}

				// Exceptions from a subscriber are logged and swallowed, so a failing progress
				// handler cannot abort the filter.
				ProgressEvent?.Invoke( this, percent );
			}
			catch ( Exception error )
			{
				valdetor.SuperLogging.Log.Error( error, error.Message ?? "" );
			}
		}

		/// <summary>
		/// Gets the levenshtein distance (the number of changes one string would
		/// have to make to another.
		/// Used to give a user suggestions of column names.
		/// </summary>
		/// <param name="source">The source string, generally the one the user is typing in.</param>
		/// <param name="target">The target string, generally the one in the list of names.</param>
		/// <returns>The distance (changes).</returns>
		private static int GetLevenshteinDistance( string source, string target )
		{
			// Empty or null strings are handled first. The distance is then the other string's
			// length, and 0 when both are empty.
			if ( string.IsNullOrEmpty( source ) )
			{
				if ( !string.IsNullOrEmpty( target ) )
					return target.Length;

				return 0;
			}

			if ( string.IsNullOrEmpty( target ) )
				return source.Length;

			var sourceWordCount = source.Length;
			var targetWordCount = target.Length;

			// Step 1

			var distance = new int[ sourceWordCount + 1, targetWordCount + 1 ];

			// Fills the first column with 0..sourceLength, the cost of deleting every source
			// character; the increment runs in the loop header, so the body is empty.
			for ( var i = 0; i <= sourceWordCount; distance[ i, 0 ] = i++ ) ;

			// Fills the first row with 0..targetLength, the cost of inserting every target
			// character. Together with the column this gives the base cases the inner loops build
			// on.
			for ( var j = 0; j <= targetWordCount; distance[ 0, j ] = j++ ) ;

			for ( int i = 1; i <= sourceWordCount; i++ )
			{
				for ( int j = 1; j <= targetWordCount; j++ )
				{
					// Step 3

					var cost = ( target[ j - 1 ] == source[ i - 1 ] ) ? 0 : 1;

					// Step 4

					distance[ i, j ] = Math.Min( Math.Min( distance[ i - 1, j ] + 1, distance[ i, j - 1 ] + 1 ), distance[ i - 1, j - 1 ] + cost );
				}
			}

			return distance[ sourceWordCount, targetWordCount ];
		}
	}
}
