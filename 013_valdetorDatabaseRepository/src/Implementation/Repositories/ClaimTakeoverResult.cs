using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Outcome of the deploy-lifecycle takeover (<see cref="CentralAgentLifecycleRepository.TryClaimTakeoverOwnership"/>).
	/// Distinct codes let AutoUpgradeService branch precisely and emit a good log line:
	///   TakenOver — caller now owns the probe; proceed with the replacement.
	///   NoRow     — atom gone (probe deleted via DELETE /Probes/{id}, removing the
	///               atom) OR agent missing. Caller must NOT block the upgrade.
	///   InProgress — pool is already mid-upgrade against a newer target. Caller
	///               should skip this agent rather than clobber the in-flight state.
	/// </summary>
	public enum ClaimTakeoverResult
	{
		/// <summary>
		/// NoRow is 0, so a default ClaimTakeoverResult reads as NoRow, which must not block the
		/// upgrade.
		/// </summary>
		NoRow,
		TakenOver,
		/// <summary>
		/// InProgress means the agent is skipped rather than taken over, because a newer upgrade is
		/// already running.
		/// </summary>
		InProgress
	}
}
