using valdetor.DatabaseRepository.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Constants for <c>tbl_usage_notification.status</c>. Kept as string constants
/// (not a DB-side enum) for parity with the other runtime-status columns in
/// this database (view_centralagent_runtime.status, tbl_aic_role.status, etc.).
/// </summary>
public static class UsageNotificationStatuses
{
	/// <summary>
	/// These values are stored as plain text in the column, so renaming one breaks matching against
	/// rows already written.
	/// </summary>
	public const string Claimed = "claimed";
	public const string Sent = "sent";
	public const string Failed = "failed";
}
