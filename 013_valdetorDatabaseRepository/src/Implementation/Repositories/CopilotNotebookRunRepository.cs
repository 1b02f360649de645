using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Repository for managing notebook execution records
	/// </summary>
	public class CopilotNotebookRunRepository : Repository<TblCopilotNotebookRun>
	{
		/// <summary>
		/// Status indicator: Notebook execution failed with error
		/// </summary>
		public const byte StatusError = 0;

		/// <summary>
		/// Status indicator: Notebook execution succeeded with data output
		/// </summary>
		public const byte StatusSuccess = 1;

		/// <summary>
		/// Status indicator: Notebook execution succeeded but returned no data (empty result or null)
		/// </summary>
		public const byte StatusSuccessNoData = 2;

		/// <summary>
		/// Initializes a new instance of the CopilotNotebookRunRepository class.
		/// </summary>
		/// <param name="context">The ValdetorContext instance for database operations</param>
		public CopilotNotebookRunRepository(ValdetorContext context) : base(context)
		{
		}

		/// <summary>
		/// Save or update a notebook run record
		/// Creates new record only if no prior run exists for this notebook/project
		/// </summary>
		public async Task SaveNotebookRunAsync(TblCopilotNotebookRun run)
		{
			// Check if any record already exists using FirstOrDefault (doesn't throw on empty)
			var existingRun = Context.TblCopilotNotebookRuns
				.Where(r => r.NotebookId == run.NotebookId && r.ProjectId == run.ProjectId)
				.OrderByDescending(r => r.DateCreated)
				.FirstOrDefault();

			// Adds when no row exists for the notebook and project pair. Otherwise the values of
			// the passed object are copied onto existingRun, which keeps its stored
			// CopilotNotebookRunId. Two concurrent
			// first runs can both see null and insert two rows.
			if (existingRun == null)
			{
				// Create new record
				await Context.TblCopilotNotebookRuns.AddAsync(run);
			}
			else
			{
				// Update existing record
				run.CopilotNotebookRunId = existingRun.CopilotNotebookRunId;
				Context.Entry(existingRun).CurrentValues.SetValues(run);
			}
			// DateModified is not touched here, unlike UpdateNotebookRun.
			await Context.SaveChangesAsync();
		}

		/// <summary>
		/// Get the latest notebook run for a specific notebook
		/// </summary>
		public TblCopilotNotebookRun GetLatestNotebookRun(Guid notebookId, Guid projectId)
		{
			// Newest by DateCreated wins when several rows exist for the pair. Returns null when
			// the notebook never ran in that project.
			return Context.TblCopilotNotebookRuns
				.Where(r => r.NotebookId == notebookId && r.ProjectId == projectId)
				.OrderByDescending(r => r.DateCreated)
				.FirstOrDefault();
		}

		/// <summary>
		/// Creates a new notebook run record
		/// </summary>
		public void CreateNotebookRun(Guid projectId, Guid notebookId, string outputText, byte statusIndicator)
		{
			// A first run counts as one error only when it failed. For example, StatusError gives
			// ErrorCounter 1 and RunCounter 1.
			var errorCounter = statusIndicator == StatusError ? 1 : 0;
			var run = new TblCopilotNotebookRun
			{
				CopilotNotebookRunId = Guid.NewGuid(),
				ProjectId = projectId,
				NotebookId = notebookId,
				OutputText = outputText,
				StatusIndicator = statusIndicator,
				ErrorCounter = errorCounter,
				RunCounter = 1,
				DateCreated = DateTime.UtcNow,
				DateModified = DateTime.UtcNow
			};

			Context.TblCopilotNotebookRuns.Add(run);
			Context.SaveChanges();
		}

		/// <summary>
		/// Updates an existing notebook run record
		/// </summary>
		public void UpdateNotebookRun(TblCopilotNotebookRun run)
		{
			// The stamp is set before Update so that it is saved with the rest of the row.
			// Counters are left for the caller to increment.
			run.DateModified = DateTime.UtcNow;
			Context.TblCopilotNotebookRuns.Update(run);
			Context.SaveChanges();
		}
	}
}
