namespace valdetor.Studio.Shared.Services.ColumnAnalysis
{
	/// <summary>
	/// A column found by the CSV analysis: its name, the detected type (the name of the engine's
	/// TypeEnum value), the date format when it is a date, and its blank and error counts.
	/// </summary>
	public class DetectedColumn
	{
		public string Name { get; set; }

		public string DetectedType { get; set; }

		public string DateTimeFormat { get; set; }

		public int NullCount { get; set; }

		public int ErrorCount { get; set; }

		public int RowCount { get; set; }

		public bool IsDateTime => DetectedType == nameof(valdetor.Engine.Model.TypeEnum.DateTime);

		/// <summary>Text: the CSV type detection leaves text it cannot type as Unknown (kept as opaque strings).</summary>
		public bool IsString => DetectedType is nameof(valdetor.Engine.Model.TypeEnum.String) or nameof(valdetor.Engine.Model.TypeEnum.Unknown);
	}
}
