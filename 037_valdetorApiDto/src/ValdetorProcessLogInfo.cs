namespace valdetor.Api.Dto
{
	/// <summary>
	/// Definition of the Process log defintion record
	/// </summary>
	public class ValdetorProcessLogInfo
	{
		/// <summary>
		/// The unique identifier of the tenant this log file artifact is linked to.
		/// </summary>
		public Guid TenantId { get; set; }

		/// <summary>
		/// The unique identifier of the record in the log table.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// The name of the process log, also the name of the file created that loads the process log, If a child of another log, the name will have a /parent name/ in the front.
		/// </summary>
		public string ProcessLogName { get; set; }

		/// <summary>
		/// Text holding the name of the column that is the case id column.  This is used during the import, is not used after the log file is imported
		/// </summary>
		public string CaseIdColumnName { get; set; }

		/// <summary>
		/// Text holding the name of the column that is the activity column.  This is used during the import, is not used after the log file is imported
		/// </summary>
		public string ActivityColumnName { get; set; }

		/// <summary>
		/// Text holding the name of the column that is the activity time.  This is used during the import, is not used after the log file is imported
		/// </summary>
		public string ActivityTimeColumnName { get; set; }

		/// <summary>
		/// THe description of the process log.
		/// </summary>
		public string ProcessLogDescription { get; set; }

		/// <summary>
		/// The name of the column that holds the resource definition in the case table
		/// </summary>
		public string ResourceColumnName { get; set; }

		/// <summary>
		/// The name of the column that holds the activity start time definition in the case table
		/// </summary>
		public string ActivityStartTimeColumnName { get; set; }

		/// <summary>
		/// True if only the date is available for the time, by default false
		/// </summary>
		public bool DateOnlySort { get; set; }

		/// <summary>
		/// Ture is the time in the log is local, false - all this data is UTC
		/// </summary>
		public bool IsLocalTime { get; set; }

		/// <summary>
		/// The name of the standard related to the data in the process log.  Only used if this process log is related to a standard view of the data
		/// </summary>
		public string ProcessStandardName { get; set; }

		/// <summary>
		/// The date this process log was created
		/// </summary>
		public DateTime DateCreated { get; set; }
	}
}
