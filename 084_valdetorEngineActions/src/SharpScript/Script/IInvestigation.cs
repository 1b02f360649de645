using System;

namespace valdetor.Engine.Actions.SharpScript.Script
{
	/// <summary>
	/// Definition of the investigation that is the context of the script
	/// </summary>
	public interface IInvestigation
	{
		/// <summary>
		/// The ID of the investigation that is the overall context of this script
		/// </summary>
		Guid InvestigationId { get ; }

		/// <summary>
		/// The name of the investigation that is the current context of hte script
		/// </summary>
		string InvestigationNamne { get ; }

		/// <summary>
		/// The ID of the primary dataset of the Investigation that we are currently running the script in
		/// </summary>
		Guid DatasetId { get ; }
	}
}
