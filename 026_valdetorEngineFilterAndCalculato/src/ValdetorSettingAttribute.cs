using System;

namespace valdetor.Engine.FilterAndCalculator
{
	/// <summary>
	/// Describes a filter or calculator setting for the editors that show it: label, description,
	/// order, whether it must be filled in and its default.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ValdetorSettingAttribute : Attribute
	{
		public string Label { get; set; }

		public string Description { get; set; }

		public int Order { get; set; }

		public bool AttributeRequired { get; set; }

		public object DefaultValue { get; set; }
	}
}
