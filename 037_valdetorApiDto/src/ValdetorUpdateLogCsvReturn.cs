namespace valdetor.Api.Dto
{
	/// <summary>
	/// Return object when uploading a CSV file into the data sources valdetor caches on the DXP Server
	/// </summary>
	public class ValdetorUpdateLogCsvReturn
	{
		/// <summary>
		/// The number of cases in the uploaded file.
		/// </summary>
		public int CaseCount { get; set; }

		/// <summary>
		/// The number of events in the uploaded file.
		/// </summary>
		public int EventCount { get; set; }

		/// <summary>
		/// The number of CSV rows causing error during conversion.
		/// </summary>
		public int ErrorRowCount { get; set; }

		/// <summary>
		/// The number of milliseconds taken during the processing of the CSV file
		/// </summary>
		public long ExecutionTimeInMilliseconds { get; set; }
	}
}
