/*
 * Computes counts, percentages and statistics over a set of case rows or event rows, with the
 * statistics coming from SuperStatistics.Aggregate. AggregateCases and AggregateEvents are the
 * entry points. Each one answers Count, CountEvents and PercentCases itself. For any other
 * function it looks up the value column in the log and passes the work to a case-level or
 * event-level helper, chosen by the column's Source. Each helper has one overload for case rows
 * and one for event rows, and C# picks between them by the element type of the sequence passed.
 * SafeAggregate is a separate path that reduces a sequence of dynamic values to a single double.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.Helpers
{
	/// <summary>
	/// Holds no state; every member is static.
	/// </summary>
	public class AggregateHelper
	{
		/// <summary>
		/// Turns loosely typed values into doubles based on valuesDataType, then aggregates them;
		/// for non-numeric or unhandled types it returns 0 instead of throwing.
		/// </summary>
		public static double SafeAggregate(IEnumerable<dynamic> dynamicValues, valdetor.Engine.Model.TypeEnum valuesDataType, EnumAggregateFunction function, TimeSpanDurationTypeEnum durationType = TimeSpanDurationTypeEnum.Raw)
		{
			IEnumerable<double> values = null;

			switch (valuesDataType)
			{
				case valdetor.Engine.Model.TypeEnum.Int64:
				case valdetor.Engine.Model.TypeEnum.Double:
				case valdetor.Engine.Model.TypeEnum.Single:
				case valdetor.Engine.Model.TypeEnum.Int32:
					// Null entries are dropped before the cast, and the dynamic cast converts each
					// value at runtime, so both integer and floating values end up as double.
					values = dynamicValues.Where(v => v != null).Select(v => (double)v);
					break;

				case valdetor.Engine.Model.TypeEnum.TimeSpan:
					// A TimeSpan must be reduced to a number in a concrete unit by
					// DurationHelper.ConvertToValues, so the Raw and Auto duration types, which
					// name no unit, are rejected.
					if ((durationType == TimeSpanDurationTypeEnum.Raw) || (durationType == TimeSpanDurationTypeEnum.Auto))
					{
						throw new ArgumentException($"durationType: {durationType} isn't valid ");
					}
					values = DurationHelper.ConvertToValues(dynamicValues.ToArray(), durationType);
					break;

				case valdetor.Engine.Model.TypeEnum.Boolean:
				case valdetor.Engine.Model.TypeEnum.Unknown:
				case valdetor.Engine.Model.TypeEnum.DateTime:
					// These types are not aggregated at all and give 0.
					return 0;
			}

			// values stays null when no case above matched the type, and that also produces 0.
			return values == null ? 0 : SuperStatistics.Aggregate(values, function);
		}

		/// <summary>
		/// Aggregates over case rows; caseView is used only for the PercentCases denominator, and
		/// log is used only to look up the value column.
		/// </summary>
		public static AggregationResult AggregateCases(SuperCaseView caseView, IEnumerable<SuperCaseRow> cases, AggregationSettings aggregationSettings, SuperLog log)
		{
			if (aggregationSettings == null)
            {
				throw new ArgumentException("aggregationSettings == null");
			}

			// The result is built first so that it carries the settings and the cases; the
			// empty-input branch below returns a bare AggregationResult instead.
			var returnValue = new AggregationResult(aggregationSettings, cases);

			switch (aggregationSettings.AggregateFunction)
			{
				// So this is super easy, just return teh count of the number of cases
				case EnumAggregateFunction.Count:
					{
						// Count uses no column: it is simply the number of case rows passed in.
						returnValue.Value = cases.Count();
						returnValue.DataType = valdetor.Engine.Model.TypeEnum.Int64;
						return returnValue;
					}

				// diferent case, not applying to a column - we have to count the specific events
				case EnumAggregateFunction.CountEvents:
					{
						// With an activity name, only cases whose SelectSpecificEvents returns a
						// non-empty array contribute, and each event in that array is counted.
						// Example: 3 cases with 2, 0 and 1 matching events give 3.
						if (aggregationSettings.ActivityName != null)
						{
							// we have to use old fasioned linq to get the right selection
							IEnumerable<SuperEventRow> query = from c in cases
															   let events = c.SelectSpecificEvents(aggregationSettings.ActivityName)
															   where events != null && events.Length != 0
															   from e in events
															   select e;

							returnValue.Value = query.Count();
							returnValue.DataType = valdetor.Engine.Model.TypeEnum.Int64;
							return returnValue;
						}
						else
                        {
							// With no activity name, every event of every case is counted.
							returnValue.Value = cases.SelectMany(p => p.Events).Count();
							returnValue.DataType = valdetor.Engine.Model.TypeEnum.Int64;
							return returnValue;
						}
					}

				// this is a double percent, is the percent of the cases, but is expressed as a percentage
				case EnumAggregateFunction.PercentCases:
					{
						// This is a fraction of all rows in the case view, not multiplied by 100.
						// Example: 25 selected cases out of 200 rows gives 0.125.
						returnValue.Value = ((((double)cases.Count() / (double)caseView.Rows.Count)));
						returnValue.DataType = valdetor.Engine.Model.TypeEnum.Double;
						return returnValue;

					}

				default:
					{
						// Every other function needs a value column. This check runs before the
						// empty-input check, so a missing column name throws even when there are
						// no cases.
						if (aggregationSettings.ValueColumnName == null)
                        {
							throw new ArgumentException("aggregationSettings.ValueColumnName == null");
                        }

						// if we have no cases, just return no resutl.
						if ((cases == null) || (cases.Count() == 0))
						{
							return new AggregationResult();
						}

						// well this assumes they want to aggrggate a value, get the valure column object
						SuperColumn valueColumn = log.GetColumn(aggregationSettings.ValueColumnName);

						// looks like the column name doesn't exist in the case view.  This used to happen when a case or event like specified was deleted.
						if (valueColumn == null)
                        {
							// A column name the log cannot resolve produces the string "N/A" typed
							// Unknown rather than an exception.
							returnValue.Value = "N/A";
							returnValue.DataType = valdetor.Engine.Model.TypeEnum.Unknown;
							return returnValue;
                        }

						// Source decides whether the value is read from the case row itself or
						// from the case's events.
						if (valueColumn.Source == SourceEnum.Case)
						{
							var result = CaseAggregation(cases, aggregationSettings, valueColumn);
							returnValue.Value = result.value;
							returnValue.DataType = result.dataType;
						}
						else
						{
							var result = EventAgreggation(cases, aggregationSettings, valueColumn);
							returnValue.Value = result.value;
							returnValue.DataType = result.dataType;
						}
						return returnValue;
					}
			}
		}

		/// <summary>
		/// Aggregates an event-level column across the events of the given cases, choosing events
		/// by ActivityName (and, for numeric and TimeSpan columns, also by ActivitySelection).
		/// </summary>
		private static (object value, valdetor.Engine.Model.TypeEnum dataType) EventAgreggation(IEnumerable<SuperCaseRow> cases, AggregationSettings aggregationSettings, SuperColumn valueColumn)
		{
			if (aggregationSettings == null)
            {
				throw new ArgumentException("aggregationSettings == null");
			}

			if (valueColumn == null)
			{
				throw new ArgumentException("valueColumn == null");
			}

			if (valueColumn.ColumnName == null)
			{
				throw new ArgumentException("valueColumn.ColumnName == null");
			}

			// Both of the non-empty counts collect every non-null value from the selected events
			// of every case; cases with no selected events add nothing.
			if ((aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfNotEmptyValues) || (aggregationSettings.AggregateFunction == EnumAggregateFunction.DistinctCountOfNotEmptyValues))
			{
				var values = (from c in cases
							  let events = c.SelectSpecificEvents(aggregationSettings.ActivityName)
							  where events != null && events.Length != 0
							  from p in events
							  let value = p.GetValue(valueColumn.ColumnName)
							  where value != null
							  select value).ToArray();

				if (aggregationSettings.AggregateFunction == EnumAggregateFunction.DistinctCountOfNotEmptyValues)
				{
					// Distinct compares the boxed values with Equals. Example: values "a", "a",
					// "b" give 2 here, while the plain count would give 3.
					return (values.Distinct().Count(), valdetor.Engine.Model.TypeEnum.Int64);
				}
				else
				{
					if (aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfNotEmptyValues)
					{
						return (values.Length, valdetor.Engine.Model.TypeEnum.Int64);
					}
				}

				return (null, valdetor.Engine.Model.TypeEnum.Int64);
			}

			// Counts the selected events whose value in the column is null.
			if (aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfEmptyValues)
			{
				return ((from c in cases
						 let events = c.SelectSpecificEvents(aggregationSettings.ActivityName)
						 where events != null && events.Length != 0
						 from p in events
						 let value = p.GetValue(valueColumn.ColumnName)
						 where value == null
						 select value).Count(), valdetor.Engine.Model.TypeEnum.Int64);
			}

			switch (valueColumn.DataType)
			{
				case valdetor.Engine.Model.TypeEnum.Int64:
				case valdetor.Engine.Model.TypeEnum.Double:
				case valdetor.Engine.Model.TypeEnum.Single:
				case valdetor.Engine.Model.TypeEnum.Int32:
					// Numeric values come from SelectEventValues. The result is tagged Double
					// whatever the column's own numeric type is.
					var values = from c in cases
								 let eventValues = c.SelectEventValues(valueColumn.ColumnName, aggregationSettings.ActivitySelection, aggregationSettings.ActivityName)
								 where eventValues != null && eventValues.Any()
								 from value in eventValues
								 select value;

					return (SuperStatistics.Aggregate(values.ToArray(), aggregationSettings.AggregateFunction), valdetor.Engine.Model.TypeEnum.Double);

				case valdetor.Engine.Model.TypeEnum.TimeSpan:
					// TimeSpan values are aggregated by the TimeSpan overload of
					// SuperStatistics.Aggregate and keep the TimeSpan result type.
					var timespanValues = (from c in cases
										  let eventValues = c.SelectEventTimeSpans(valueColumn.ColumnName, aggregationSettings.ActivitySelection, aggregationSettings.ActivityName)
										  where eventValues.Any()
										  where eventValues != null
										  from value in eventValues
										  select value).ToArray();
					if (timespanValues != null)
					{
						return (SuperStatistics.Aggregate(timespanValues, aggregationSettings.AggregateFunction), valdetor.Engine.Model.TypeEnum.TimeSpan);
					}
					return (null, valdetor.Engine.Model.TypeEnum.TimeSpan);

				default:
					// Any column type not listed above, such as Boolean or DateTime, cannot be
					// aggregated and throws.
					throw new ArgumentException($"valueColumn.DataType: {valueColumn.DataType} isn't valid ");
			}
		}

		/// <summary>
		/// Aggregates a case-level column, reading one value per case row from the case row itself.
		/// </summary>
		private static (object value, valdetor.Engine.Model.TypeEnum dataType) CaseAggregation(IEnumerable<SuperCaseRow> cases, AggregationSettings aggregationSettings, SuperColumn valueCoumn)
		{
			if (aggregationSettings == null)
			{
				throw new ArgumentException("aggregationSettings == null");
			}

			if (valueCoumn == null)
			{
				throw new ArgumentException("valueCoumn == null");
			}

			if ((aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfNotEmptyValues) || (aggregationSettings.AggregateFunction == EnumAggregateFunction.DistinctCountOfNotEmptyValues))
			{
				var values = (from c in cases
							  let value = c.GetValue(valueCoumn.ColumnName)
							  where value != null
							  select value).ToArray();

				if (aggregationSettings.AggregateFunction == EnumAggregateFunction.DistinctCountOfNotEmptyValues)
				{
					return (values.Distinct().Count(), valdetor.Engine.Model.TypeEnum.Int64);
				}
				else
                {
					if (aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfNotEmptyValues)
					{
						return (values.Length, valdetor.Engine.Model.TypeEnum.Int64);
					}
				}
			}

			if (aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfEmptyValues)
            {
				// Counts the case rows whose value in the column is null.
				return ((from c in cases
						 let value = c.GetValue(valueCoumn.ColumnName)
						 where value == null
						 select c).ToArray().Length, valdetor.Engine.Model.TypeEnum.Int64);
			}

			// here is the count of distinct values
			if (aggregationSettings.AggregateFunction == EnumAggregateFunction.Count)
			{
				// For Count on a column, the result is the number of distinct non-null values, not
				// the number of rows. Example: values 1, 1, 2 and null give 2.
				return ((from c in cases
						 let value = c.GetValue(valueCoumn.ColumnName)
						 where value != null
						 select value).ToArray().Distinct().Count(), valdetor.Engine.Model.TypeEnum.Int64);
			}

			switch (valueCoumn.DataType)
			{
				case valdetor.Engine.Model.TypeEnum.Int64:
				case valdetor.Engine.Model.TypeEnum.Double:
				case valdetor.Engine.Model.TypeEnum.Single:
				case valdetor.Engine.Model.TypeEnum.Int32:
					// Rows whose value is null are skipped before the cast to double.
					var values = from row in cases
								 let value = row.GetValue(valueCoumn.ColumnName)
								 where value != null
								 select (double)value;


					return (SuperStatistics.Aggregate(values.ToArray(), aggregationSettings.AggregateFunction), valdetor.Engine.Model.TypeEnum.Double);

				case valdetor.Engine.Model.TypeEnum.TimeSpan:
					// The `as TimeSpan?` conversion gives null for a missing value or a
					// non-TimeSpan value, so those rows are skipped instead of causing an
					// exception.
					var timespanValues = (from row in cases
										  let value = row.GetValue(valueCoumn.ColumnName) as TimeSpan?
										  where value.HasValue
										  select value.Value).ToArray();
					if (timespanValues != null)
					{
						return (SuperStatistics.Aggregate(timespanValues, aggregationSettings.AggregateFunction), valdetor.Engine.Model.TypeEnum.TimeSpan);
					}
					return (null, valdetor.Engine.Model.TypeEnum.TimeSpan);

				default:
					// Any column type not listed above cannot be aggregated and throws.
					throw new ArgumentException($"valueColumn.DataType: {valueCoumn.DataType} isn't valid ");
			}
		}

		/// <summary>
		/// Aggregates a set of events as a whole
		/// </summary>
		public static AggregationResult AggregateEvents(SuperCaseView caseView, IEnumerable<SuperEventRow> events, AggregationSettings aggregationSettings, SuperLog log)
		{
			if (aggregationSettings == null)
			{
				throw new ArgumentException("aggregationSettings == null");
			}

			// Works like AggregateCases, but the input is individual events, so the counts that
			// describe cases must first collapse the events to distinct cases.
			var returnValue = new AggregationResult(aggregationSettings, events);

			switch (aggregationSettings.AggregateFunction)
			{
				// So this is super easy, just return teh count of the number of cases
				case EnumAggregateFunction.Count:
					{
						// Count here means the number of distinct cases among the events, keyed by
						// InternalCaseId. Example: 5 events spread over 2 cases give 2.
						returnValue.Value = events.DistinctBy(p => p.InternalCaseId).Count();
						returnValue.DataType = valdetor.Engine.Model.TypeEnum.Int64;
						return returnValue;
					}

				// diferent case, not applying to a column - we have to count the specific events
				case EnumAggregateFunction.CountEvents:
					{
						var query = events;

						if (aggregationSettings.ActivityName != null)
						{
							// Filters on exact equality between the event's Activity and
							// ActivityName.
							query = events.Where(e => e.Activity == aggregationSettings.ActivityName);

							returnValue.Value = query.Count();
							returnValue.DataType = valdetor.Engine.Model.TypeEnum.Int64;
							return returnValue;
						}
						else
						{
							returnValue.Value = query.Count();
							returnValue.DataType = valdetor.Engine.Model.TypeEnum.Int64;
							return returnValue;
						}
					}

				// this is a double percent, is the percent of the cases, but is expressed as a percentage
				case EnumAggregateFunction.PercentCases:
					{
						// The numerator is the number of distinct cases touched by the events, and
						// the denominator is all rows in the case view. Example: events from 10
						// cases with 40 rows give 0.25.
						var count = events.DistinctBy(p => p.InternalCaseId).Count();
						returnValue.Value = ((((double)count / (double)caseView.Rows.Count)));
						returnValue.DataType = valdetor.Engine.Model.TypeEnum.Double;
						return returnValue;

					}

				default:
					{
						if (aggregationSettings.ValueColumnName == null)
						{
							throw new ArgumentException("aggregationSettings.ValueColumnName == null");
						}

						// Only a null sequence returns early. Unlike the case path, an empty
						// sequence carries on into the column lookup and the aggregation.
						if (events == null)
						{
							return new AggregationResult();
						}

						// well this assumes they want to aggrggate a value, get the valure column object

						var valueColumn = log.GetColumn(aggregationSettings.ValueColumnName);

						// looks like the column name doesn't exist in the case view.  This used to happen when a case or event like specified was deleted.
						if (valueColumn == null)
                        {
							returnValue.Value = "N/A";
							returnValue.DataType = valdetor.Engine.Model.TypeEnum.Unknown;
							return returnValue;
                        }

						if (valueColumn.Source == SourceEnum.Case)
						{
							// Passing an IEnumerable<SuperEventRow> makes C# pick the event-row
							// overloads of CaseAggregation and EventAgreggation further down.
							var result = CaseAggregation(events, aggregationSettings, valueColumn);
							returnValue.Value = result.value;
							returnValue.DataType = result.dataType;
						}
						else
						{
							var result = EventAgreggation(events, aggregationSettings, valueColumn);
							returnValue.Value = result.value;
							returnValue.DataType = result.dataType;
						}
						return returnValue;
					}
			}
		}

		/// <summary>
		/// Reads the column straight from each event, with no activity filter, because the caller
		/// has already chosen the events.
		/// </summary>
		private static (object value, valdetor.Engine.Model.TypeEnum dataType) EventAgreggation(IEnumerable<SuperEventRow> events, AggregationSettings aggregationSettings, SuperColumn valueColumn)
		{
			if (aggregationSettings == null)
			{
				throw new ArgumentException("aggregationSettings == null");
			}

			if (valueColumn == null)
			{
				throw new ArgumentException("valueColumn == null");
			}

			if (valueColumn.ColumnName == null)
			{
				throw new ArgumentException("valueColumn.ColumnName == null");
			}

			if ((aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfNotEmptyValues) || (aggregationSettings.AggregateFunction == EnumAggregateFunction.DistinctCountOfNotEmptyValues))
			{
				var values = (from e in events
							  let value = e.GetValue(valueColumn.ColumnName)
							  where value != null
							  select value).ToArray();

				if (aggregationSettings.AggregateFunction == EnumAggregateFunction.DistinctCountOfNotEmptyValues)
				{
					return (values.Distinct().Count(), valdetor.Engine.Model.TypeEnum.Int64);
				}
				else
				{
					if (aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfNotEmptyValues)
					{
						return (values.Length, valdetor.Engine.Model.TypeEnum.Int64);
					}
				}

				return (null, valdetor.Engine.Model.TypeEnum.Int64);
			}

			if (aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfEmptyValues)
			{
				return ((from e in events
						let value = e.GetValue(valueColumn.ColumnName)
						where value == null
						select value).Count(), valdetor.Engine.Model.TypeEnum.Int64);
			}

			switch (valueColumn.DataType)
			{
				case valdetor.Engine.Model.TypeEnum.Int64:
				case valdetor.Engine.Model.TypeEnum.Double:
				case valdetor.Engine.Model.TypeEnum.Single:
				case valdetor.Engine.Model.TypeEnum.Int32:
					var values = from e in events
								 let value = e.GetValue(valueColumn.ColumnName)
								 where value != null
								 select (double)value;

					return (SuperStatistics.Aggregate(values.ToArray(), aggregationSettings.AggregateFunction), valdetor.Engine.Model.TypeEnum.Double);

				case valdetor.Engine.Model.TypeEnum.TimeSpan:
					// TimeSpan values are cast directly from the column value, and only null
					// values are filtered out first.
					var timespanValues = (from e in events
										  let value = e.GetValue(valueColumn.ColumnName)
										  where value != null
										  select (TimeSpan)value).ToArray();
					if (timespanValues != null)
					{
						return (SuperStatistics.Aggregate(timespanValues, aggregationSettings.AggregateFunction), valdetor.Engine.Model.TypeEnum.TimeSpan);
					}
					return (null, valdetor.Engine.Model.TypeEnum.TimeSpan);

				default:
					throw new ArgumentException($"valueColumn.DataType: {valueColumn.DataType} isn't valid ");
			}
		}

		/// <summary>
		/// Aggregates a case-level column when the input is events, reaching each event's case
		/// through its Case property.
		/// </summary>
		private static (object value, valdetor.Engine.Model.TypeEnum dataType) CaseAggregation(IEnumerable<SuperEventRow> eventsIn, AggregationSettings aggregationSettings, SuperColumn valueColumn)
		{
			if (aggregationSettings == null)
			{
				throw new ArgumentException("aggregationSettings == null");
			}

			if (valueColumn == null)
			{
				throw new ArgumentException("valueColumn == null");
			}

			if ((aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfNotEmptyValues) || (aggregationSettings.AggregateFunction == EnumAggregateFunction.DistinctCountOfNotEmptyValues))
			{
				// A null Case gives a null value, and that event is skipped. The counting is per
				// event, so a case with 3 events and a non-null value adds 3 to
				// CountOfNotEmptyValues; the distinct count collapses repeated values.
				var caseValues = (from e in eventsIn
								  let c = e.Case
								  let value = c?.GetValue(valueColumn.ColumnName)
								  where value != null
								  select value).ToArray();

				if (aggregationSettings.AggregateFunction == EnumAggregateFunction.DistinctCountOfNotEmptyValues)
				{
					return (caseValues.Distinct().Count(), valdetor.Engine.Model.TypeEnum.Int64);
				}
				else
				{
					if (aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfNotEmptyValues)
					{
						return (caseValues.Length, valdetor.Engine.Model.TypeEnum.Int64);
					}
				}
			}

			if (aggregationSettings.AggregateFunction == EnumAggregateFunction.CountOfEmptyValues)
			{
				return ((from e in eventsIn
						let value = e.GetValue(valueColumn.ColumnName)
						where value == null
						select e).Count(), valdetor.Engine.Model.TypeEnum.Int64);
			}

			// here is the count of distinct values
			if (aggregationSettings.AggregateFunction == EnumAggregateFunction.Count)
			{
				return ((from e in eventsIn
						let value = e.Case?.GetValue(valueColumn.ColumnName)
						where value
						select value.Value).ToArray().Distinct().Count(), valdetor.Engine.Model.TypeEnum.Int64);
			}

			switch (valueColumn.DataType)
			{
				case valdetor.Engine.Model.TypeEnum.Int64:
				case valdetor.Engine.Model.TypeEnum.Double:
				case valdetor.Engine.Model.TypeEnum.Single:
				case valdetor.Engine.Model.TypeEnum.Int32:
					// Events are first reduced to one per CaseIdString, so each case contributes
					// its value only once. Example: 3 events of case A with value 10 and 1 event
					// of case B with value 20 give an Average of 15, not 12.5.
					var values = from event1 in eventsIn.DistinctBy(e => e.Case?.CaseIdString).Select(e => e.Case).ToArray()
								 let value = event1.GetValue(valueColumn.ColumnName)
								 where value != null
								 select (double)value;

					return (SuperStatistics.Aggregate(values.ToArray(), aggregationSettings.AggregateFunction), valdetor.Engine.Model.TypeEnum.Double);

				case valdetor.Engine.Model.TypeEnum.TimeSpan:
					var timespanValues = (from event1 in eventsIn.DistinctBy(e => e.Case?.CaseIdString).Select(e => e.Case).ToArray()
										  let value = event1.GetValue(valueColumn.ColumnName)
										  where value != null
										  select (TimeSpan)value).ToArray();
					if (timespanValues != null)
					{
						return (SuperStatistics.Aggregate(timespanValues, aggregationSettings.AggregateFunction), valdetor.Engine.Model.TypeEnum.TimeSpan);
					}
					return (null, valdetor.Engine.Model.TypeEnum.TimeSpan);

				default:
					// Any column type not listed above cannot be aggregated and throws.
					throw new ArgumentException($"valueColumn.DataType: {valueColumn.DataType} isn't valid ");
			}
		}
	}
}
