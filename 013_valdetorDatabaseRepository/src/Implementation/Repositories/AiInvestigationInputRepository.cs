/*
 * Reads, adds, deletes, counts and bulk-replaces the input rows attached to AI investigations,
 * through an Entity Framework Core context supplied by the caller. Every method catches its own
 * exceptions, logs them with Serilog and returns a fallback value instead: an empty list, null,
 * false or -1. CreateAsync and ReplaceForInvestigationAsync also undo their pending changes in the
 * shared context on failure, so that a later SaveChangesAsync on the same context does not retry
 * them.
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
	public class AiInvestigationInputRepository
	{
		protected readonly ValdetorContext Context;

		public AiInvestigationInputRepository (ValdetorContext context)
		{
			Context = context;
		}

		public async Task<List<TblAiInvestigationInput>> ListByInvestigationAsync (Guid aiInvestigationId)
		{
			try
			{
				return await Context.TblAiInvestigationInputs
					.Where (tbl_ai_investigation_input => tbl_ai_investigation_input.AiInvestigationId == aiInvestigationId)
					.OrderBy (tbl_ai_investigation_input => tbl_ai_investigation_input.DateCreated)
					.ToListAsync ();
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				// A failed query gives the same empty list as an investigation with no inputs.
				return new List<TblAiInvestigationInput> ();
			}
		}

		public async Task<TblAiInvestigationInput?> CreateAsync (TblAiInvestigationInput input)
		{
			try
			{
				// An id or creation time set by the caller is kept; only the unset defaults are
				// filled in.
				if (input.InputId == Guid.Empty)
					input.InputId = Guid.NewGuid ();
				if (input.DateCreated == default)
					input.DateCreated = DateTime.UtcNow;

				Context.TblAiInvestigationInputs.Add (input);
				await Context.SaveChangesAsync ();
				return input;
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				// A failed insert leaves the entity tracked as Added, and detaching it stops a
				// later save on this context from trying the insert again.
				Context.Entry (input).State = EntityState.Detached;
				return null;
			}
		}

		public async Task<bool> DeleteAsync (Guid inputId)
		{
			try
			{
				var entity = await Context.TblAiInvestigationInputs
					.FirstOrDefaultAsync (tbl_ai_investigation_input => tbl_ai_investigation_input.InputId == inputId);
				// False covers both "no such input" and a failed delete, so callers cannot tell
				// them apart.
				if (entity == null)
					return false;

				Context.TblAiInvestigationInputs.Remove (entity);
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

		public async Task<int> CountBySupportingFileAsync (Guid supportingFileId)
		{
			try
			{
				return await Context.TblAiInvestigationInputs
					.CountAsync (tbl_ai_investigation_input => tbl_ai_investigation_input.SupportingFileId == supportingFileId);
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				// -1 marks a failed count, kept apart from a real count of zero.
				return -1;
			}
		}

		/// <summary>
		/// The old rows are removed and the new ones added in a single SaveChangesAsync call, so
		/// nothing is written until both steps are staged.
		/// </summary>
		public async Task<bool> ReplaceForInvestigationAsync (Guid aiInvestigationId, List<TblAiInvestigationInput> newInputs)
		{
			try
			{
				var existing = await Context.TblAiInvestigationInputs
					.Where (tbl_ai_investigation_input => tbl_ai_investigation_input.AiInvestigationId == aiInvestigationId)
					.ToListAsync ();
				Context.TblAiInvestigationInputs.RemoveRange (existing);

				foreach (var input in newInputs)
				{
					if (input.InputId == Guid.Empty)
						input.InputId = Guid.NewGuid ();
					if (input.DateCreated == default)
						input.DateCreated = DateTime.UtcNow;
					// The id is always overwritten, so every new input belongs to this
					// investigation whatever the caller set on it.
					input.AiInvestigationId = aiInvestigationId;
					Context.TblAiInvestigationInputs.Add (input);
				}

				await Context.SaveChangesAsync ();
				return true;
			}
			catch (Exception exception)
			{
				// ~~~~~Seq-WillBeRemoved:Error~~~~~
				Log.Error (exception, $"{GetType ().Name}::{MethodBase.GetCurrentMethod ()}");
				// The context is rolled back to how it was before the call: new inputs are
				// detached and the rows that had been marked Deleted are set back to Unchanged.
				foreach (var input in newInputs)
					Context.Entry (input).State = EntityState.Detached;
				foreach (var entry in Context.ChangeTracker.Entries<TblAiInvestigationInput> ().Where (e => e.State == EntityState.Deleted && e.Entity.AiInvestigationId == aiInvestigationId).ToList ())
					entry.State = EntityState.Unchanged;
				return false;
			}
		}
	}
}
