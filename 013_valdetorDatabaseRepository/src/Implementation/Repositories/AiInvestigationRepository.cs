/*
 * Manages AI investigation records through an Entity Framework Core context supplied by the
 * caller. It covers listing by project or by running status, lookups with or without a project
 * check, creation and full updates, and small updates to single fields for run status and email
 * settings. It also finds the creator's email address and counts related inputs and reports.
 * DateModified is refreshed by UpdateAsync, SetRunStatusAsync and SetEmailWhenDoneAsync. Most
 * methods log failures and return an empty list, null or false instead of throwing, but the two
 * count methods let exceptions reach the caller.
 */
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class AiInvestigationRepository
	{
		protected readonly ValdetorContext Context;

		public AiInvestigationRepository (ValdetorContext context)
		{
			Context = context;
		}

		/// <summary>
		/// List all AI investigations owned by a project (every user sees every investigation -
		/// we don't filter by CreatedBy here).
		/// </summary>
		public async Task<List<TblAiInvestigation>> ListByProjectAsync (Guid projectId)
		{
			try
			{
				// AsNoTracking returns detached entities that are listed with the most recently
				// modified first. To save changes to one of them, pass it to UpdateAsync, which
				// attaches it again.
				return await Context.TblAiInvestigations
					.AsNoTracking ()
					.Where (tbl_ai_investigation => tbl_ai_investigation.ProjectId == projectId)
					.OrderByDescending (tbl_ai_investigation => tbl_ai_investigation.DateModified)
					.ToListAsync ();
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return new List<TblAiInvestigation> ();
			}
		}

		/// <summary>
		/// Return every investigation that's currently in the "running" state across all projects.
		/// </summary>
		public async Task<List<TblAiInvestigation>> ListActiveAsync ()
		{
			try
			{
				// The match is on the exact string "running". The results are tracked, unlike
				// those of ListByProjectAsync.
				return await Context.TblAiInvestigations
					.Where (tbl_ai_investigation => tbl_ai_investigation.LastRunStatus == "running")
					.ToListAsync ();
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return new List<TblAiInvestigation> ();
			}
		}

		/// <summary>
		/// The entity is returned only when both the id and the project match. A mismatch, a
		/// missing row and a failed query all give null.
		/// </summary>
		public async Task<TblAiInvestigation?> GetAsync (Guid aiInvestigationId, Guid projectId)
		{
			try
			{
				return await Context.TblAiInvestigations
					.FirstOrDefaultAsync (tbl_ai_investigation => tbl_ai_investigation.AiInvestigationId == aiInvestigationId &&
						tbl_ai_investigation.ProjectId == projectId);
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return null;
			}
		}

		/// <summary>
		/// Lookup an investigation by id alone, without enforcing the project.
		/// </summary>
		public async Task<TblAiInvestigation?> GetAsync (Guid aiInvestigationId)
		{
			try
			{
				return await Context.TblAiInvestigations
					.FirstOrDefaultAsync (tbl_ai_investigation => tbl_ai_investigation.AiInvestigationId == aiInvestigationId);
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return null;
			}
		}

		/// <summary>
		/// Look up the email address of the user who originally created an investigation.
		/// Returns null when the investigation or its creator cannot be found.
		/// </summary>
		public async Task<string?> GetCreatedByEmailAsync (Guid aiInvestigationId)
		{
			try
			{
				// An inner join on CreatedBy = UserId yields the creator's Emails value. If either
				// the investigation or its user row is missing, the join is empty and
				// FirstOrDefaultAsync returns null.
				return await Context.TblAiInvestigations
					.Where (tbl_ai_investigation => tbl_ai_investigation.AiInvestigationId == aiInvestigationId)
					.Join (
						Context.TblUsers,
						tbl_ai_investigation => tbl_ai_investigation.CreatedBy,
						tbl_user => tbl_user.UserId,
						(tbl_ai_investigation, tbl_user) => tbl_user.Emails)
					.FirstOrDefaultAsync ();
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return null;
			}
		}

		public async Task<TblAiInvestigation?> CreateAsync (TblAiInvestigation investigation)
		{
			try
			{
				// Each default is filled separately, and DateCreated and DateModified come from
				// two UtcNow calls, so they can differ by a few ticks.
				if (investigation.AiInvestigationId == Guid.Empty)
					investigation.AiInvestigationId = Guid.NewGuid ();
				if (investigation.DateCreated == default)
					investigation.DateCreated = DateTime.UtcNow;
				if (investigation.DateModified == default)
					investigation.DateModified = DateTime.UtcNow;

				Context.TblAiInvestigations.Add (investigation);
				await Context.SaveChangesAsync ();
				return investigation;
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return null;
			}
		}

		public async Task<TblAiInvestigation?> UpdateAsync (TblAiInvestigation investigation)
		{
			try
			{
				// The timestamp is stamped before Update, which attaches the instance if needed
				// and marks all its properties as modified. Every column is therefore written from
				// this object, including any that are stale.
				investigation.DateModified = DateTime.UtcNow;
				Context.TblAiInvestigations.Update (investigation);
				await Context.SaveChangesAsync ();
				return investigation;
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return null;
			}
		}

		/// <summary>
		/// Convenience helper for stamping run lifecycle timestamps and the status string.
		/// </summary>
		public async Task<bool> SetRunStatusAsync (Guid aiInvestigationId, string status, DateTime? startedAt, DateTime? finishedAt)
		{
			try
			{
				// The entity is loaded tracked, so only the fields changed below are sent as
				// modified when the changes are saved.
				var entity = await Context.TblAiInvestigations
					.FirstOrDefaultAsync (tbl_ai_investigation => tbl_ai_investigation.AiInvestigationId == aiInvestigationId);
				if (entity == null)
					return false;

				entity.LastRunStatus = status;
				// A null timestamp leaves the stored value alone. For example,
				// SetRunStatusAsync(id, "running", now, null) sets the new start time but keeps
				// the previous finish time. Only the status and DateModified are always
				// overwritten.
				if (startedAt.HasValue)
					entity.LastRunStartedAt = startedAt.Value;
				if (finishedAt.HasValue)
					entity.LastRunFinishedAt = finishedAt.Value;
				entity.DateModified = DateTime.UtcNow;

				await Context.SaveChangesAsync ();
				return true;
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return false;
			}
		}

		public async Task<bool> SetEmailWhenDoneAsync (Guid aiInvestigationId, bool emailWhenDone)
		{
			try
			{
				var entity = await Context.TblAiInvestigations
					.FirstOrDefaultAsync (tbl_ai_investigation => tbl_ai_investigation.AiInvestigationId == aiInvestigationId);
				// Returns false both when no row has this id and when the update fails, as in the
				// catch below.
				if (entity == null)
					return false;

				entity.EmailWhenDone = emailWhenDone;
				entity.DateModified = DateTime.UtcNow;
				await Context.SaveChangesAsync ();
				return true;
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return false;
			}
		}

		/// <summary>
		/// The project id must match as well, so an investigation from another project is reported
		/// as not found (false) rather than deleted.
		/// </summary>
		public async Task<bool> DeleteAsync (Guid aiInvestigationId, Guid projectId)
		{
			try
			{
				var entity = await Context.TblAiInvestigations
					.FirstOrDefaultAsync (tbl_ai_investigation => tbl_ai_investigation.AiInvestigationId == aiInvestigationId &&
						tbl_ai_investigation.ProjectId == projectId);
				if (entity == null)
					return false;

				Context.TblAiInvestigations.Remove (entity);
				await Context.SaveChangesAsync ();
				return true;
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				return false;
			}
		}

		/// <summary>
		/// No try/catch here: a failed count throws to the caller instead of returning a fallback
		/// value.
		/// </summary>
		public async Task<int> CountInputsAsync (Guid aiInvestigationId)
		{
			return await Context.TblAiInvestigationInputs
				.CountAsync (tbl_ai_investigation_input => tbl_ai_investigation_input.AiInvestigationId == aiInvestigationId);
		}

		/// <summary>
		/// Counts report rows linked to this investigation. Like CountInputsAsync, it lets
		/// exceptions reach the caller.
		/// </summary>
		public async Task<int> CountReportsAsync (Guid aiInvestigationId)
		{
			return await Context.TblAiReports
				.CountAsync (tbl_ai_report => tbl_ai_report.AiInvestigationId == aiInvestigationId);
		}
	}
}
