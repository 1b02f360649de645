/*
 * Adds a text column to the case table that sorts each case by a numeric percent attribute into
 * one of four categories: nothing, partially, fully or over. Each category word is joined with
 * CategoryPostfix. Execute does nothing when the source column is missing, and it leaves the new
 * value unset for cases whose percent is null.
 */
namespace valdetor.Engine.DatasetOperators.Attribute
{
	using valdetor.Engine.EnrichmentAPI;
	using valdetor.Engine.Helpers;
	using valdetor.Engine.Model;
	using valdetor.Engine.Model.Super;
	using Newtonsoft.Json;
	using System;

	public class OperatorShipmentCategory : IEnrichmentOperator
	{
		#region Settings

		public string PercentAttributeName { get; set; }

		public string CategoryPostfix { get; set; }

		public string NewAttributeName { get; set; }

		public string OperatorName { get { return GetType().Name; } }

		#endregion Settings

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			if (!log.HasColumn(PercentAttributeName))
			{
				// With no source column, no output column is added, so IsAlreadyCalculated keeps
				// returning false.
				return log;
			}

			log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Derived, new[] { "ActivityTime" }, null, NewAttributeName, Types.DisplayFormatEnum.Text);

			foreach (var c in log.CaseView.Rows)
			{
				var percent = c.GetValue(PercentAttributeName);
				if (percent != null)
				{
					// Negative values and NaN fail every test below, so they keep "Unknown".
					string value = "Unknown";
					// This unboxing cast needs the stored value to be a boxed float.
					var p = (float)percent;

					if (p == 0)
					{
						value = "Nothing " + CategoryPostfix;
					}
					else if (p > 0 && p < 1)
					{
						// Example: 0.4 gives "Partially " + postfix, and 1.2 falls through to
						// "Over".
						value = "Partially " + CategoryPostfix;
					}
					else if (p == 1)
					{
						value = "Fully " + CategoryPostfix;
					}
					else if (p > 1)
					{
						value = "Over " + CategoryPostfix;
					}

					c.SetValue(NewAttributeName, value);
				}
			}

			return log;
		}

		/// <summary>
		/// Only the output column's name is checked, not its contents.
		/// </summary>
		public bool IsAlreadyCalculated(SuperLog log)
		{
			return log.CaseTable.HasColumn(NewAttributeName);
		}

		public void LoadSettingsFromText(string text)
		{
			var s = JsonConvert.DeserializeObject<OperatorShipmentCategory>(text);

			this.PercentAttributeName = s.PercentAttributeName;
			this.CategoryPostfix = s.CategoryPostfix;
			this.NewAttributeName = s.NewAttributeName;
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
