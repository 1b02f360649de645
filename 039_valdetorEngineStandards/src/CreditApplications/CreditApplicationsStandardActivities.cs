namespace valdetor.Engine.Standards.CreditApplications
{
	/// <summary>
	/// Credit Applications Standard activity definitions
	/// </summary>
	public class CreditApplicationsStandardActivities
	{
		/// <summary>
		/// Must match the activity name in the log exactly, including the underscore.
		/// </summary>
		public const string A_Cancelled = "A_Cancelled";
	}
}
