namespace valdetor.Api.Dto
{
	/// <summary>
	/// This API return class is used to return the diagnostic information down to the Studio to create a diagnostics file.
	/// </summary>
	public class CyraNexDiagnosticInformation
	{
		/// <summary>
		/// The email address of the user making the request.  This is used for debugging.
		/// </summary>
		public string UserEmail { get; set; }

		/// <summary>
		/// The license key that fail, or resulted in the problem.
		/// </summary>
		public string License { get; set; }

		/// <summary>
		/// The dictionary of files we want to send back to the caller.
		/// The key is the file name we wish to use, the value is an array of bytes containing the file content.
		/// </summary>
		public Dictionary<string, byte[]> Files { get; set; }
	}
}
