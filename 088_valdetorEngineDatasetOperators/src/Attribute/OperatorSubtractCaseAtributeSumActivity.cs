/*
 * Adds a case column equal to a case attribute minus the activity sum of an event attribute. The
 * sum comes from GetActivitySumValue over the events of MinusActivityName. The result type comes
 * from both columns: Single if either holds Single or Double, otherwise TimeSpan if the case
 * column holds DateTime or TimeSpan, otherwise Int32. One of three loops then fills every case
 * row, and it stores null when either operand is null.
 */
namespace valdetor.Engine.DatasetOperators.Attribute
{
	using valdetor.Engine.EnrichmentAPI;
	using valdetor.Engine.Helpers;
	using valdetor.Engine.Model;
	using valdetor.Engine.Model.Super;
	using Newtonsoft.Json;
	using System;

	public class OperatorSubtractCaseAtributeSumActivity : IEnrichmentOperator
	{
		#region Settings

		public string ColumnName { get; set; }

		public string MinusActivityName { get; set; }

		public string MinusColumnName { get; set; }

		public string NewAttributeName { get; set; }

		public string OperatorName { get { return GetType().Name; } }

		#endregion Settings

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			TypeEnum dataType = TypeEnum.Int32;

			var column = log.CaseTable.GetColumn(ColumnName);
			var p = log.EventTable.GetColumn(MinusColumnName);

			// The float test runs first, so a Double event column makes the result Single even
			// when the case column is a DateTime.
			if (column.DataType == TypeEnum.Single || column.DataType == TypeEnum.Double || p.DataType == TypeEnum.Single || p.DataType == TypeEnum.Double)
			{
				dataType = TypeEnum.Single;
			}
			else if (column.DataType == TypeEnum.DateTime || column.DataType == TypeEnum.TimeSpan)
			{
				dataType = TypeEnum.TimeSpan;
			}

			// The new column is registered before any row writes to it, and it takes its display
			// format from the source case column.
			log.CaseTable.AddColumnLater(NewAttributeName, dataType, false, SuperColumnType.Derived, new[] { ColumnName, MinusColumnName }, null, NewAttributeName, column.DisplayFormat);

			if (dataType == TypeEnum.Int32)
			{
				foreach (var c in log.CaseView.Rows)
				{
					var m = c.GetValue(ColumnName);
					var s = c.GetActivitySumValue(p, MinusActivityName);

					if (m != null && s != null)
					{
						// The subtraction runs in 64 bits and is then narrowed to int for the
						// Int32 column; for example, 10 - 3 stores 7.
						var a = Convert.ToInt64(m);
						var b = Convert.ToInt64(s);
						a = a - b;
						c.SetValue(NewAttributeName, (int)a);
					}
					else
					{
						c.SetValue(NewAttributeName, null);
					}
				}
			}
			else if (dataType == TypeEnum.TimeSpan)
			{
				foreach (var c in log.CaseView.Rows)
				{
					var m = c.GetValue(ColumnName);
					var s = c.GetActivitySumValue(p, MinusActivityName);

					if (m != null && s != null)
					{
						TimeSpan d;
						// The casts expect s to have the same type as m. Two DateTimes subtract to
						// a TimeSpan; for example, 10:00 minus 08:30 gives 1:30.
						if (m is TimeSpan)
						{
							d = (TimeSpan)m - (TimeSpan)s;
						}
						else
						{
							var a = (DateTime)m;
							var b = (DateTime)s;
							d = a - b;
						}
						c.SetValue(NewAttributeName, d);
					}
					else
					{
						c.SetValue(NewAttributeName, null);
					}
				}
			}
			else
			{
				foreach (var c in log.CaseView.Rows)
				{
					var m = c.GetValue(ColumnName);
					var s = c.GetActivitySumValue(p, MinusActivityName);

					if (m != null && s != null)
					{
						// Both operands are widened to double and the difference is stored as
						// float; for example, 5.5 - 2 gives 3.5.
						var a = Convert.ToDouble(m);
						var b = Convert.ToDouble(s);
						a = a - b;
						c.SetValue(NewAttributeName, (float)a);
					}
					else
					{
						c.SetValue(NewAttributeName, null);
					}
				}
			}

			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return log.CaseTable.HasColumn(NewAttributeName);
		}

		public void LoadSettingsFromText(string text)
		{
			// Only the four settings are copied from a temporary deserialized instance onto this
			// operator.
			var s = JsonConvert.DeserializeObject<OperatorSubtractCaseAtributeSumActivity>(text);

			this.ColumnName = s.ColumnName;
			this.MinusActivityName = s.MinusActivityName;
			this.MinusColumnName = s.MinusColumnName;
			this.NewAttributeName = s.NewAttributeName;
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
