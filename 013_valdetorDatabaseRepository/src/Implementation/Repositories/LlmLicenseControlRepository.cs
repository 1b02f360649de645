using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// The operator's controls on an LLM license account, together with their
    /// history: switching a license off or on ("block") and deciding which models
    /// it is listed to use (<c>models_restricted</c>). Every control save records
    /// the change in the same save as the change itself.
    /// </summary>
    public class LlmLicenseControlRepository
    {
        /// <summary>
        /// A change block: detail is the reason (none given → null)
        /// </summary>
        public const string ChangeBlock = "block";

        /// <summary>
        /// A change unblock: detail is empty
        /// </summary>
        public const string ChangeUnblock = "unblock";

        /// <summary>
        /// A change to listed models: detail is exactly what the license may use now
        /// </summary>
        public const string ChangeModels = "models";

        /// <summary>The database context the repository operates against.</summary>
        protected readonly ValdetorContext Context;

        /// <summary>
        /// Initializes a new instance of the <see cref="LlmLicenseControlRepository"/> class.
        /// </summary>
        /// <param name="context">The database context the repository operates against.</param>
        public LlmLicenseControlRepository( ValdetorContext context )
        {
            ArgumentNullException.ThrowIfNull( context, nameof( context ) );

            Context = context;
        }

        /// <summary>
        /// One license's controls: the block flag and the row's LISTED models.
        /// An absent license is null; a restricted license with every listed row
        /// deleted is an empty list.
        /// </summary>
        /// <param name="licenseId">The license whose controls to read.</param>
        public async Task<LlmLicenseControlRow> ReadControlsAsync( string licenseId )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace( licenseId, nameof( licenseId ) );

            // Only the two flags are projected, so the account row is neither loaded in full nor
            // tracked.
            var row =
                await Context.TblSaasLlmLicenseAccounts.AsNoTracking()
                    .Where( _ => _.LicenseId == licenseId )
                    .Select( _ => new { _.IsBlocked, _.ModelsRestricted } )
                    .FirstOrDefaultAsync();

            if ( row == null )
            {
                return null;
            }

            // An unrestricted licence reports an empty list even if listed rows exist, because the
            // model table is not read on this path.
            if ( !row.ModelsRestricted )
            {
                return new LlmLicenseControlRow( row.IsBlocked, false, Array.Empty<String>() );
            }

            // The names come through the LlmModel navigation, translated to a join, in no
            // guaranteed order.
            List<String> names =
                await Context.TblSaasLlmLicenseModels.AsNoTracking()
                    .Where( _ => _.LicenseId == licenseId )
                    .Select( _ => _.LlmModel.Name )
                    .ToListAsync();

            return new LlmLicenseControlRow( row.IsBlocked, true, names );
        }

        /// <summary>
        /// Switches a license off for every request of its consumer, recording the
        /// reason and the staff member. Blocking an already-blocked license changes
        /// nothing and writes no change record; absent licenses return false.
        /// </summary>
        /// <param name="licenseId">The license to block.</param>
        /// <param name="reason">The reason recorded with the change; null or blank records none.</param>
        /// <param name="staffMember">The staff member recorded as blocking; must not be blank.</param>
        /// <param name="atUtc">The moment of the change, in UTC.</param>
        public async Task<Boolean> BlockAsync( String licenseId, String reason, String staffMember, DateTime atUtc )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace( licenseId, nameof( licenseId ) );
            ArgumentException.ThrowIfNullOrWhiteSpace( staffMember, nameof( staffMember ) );

            TblSaasLlmLicenseAccount license = await Context.TblSaasLlmLicenseAccounts.FirstOrDefaultAsync( _ => _.LicenseId == licenseId );

            // Absent and already-blocked both return false, so a caller cannot tell them apart
            // from the result. The early return also keeps the original BlockedAt, BlockedBy and
            // reason unchanged.
            if ( license == null || license.IsBlocked )
            {
                return false;
            }

            // A reason of "  " is stored as null, and " spam " as "spam"; the same value goes on
            // the account and on the change record.
            var normalizedReason = String.IsNullOrWhiteSpace( reason ) ? null : reason.Trim();

            license.IsBlocked = true;
            license.BlockedAt = atUtc;
            license.BlockedBy = staffMember;
            license.BlockReason = normalizedReason;
            license.DateModified = atUtc;
            license.ModifiedBy = staffMember;

            // The change record is added before the one SaveChangesAsync, so the flag and its
            // history commit together or not at all.
            Context.TblSaasLlmLicenseChanges.Add( Change(
                licenseId, ChangeBlock, normalizedReason, staffMember, atUtc ) );
            await Context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Switches a blocked license back on, recording the staff member. Unblocking
        /// a license that is not blocked changes nothing and writes no change record;
        /// absent licenses return false.
        /// </summary>
        /// <param name="licenseId">The license to unblock.</param>
        /// <param name="staffMember">The staff member recorded as unblocking; must not be blank.</param>
        /// <param name="atUtc">The moment of the change, in UTC.</param>
        public async Task<Boolean> UnblockAsync( String licenseId, String staffMember, DateTime atUtc )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace( licenseId, nameof( licenseId ) );
            ArgumentException.ThrowIfNullOrWhiteSpace( staffMember, nameof( staffMember ) );

            TblSaasLlmLicenseAccount license = await Context.TblSaasLlmLicenseAccounts.FirstOrDefaultAsync( _ => _.LicenseId == licenseId );

            if ( license == null || !license.IsBlocked )
            {
                return false;
            }

            // The block details are cleared, so once a licence is unblocked only the change
            // history still holds who blocked it and why.
            license.IsBlocked = false;
            license.BlockedAt = null;
            license.BlockedBy = null;
            license.BlockReason = null;
            license.DateModified = atUtc;
            license.ModifiedBy = staffMember;

            Context.TblSaasLlmLicenseChanges.Add( Change( licenseId, ChangeUnblock, null, staffMember, atUtc ) );
            await Context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Sets the license's model list, recording the staff member: unrestricted
        /// (every model offered, every listed row removed) or restricted to exactly
        /// the given models, which must all be rows of tbl_saas_llm_model. Absent
        /// licenses return false. Rows of other models are added, rows no longer wanted
        /// are deleted; rows already wanted keep their original CreatedBy and DateCreated.
        /// </summary>
        /// <param name="licenseId">The license whose model list to set.</param>
        /// <param name="restricted">True to restrict the license to the given models; false to offer every offered model.</param>
        /// <param name="modelIds">The models to list when restricted; must be empty when unrestricted.</param>
        /// <param name="staffMember">The staff member recorded as making the change; must not be blank.</param>
        /// <param name="atUtc">The moment of the change, in UTC.</param>
        public async Task<Boolean> SetModelsAsync( String licenseId, Boolean restricted, IReadOnlyCollection<Guid> modelIds, String staffMember, DateTime atUtc )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace( licenseId, nameof( licenseId ) );
            ArgumentNullException.ThrowIfNull( modelIds, nameof( modelIds ) );
            ArgumentException.ThrowIfNullOrWhiteSpace( staffMember, nameof( staffMember ) );

            // An unrestricted call with ids is rejected before any read, so no account lookup
            // happens for that input.
            if ( !restricted && modelIds.Count > 0 )
            {
                throw new ArgumentException( "A license with every model lists none.", nameof( modelIds ) );
            }

            TblSaasLlmLicenseAccount account = await Context.TblSaasLlmLicenseAccounts.FirstOrDefaultAsync( _ => _.LicenseId == licenseId );

            if ( account == null )
            {
                return false;
            }

            // Duplicates are removed first so the name count below can be compared with the number
            // of distinct ids; {a, a, b} becomes two ids and expects two names.
            var wanted = modelIds.Distinct().ToList();

            List<String> names = await Context.TblSaasLlmModels.AsNoTracking()
                .Where( _ => wanted.Contains( _.LlmModelId ) )
                .Select( _ => _.Name )
                .ToListAsync();

            // A shortfall means at least one id has no model row; the whole call is rejected and
            // nothing is written.
            if ( names.Count != wanted.Count )
            {
                throw new ArgumentException( "Every listed model must be a row of tbl_saas_llm_model.", nameof( modelIds ) );
            }

            // These rows are tracked, unlike the reads above, because some of them are removed in
            // the same save.
            List<TblSaasLlmLicenseModel> existing = await Context.TblSaasLlmLicenseModels.Where( _ => _.LicenseId == licenseId ).ToListAsync();

            // When unrestricted, wanted is empty, so every listed row for the licence is removed.
            Context.TblSaasLlmLicenseModels.RemoveRange( existing.Where( row => !wanted.Contains( row.LlmModelId ) ) );

            // Only ids with no existing row are added, so kept rows retain their original creator
            // and creation time.
            foreach ( Guid modelId in wanted.Where( modelId => existing.All( row => row.LlmModelId != modelId ) ) )
            {
                Context.TblSaasLlmLicenseModels.Add( new TblSaasLlmLicenseModel
                {
                    LicenseId = licenseId,
                    LlmModelId = modelId,
                    DateCreated = atUtc,
                    CreatedBy = staffMember
                } );
            }

            // The flag is written and a change recorded even when the list and flag are unchanged,
            // so repeating a call still adds a history entry.
            account.ModelsRestricted = restricted;
            account.DateModified = atUtc;
            account.ModifiedBy = staffMember;

            // Names are sorted ordinally so the detail is stable regardless of query order; for
            // example "only: alpha, beta". An empty restricted list is recorded as "only: (none)".
            var listedModels = restricted
                ? "only: " + ( names.Count == 0 ? "(none)" : String.Join( ", ", names.OrderBy( (String name) => name, StringComparer.Ordinal ) ) )
                : "all offered models";

            Context.TblSaasLlmLicenseChanges.Add( Change( licenseId, ChangeModels, listedModels, staffMember, atUtc ) );
            await Context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Reads the models a license is actually listed to use, in no particular order.
        /// </summary>
        /// <param name="licenseId">The license whose listed model ids to read.</param>
        public async Task<List<Guid>> GetListedModelIdsAsync( string licenseId )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace( licenseId, nameof( licenseId ) );

            return await Context.TblSaasLlmLicenseModels.AsNoTracking()
                .Where( _ => _.LicenseId == licenseId )
                .Select( _ => _.LlmModelId )
                .ToListAsync();
        }

        /// <summary>
        /// Lists the changes recorded for one license, newest first.
        /// </summary>
        /// <param name="licenseId">The license whose changes to list.</param>
        public async Task<List<TblSaasLlmLicenseChange>> GetChangesAsync( string licenseId )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace( licenseId, nameof( licenseId ) );

            return await Context.TblSaasLlmLicenseChanges.AsNoTracking()
                .Where( _ => _.LicenseId == licenseId )
                .OrderByDescending( _ => _.Ts )
                .ToListAsync();
        }

        /// <summary>
        /// Creates one change record.
        /// </summary>
        /// <param name="licenseId">The license the change belongs to.</param>
        /// <param name="kind">The kind of change, one of the Change* constants.</param>
        /// <param name="detail">The change's detail, if any.</param>
        /// <param name="staffMember">The staff member recorded.</param>
        /// <param name="atUtc">The moment of the change, in UTC.</param>
        private static TblSaasLlmLicenseChange Change( String licenseId, String kind, String detail, String staffMember, DateTime atUtc )
        {
            // Each record gets a fresh id, so two changes with the same timestamp remain distinct
            // rows, though their order in the newest-first list is then not fixed.
            return new TblSaasLlmLicenseChange
            {
                ChangeId = Guid.NewGuid(),
                LicenseId = licenseId,
                Kind = kind,
                Detail = detail,
                StaffMember = staffMember,
                Ts = atUtc
            };
        }
    }
}
