/*
 * Holds credit applications column names as string constants. The identifier org_resource maps to
 * the value org:resource, which the checker requires in the event table.
 */
namespace valdetor.Engine.Standards.CreditApplications
{
	/// <summary>
	/// The Credit Applications System Names
	/// </summary>
	public class CreditApplicationsStandardAttributes  
	{
		public const string caseID = "caseID";
		public const string Activity = "Activity";
		public const string startTime = "startTime";
		public const string org_resource = "org:resource";
		public const string RequestedAmount = "RequestedAmount";
		public const string LoanGoal = "LoanGoal";
		public const string CanceledApplication = "CanceledApplication";
	}
}
