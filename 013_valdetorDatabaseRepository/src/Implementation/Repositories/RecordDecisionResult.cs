using valdetor.DatabaseRepository.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>Outcome of recording one approver's decision on an enhancement. Distinct codes let
	/// the API return a precise 4xx body and let the audit row carry the right action type.</summary>
	public enum RecordDecisionResult
	{
		Ok = 0,
		/// <summary>
		/// Values after Ok are numbered in order from 1; inserting a member in the middle renumbers
		/// every later code.
		/// </summary>
		NotPending,          // enhancement not in a state where decisions count
		NotAuthorized,       // caller isn't an examiner for this enhancement at this level
		AlreadyDecided,      // this caller already has a decision recorded at this level
		/// <summary>
		/// Approval is refused until every examiner has reviewed, whatever the caller's own role.
		/// </summary>
		ExaminersIncomplete, // some examiner hasn't reviewed yet — approve disallowed
		InvalidRole,         // role string isn't the level below the enhancement's current level
		InvalidDecision,     // decision enum doesn't match an accepted action
		Error                // unexpected — likely a transient SQL failure
	}
}
