/*
 * Reads, inserts, updates and deletes project backup rows through one shared EF Core context, and
 * every read filters by tenant and project. Reads run untracked, then each row passes through
 * AsTheDatabaseHasIt. That method either attaches the row or refreshes the instance the context
 * already tracks. As a result, every returned row is tracked, and a later UpdateAsync writes only
 * the properties the caller changed. Each write method calls SaveChangesAsync immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository for PI project backup record persistence.
    /// </summary>
    public class PiProjectBackupRepository
    {
        /// <summary>
        /// Instances tracked by this context stay tracked across calls for the life of the context,
        /// which the read and update paths depend on.
        /// </summary>
        protected readonly ValdetorContext Context;

        /// <summary>
        /// Initializes a new instance of the <see cref="PiProjectBackupRepository"/> class.
        /// </summary>
        public PiProjectBackupRepository(ValdetorContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Lists all backup records for a project, newest first.
        /// </summary>
        public async Task<List<TblPiProjectBackup>> ListByProjectAsync(Guid tenantId, Guid piProjectId, CancellationToken cancellationToken = default)
        {
            // Select keeps the DateCreated descending order, so the list holds the context's
            // tracked instances, newest first. No matching rows gives an empty list.
            return (await Context.TblPiProjectBackups
                .AsNoTracking()
                .Where(tbl_pi_project_backup => tbl_pi_project_backup.TenantId == tenantId && tbl_pi_project_backup.PiProjectId == piProjectId)
                .OrderByDescending(tbl_pi_project_backup => tbl_pi_project_backup.DateCreated)
                .ToListAsync(cancellationToken)).Select(AsTheDatabaseHasIt).ToList();
        }

        /// <summary>
        /// Retrieves a backup row by primary key, or null when absent or cross-tenant.
        /// </summary>
        public async Task<TblPiProjectBackup> GetAsync(Guid tenantId, Guid piProjectId, Guid piProjectBackupId, CancellationToken cancellationToken = default)
        {
            var entity = await Context.TblPiProjectBackups
                .AsNoTracking()
                .FirstOrDefaultAsync(tbl_pi_project_backup => tbl_pi_project_backup.TenantId == tenantId
                                         && tbl_pi_project_backup.PiProjectId == piProjectId
                                         && tbl_pi_project_backup.PiProjectBackupId == piProjectBackupId,
                    cancellationToken);
            // A miss returns null without touching the change tracker.
            return entity == null ? null : AsTheDatabaseHasIt(entity);
        }

        /// <summary>
        /// Lists the backup rows produced by one job, keyed by its task ARN.
        /// </summary>
        public async Task<List<TblPiProjectBackup>> ListByJobAsync(Guid tenantId, Guid piProjectId, string jobTaskArn, CancellationToken cancellationToken = default)
        {
            // Null, empty or whitespace values throw before any query runs. With no OrderBy, rows
            // come back in whatever order the database returns them.
            if (string.IsNullOrWhiteSpace(jobTaskArn))
            {
                throw new ArgumentException("A job task is required.", nameof(jobTaskArn));
            }
            return (await Context.TblPiProjectBackups
                .AsNoTracking()
                .Where(tbl_pi_project_backup => tbl_pi_project_backup.TenantId == tenantId
                                         && tbl_pi_project_backup.PiProjectId == piProjectId
                                         && tbl_pi_project_backup.JobTaskArn == jobTaskArn)
                .ToListAsync(cancellationToken)).Select(AsTheDatabaseHasIt).ToList();
        }

        /// <summary>
        /// Inserts a backup row.
        /// </summary>
        public async Task AddAsync(TblPiProjectBackup backup, CancellationToken cancellationToken = default)
        {
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }

            Context.TblPiProjectBackups.Add(backup);
            // After a successful save the entity stays tracked, so passing the same instance to
            // UpdateAsync skips the Update call.
            await Context.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Persists changes to a backup row, marking it for update when it is not tracked.
        /// </summary>
        public async Task UpdateAsync(TblPiProjectBackup backup, CancellationToken cancellationToken = default)
        {
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }

            // Tracked instances, from the read methods or AddAsync, rely on change detection, so
            // only changed columns are written. A detached instance goes through Update, which
            // marks every property modified.
            if (Context.Entry(backup).State == EntityState.Detached)
            {
                Context.TblPiProjectBackups.Update(backup);
            }

            await Context.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Removes every backup row for a project. Returns the count removed.
        /// </summary>
        public async Task<int> DeleteByProjectAsync(Guid tenantId, Guid piProjectId, CancellationToken cancellationToken = default)
        {
            // Rows load with tracking so RemoveRange can mark them Deleted. With no match the
            // count is zero and the save has nothing to write.
            var rows = await Context.TblPiProjectBackups
                .Where(tbl_pi_project_backup => tbl_pi_project_backup.TenantId == tenantId && tbl_pi_project_backup.PiProjectId == piProjectId)
                .ToListAsync(cancellationToken);
            Context.TblPiProjectBackups.RemoveRange(rows);
            await Context.SaveChangesAsync(cancellationToken);
            return rows.Count;
        }

        private TblPiProjectBackup AsTheDatabaseHasIt(TblPiProjectBackup read)
        {
            // Searches only instances already tracked by primary key, without a database query.
            var tracked = Context.TblPiProjectBackups.Local.FindEntry(read.PiProjectBackupId);
            if (tracked == null)
            {
                // Attaching marks the row Unchanged, so nothing is written until the caller edits
                // it.
                Context.TblPiProjectBackups.Attach(read);
                return read;
            }
            // Overwriting both current and original values discards unsaved edits. For example, a
            // property changed in memory to a new value but not saved reverts to the database
            // value just read, and the tracked instance is returned instead of the new copy.
            tracked.CurrentValues.SetValues(read);
            tracked.OriginalValues.SetValues(read);
            tracked.State = EntityState.Unchanged;
            return tracked.Entity;
        }
    }
}
