namespace valdetor.Engine.DatasetOperators.Attribute
{
	using valdetor.Engine.EnrichmentAPI;
	using valdetor.Engine.Helpers;
	using valdetor.Engine.Model;
	using valdetor.Engine.Model.Super;
	using valdetor.Engine.SuperMath;
	using Newtonsoft.Json;
	using System;
	using System.Linq;

	/// <summary>
	/// Sums an event attribute over the events of one activity for each case
	/// </summary>
	public class OperatorSumActivityValues : IEnrichmentOperator
	{
		#region Settings

		public string ColumnName { get; set; }

		public string ActivityName { get; set; }

		public string NewAttributeName { get; set; }

		/// <summary>
		/// Stored when a case has no non-null values for the activity, converted to the new
		/// column's type.
		/// </summary>
		public dynamic DefaultValueIfActivityDoesNotExist { get; set; } = 0;

		public int? NumberOfDecimals { get; set; }

		public string OperatorName { get { return GetType().Name; } }

		#endregion Settings

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			TypeEnum dataType = TypeEnum.Int32;

			var column = log.EventTable.GetColumn(ColumnName);

			// Only float and double columns take the float path. Every other type is cast to long,
			// so values that cannot be cast that way fail.
			if (column.DataType == TypeEnum.Single || column.DataType == TypeEnum.Double)
			{
				dataType = TypeEnum.Single;
			}

			log.CaseTable.AddColumnLater(NewAttributeName, dataType, false, SuperColumnType.Derived, new[] { ColumnName }, new[] { ActivityName }, NewAttributeName, Types.DisplayFormatEnum.Number1);

			if (dataType == TypeEnum.Int32)
			{
				foreach (var i in log.CaseView.Rows)
				{
					var g = from e in i.Events
							select new
							{
								e,
								columnValue = e.GetValue(ColumnName)
							} into c
							where c.columnValue != null && c.e.Activity == ActivityName
							select (long)c.columnValue;

					if (g.Any())
					{
						// Sums in long and narrows to int. Example: event values 3, 4 and 5 store
						// 12.
						i.SetValue(NewAttributeName, (int)g.Sum(p => p));
					}
					else
					{
						i.SetValue(NewAttributeName, (int?)DefaultValueIfActivityDoesNotExist);
					}
				}
			}
			else
			{
				foreach (var i in log.CaseView.Rows)
				{
					var g = from e in i.Events
							select new
							{
								e,
								columnValue = e.GetValue(ColumnName)
							} into c
							where c.columnValue != null && c.e.Activity == ActivityName
							select (double)c.columnValue;

					if (g.Any())
					{
						var r = g.Sum(p => p);
						// With NumberOfDecimals set, the sum is rounded to that many places.
						// Either way it is stored as a float.
						if (NumberOfDecimals != null)
						{
							i.SetValue(NewAttributeName, (float)Rounding.Round(r, NumberOfDecimals.Value));
						}
						else
						{
							i.SetValue(NewAttributeName, (float)r);
						}
					}
					else
					{
						i.SetValue(NewAttributeName, (float?)DefaultValueIfActivityDoesNotExist);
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
			// DefaultValueIfActivityDoesNotExist is copied as the JSON holds it (a whole number
			// arrives as a long); Execute converts it to the column type.
			var s = JsonConvert.DeserializeObject<OperatorSumActivityValues>(text);

			this.ColumnName = s.ColumnName;
			this.ActivityName = s.ActivityName;
			this.NewAttributeName = s.NewAttributeName;
			this.NumberOfDecimals = s.NumberOfDecimals;
			this.DefaultValueIfActivityDoesNotExist = s.DefaultValueIfActivityDoesNotExist;
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
