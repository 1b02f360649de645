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
    /// Repository for project-scoped API key persistence.
    /// </summary>
    public class PiProjectKeyRepository
    {
        protected readonly ValdetorContext Context;

        /// <summary>
        /// Initializes a new instance of the <see cref="PiProjectKeyRepository"/> class.
        /// </summary>
        public PiProjectKeyRepository(ValdetorContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Lists all keys for a project, newest first.
        /// </summary>
        public async Task<List<TblPiProjectKey>> ListByProjectAsync(Guid tenantId, Guid piProjectId, CancellationToken cancellationToken = default)
        {
            // Unlike the backup reads, this query tracks its results, so edits to the returned
            // keys are saved by a later SaveChanges on this context.
            return await Context.TblPiProjectKeys
                .Where(tbl_pi_project_key => tbl_pi_project_key.TenantId == tenantId && tbl_pi_project_key.PiProjectId == piProjectId)
                .OrderByDescending(tbl_pi_project_key => tbl_pi_project_key.DateCreated)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Retrieves a key by the hash of the plaintext key. No tenant filter is applied.
        /// </summary>
        public async Task<TblPiProjectKey> GetByHashAsync(string keyHash, CancellationToken cancellationToken = default)
        {
            // Null, empty or whitespace-only hashes are rejected before any query runs.
            if (string.IsNullOrWhiteSpace(keyHash))
            {
                throw new ArgumentException("A key hash is required.", nameof(keyHash));
            }
            // The match is an exact comparison against the stored hash; callers pass the hash, not
            // the plaintext key. With several matches, the row returned is not defined because no
            // order is applied.
            return await Context.TblPiProjectKeys
                .FirstOrDefaultAsync(tbl_pi_project_key => tbl_pi_project_key.KeyHash == keyHash, cancellationToken);
        }

        /// <summary>
        /// Retrieves a key by primary key, or null when absent or cross-tenant.
        /// </summary>
        public async Task<TblPiProjectKey> GetAsync(Guid tenantId, Guid piProjectId, Guid piProjectKeyId, CancellationToken cancellationToken = default)
        {
            // Matching tenant and project as well as the id makes a key from another project or
            // tenant come back as null.
            return await Context.TblPiProjectKeys
                .FirstOrDefaultAsync(tbl_pi_project_key => tbl_pi_project_key.TenantId == tenantId
                                         && tbl_pi_project_key.PiProjectId == piProjectId
                                         && tbl_pi_project_key.PiProjectKeyId == piProjectKeyId,
                    cancellationToken);
        }

        /// <summary>
        /// Inserts a key.
        /// </summary>
        public async Task AddAsync(TblPiProjectKey key, CancellationToken cancellationToken = default)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            Context.TblPiProjectKeys.Add(key);
            await Context.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Persists changes to a key, marking it for update when it is not tracked.
        /// </summary>
        public async Task UpdateAsync(TblPiProjectKey key, CancellationToken cancellationToken = default)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Update marks every column as modified, so it is used only for detached instances;
            // tracked ones already record their own changes.
            if (Context.Entry(key).State == EntityState.Detached)
            {
                Context.TblPiProjectKeys.Update(key);
            }

            await Context.SaveChangesAsync(cancellationToken);
        }
    }
}
