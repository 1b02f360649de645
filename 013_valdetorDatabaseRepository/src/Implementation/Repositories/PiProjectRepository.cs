using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class PiProjectRepository
{
	protected readonly ValdetorContext Context;

	public PiProjectRepository(ValdetorContext context)
	{
		Context = context ?? throw new ArgumentNullException(nameof(context));
	}

	/// <summary>
	/// Every project of a tenant, most recently used first, then newest first.
	/// </summary>
	public async Task<List<TblPiProject>> ListByTenantAsync(Guid tenantId, CancellationToken cancellationToken = default)
	{
		// Projects never used sort as DateTime.MinValue, so they come after every used project and
		// are then ordered by creation date.
		var read = await Context.TblPiProjects.AsNoTracking()
			.Where(tbl_pi_project => tbl_pi_project.TenantId == tenantId)
			.OrderByDescending(tbl_pi_project => tbl_pi_project.DateLastUsed ?? DateTime.MinValue)
			.ThenByDescending(tbl_pi_project => tbl_pi_project.DateCreated)
			.ToListAsync(cancellationToken);

		// Each row is attached or merged into the tracked copy, so a later UpdateAsync or
		// SaveChangesAsync can write it. Unsaved edits on an already tracked copy are overwritten.
		return read.Select(AsTheDatabaseHasIt).ToList();
	}

	/// <summary>
	/// The project with the given hostname, compared case-insensitively, regardless of tenant.
	/// </summary>
	public async Task<TblPiProject> GetByHostnameAsync(string hostname, CancellationToken cancellationToken = default)
	{
		// Only the input is trimmed. The stored hostname is lowered in the query but not trimmed,
		// so stored surrounding spaces never match.
		var wanted = hostname.Trim().ToLowerInvariant();

		var read = await Context.TblPiProjects.AsNoTracking()
			.FirstOrDefaultAsync(tbl_pi_project => tbl_pi_project.Hostname.ToLower() == wanted, cancellationToken);

		return read == null ? null : AsTheDatabaseHasIt(read);
	}

	public async Task<TblPiProject> GetAsync(Guid tenantId, Guid piProjectId, CancellationToken cancellationToken = default)
	{
		var read = await Context.TblPiProjects.AsNoTracking()
			.FirstOrDefaultAsync(tbl_pi_project => tbl_pi_project.TenantId == tenantId && tbl_pi_project.PiProjectId == piProjectId, cancellationToken);

		// Returns the tracked instance, so DeleteAsync can remove it directly.
		return read == null ? null : AsTheDatabaseHasIt(read);
	}

	/// <summary>
	/// Every project that has claimed a task, across every tenant.
	/// </summary>
	public async Task<List<TblPiProject>> ListClaimingATaskAsync(CancellationToken cancellationToken = default)
	{
		var read = await Context.TblPiProjects.AsNoTracking()
			.Where(tbl_pi_project => tbl_pi_project.TaskArn != null)
			.ToListAsync(cancellationToken);

		return read.Select(AsTheDatabaseHasIt).ToList();
	}

	/// <summary>
	/// Every project holding an operation, across every tenant.
	/// </summary>
	public async Task<List<TblPiProject>> ListHeldByAnOperationAsync(CancellationToken cancellationToken = default)
	{
		var read = await Context.TblPiProjects.AsNoTracking()
			.Where(tbl_pi_project => tbl_pi_project.Operation != null)
			.ToListAsync(cancellationToken);

		return read.Select(AsTheDatabaseHasIt).ToList();
	}

	/// <summary>
	/// Every project carrying a size to move to, across every tenant.
	/// </summary>
	public async Task<List<TblPiProject>> ListWithASizeMoveAsync(CancellationToken cancellationToken = default)
	{
		var read = await Context.TblPiProjects.AsNoTracking()
			.Where(tbl_pi_project => tbl_pi_project.SizeMoveTo != null)
			.ToListAsync(cancellationToken);

		return read.Select(AsTheDatabaseHasIt).ToList();
	}

	/// <summary>
	/// The projects owed a report count, across every tenant: those in one of the given states that either never had
	/// a count recorded, or had one recorded without a reading before retryUnreadableBefore. Oldest change of state
	/// first, and at most take of them. The rows are returned untracked.
	/// </summary>
	public async Task<List<TblPiProject>> ListDueAReportCountAsync(IReadOnlyCollection<string> inStates, DateTime retryUnreadableBefore, int take, CancellationToken cancellationToken = default)
	{
		// Unlike the other lists, these rows are neither attached nor merged.
		// RecordReportCountAsync reads each project again before writing.
		ArgumentNullException.ThrowIfNull(inStates);

		return await Context.TblPiProjects.AsNoTracking()
			.Where(tbl_pi_project => inStates.Contains(tbl_pi_project.State) && (tbl_pi_project.DateReportsCounted == null || (tbl_pi_project.ReportCount == null && tbl_pi_project.DateReportsCounted < retryUnreadableBefore)))
			.OrderBy(tbl_pi_project => tbl_pi_project.DateStateChanged)
			.Take(take)
			.ToListAsync(cancellationToken);
	}

	/// <summary>
	/// Writes a report count to the project, optionally only if its last change of state is still the given one.
	///
	/// Returns whether the write went through.
	/// </summary>
	public async Task<bool> RecordReportCountAsync(Guid piProjectId, int? count, DateTime? latestUtc, DateTime countedUtc, DateTime? onlyIfStateChangedAt = null, CancellationToken cancellationToken = default)
	{
		var current = await Context.TblPiProjects.AsNoTracking()
			.FirstOrDefaultAsync(tbl_pi_project => tbl_pi_project.PiProjectId == piProjectId, cancellationToken);

		// A project whose state changed after it was listed is skipped, so its count is not
		// applied to the wrong state.
		if (current == null || (onlyIfStateChangedAt.HasValue && current.DateStateChanged != onlyIfStateChangedAt.Value))
		{
			return false;
		}

		// The entity is attached as unchanged first, so only the three properties set below are
		// marked modified.
		var project = AsTheDatabaseHasIt(current);

		project.ReportCount = count;
		project.ReportLatestUtc = latestUtc;
		project.DateReportsCounted = countedUtc;

		// This also saves any other pending changes in the shared context.
		await Context.SaveChangesAsync(cancellationToken);

		return true;
	}

	/// <summary>
	/// Whether a project with this name already exists in a tenant, optionally ignoring one project, so that a
	/// project can keep its own name when it is renamed.
	/// </summary>
	public async Task<bool> NameExistsAsync(Guid tenantId, string name, Guid? excludingPiProjectId = null, CancellationToken cancellationToken = default)
	{
		// Name equality follows the database collation, not C# string comparison.
		return await Context.TblPiProjects.AnyAsync(tbl_pi_project => tbl_pi_project.TenantId == tenantId
			&& tbl_pi_project.Name == name
			&& (excludingPiProjectId == null || tbl_pi_project.PiProjectId != excludingPiProjectId), cancellationToken);
	}

	public async Task InsertAsync(TblPiProject project, CancellationToken cancellationToken = default)
	{
		if (project == null)
		{
			throw new ArgumentNullException(nameof(project));
		}

		Context.TblPiProjects.Add(project);
		await Context.SaveChangesAsync(cancellationToken);
	}

	public async Task UpdateAsync(TblPiProject project, CancellationToken cancellationToken = default)
	{
		if (project == null)
		{
			throw new ArgumentNullException(nameof(project));
		}

		// A tracked entity already records its own changes. Update on a detached one marks every
		// column modified.
		if (Context.Entry(project).State == EntityState.Detached)
		{
			Context.TblPiProjects.Update(project);
		}

		await Context.SaveChangesAsync(cancellationToken);
	}

	/// <summary>
	/// Brings a project's values up to date with what the database holds now. A tracked project is left unchanged
	/// afterwards.
	///
	/// Returns false when the project no longer exists.
	/// </summary>
	public async Task<bool> RefreshAsync(TblPiProject project, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(project);

		var current = await Context.TblPiProjects.AsNoTracking()
			.FirstOrDefaultAsync(tbl_pi_project => tbl_pi_project.PiProjectId == project.PiProjectId, cancellationToken);

		if (current == null)
		{
			return false;
		}

		var entry = Context.Entry(project);
		// On a detached entry this still copies the values onto the object. Tracking is not
		// started.
		entry.CurrentValues.SetValues(current);

		if (entry.State != EntityState.Detached)
		{
			// Resetting the originals as well leaves no pending write for the refreshed values.
			entry.OriginalValues.SetValues(current);
			entry.State = EntityState.Unchanged;
		}

		return true;
	}

	/// <summary>
	/// Whether the project has changes that have not been saved.
	/// </summary>
	public bool HasUnsavedChanges(TblPiProject project)
	{
		ArgumentNullException.ThrowIfNull(project);

		// A detached project counts as unsaved too, since its state is not Unchanged.
		return Context.Entry(project).State != EntityState.Unchanged;
	}

	/// <summary>
	/// Returns the tracked copy of a project read untracked: attaches the read when none is tracked yet, otherwise
	/// overwrites the tracked copy's values with the read and marks it unchanged.
	/// </summary>
	private TblPiProject AsTheDatabaseHasIt(TblPiProject read)
	{
		// Looks only in the change tracker by key, without querying the database.
		var tracked = Context.TblPiProjects.Local.FindEntry(read.PiProjectId);

		if (tracked == null)
		{
			Context.TblPiProjects.Attach(read);

			return read;
		}

		tracked.CurrentValues.SetValues(read);
		tracked.OriginalValues.SetValues(read);
		tracked.State = EntityState.Unchanged;

		return tracked.Entity;
	}

	/// <summary>
	/// Sets the verified date of the given projects and saves them in one round-trip.
	///
	/// Returns the projects that were deleted in the meantime, which are detached and left out of the save. Any
	/// other concurrency failure propagates.
	/// </summary>
	public async Task<IReadOnlyList<TblPiProject>> StampVerifiedAsync(IReadOnlyCollection<TblPiProject> projects, DateTime verifiedUtc, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(projects);

		var gone = new List<TblPiProject>();

		// An empty input skips the save entirely.
		if (projects.Count == 0)
		{
			return gone;
		}

		foreach (var project in projects)
		{
			// Stamps are set once, before the loop, so every retry saves the same values for the
			// remaining projects.
			project.DateStateVerified = verifiedUtc;
		}

		// Each retry only happens after at least one more project was detached, so there are at
		// most projects.Count + 1 attempts.
		while (true)
		{
			try
			{
				await Context.SaveChangesAsync(cancellationToken);

				return gone;
			}
			catch (DbUpdateConcurrencyException exception)
			{
				// Projects already found to be gone are detached and are not asked about again.
				var forgotten = false;

				foreach (var project in projects.Where(project => !gone.Contains(project)))
				{
					if (await ForgetIfDeletedAsync(project, exception, cancellationToken))
					{
						gone.Add(project);
						forgotten = true;
					}
				}

				if (!forgotten)
				{
					// Nothing new was found deleted, so retrying would fail the same way.
					throw;
				}
			}
		}
	}

	/// <summary>
	/// Detaches the project if the failed write involved it and its row no longer exists in the database.
	/// Returns whether it was detached.
	/// </summary>
	public async Task<bool> ForgetIfDeletedAsync(TblPiProject project, DbUpdateConcurrencyException exception, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentNullException.ThrowIfNull(exception);

		// The entries are matched by reference, so the caller must pass the instance that was
		// saved.
		var ownThatFailed = exception.Entries.Any(entry => entry.Entity == project);

		if (ownThatFailed == false)
		{
			// A failure on another row says nothing about this one.
			return false;
		}

		var stillThere = await Context.TblPiProjects.AsNoTracking()
			.AnyAsync(tbl_pi_project => tbl_pi_project.PiProjectId == project.PiProjectId, cancellationToken);

		if (stillThere == true)
		{
			// The write failed for another reason, which must not be masked as a deletion.
			return false;
		}

		// Detaching drops the pending write, so the next save leaves this row out.
		Context.Entry(project).State = EntityState.Detached;

		return true;
	}

	/// <summary>
	/// Deletes the project if it exists in this tenant.
	///
	/// Returns whether there was anything to delete.
	/// </summary>
	public async Task<bool> DeleteAsync(Guid tenantId, Guid piProjectId, CancellationToken cancellationToken = default)
	{
		// Scoping the lookup to the tenant means a project of another tenant is reported as not
		// found and left alone.
		var existing = await GetAsync(tenantId, piProjectId, cancellationToken);

		if (existing == null)
		{
			return false;
		}

		Context.TblPiProjects.Remove(existing);
		await Context.SaveChangesAsync(cancellationToken);

		return true;
	}
}
