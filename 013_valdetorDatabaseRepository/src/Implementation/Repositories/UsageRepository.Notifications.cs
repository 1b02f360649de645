using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using valdetor.DatabaseRepository.Models;

using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Persistence operations for valdetor usage accounting.
    /// </summary>
    public partial class UsageRepository
    {
        /// <summary>
        /// The total USD charged against one cost event. Null costs count as zero.
        /// </summary>
        public async Task<decimal> SumChargedCostUsdForCostEventAsync (Guid costEventId)
        {
            // Entries that aren't charges are ignored. With no matching charges, the list is empty
            // and the sum is 0.
            var charges = await Context.TblSaasUsageEntries
                .AsNoTracking ()
                .Where (tbl_saas_usage_entry => tbl_saas_usage_entry.CostEventId == costEventId && tbl_saas_usage_entry.Kind == "charge")
                .Select (tbl_saas_usage_entry => tbl_saas_usage_entry.CostUsd)
                .ToListAsync ();
            return charges.Sum (cost => cost ?? 0m);
        }

        public async Task<List<UsageCumulativeCostOwed>> ListCumulativeCostOwedAsync (decimal minimumOwedUsd)
        {
            // The rows come back ordered by EventId, and the filtered result later keeps that
            // order.
            var costs = await Context.VwCentralCostEventPriceds
                .AsNoTracking ()
                .Where (cost => cost.EstimatedCostUsd != null && cost.EstimatedCostUsd > 0 && cost.TokensReported == true)
                .Where (cost => cost.MetersUsage || Context.TblSaasUsageEntries.AsNoTracking ().Any (entry => entry.CostEventId == cost.EventId))
                .OrderBy (cost => cost.EventId)
                .ToListAsync ().ConfigureAwait (false);
            // Batch the per-event charged sums into one grouped query instead of one round trip per cost event.
            var eventIds = costs.Select (cost => cost.EventId).ToList ();
            // Entries with a null CostEventId are left out, because the grouping key unwraps
            // CostEventId.Value.
            var chargedByCostEvent = await Context.TblSaasUsageEntries
                .AsNoTracking ()
                .Where (entry => entry.Kind == "charge" && entry.CostEventId != null && eventIds.Contains (entry.CostEventId.Value))
                .GroupBy (entry => entry.CostEventId!.Value)
                .Select (group => new
                {
                    CostEventId = group.Key,
                    Charged = group.Sum (entry => entry.CostUsd ?? 0m)
                })
                .ToDictionaryAsync (entry => entry.CostEventId, entry => entry.Charged)
                .ConfigureAwait (false);
            // The owed amount is the estimate minus what was already charged. For example, an
            // estimate of 1.50 with 0.40 charged leaves 1.10, which is listed only when
            // minimumOwedUsd is at most 1.10. The first check also keeps zero and negative
            // remainders out when minimumOwedUsd is zero or less.
            return costs
                .Select (cost => (Cost: cost, Charged: chargedByCostEvent.GetValueOrDefault (cost.EventId)))
                .Where (entry => (entry.Cost.EstimatedCostUsd ?? 0m) - entry.Charged > 0m
                    && (entry.Cost.EstimatedCostUsd ?? 0m) - entry.Charged >= minimumOwedUsd)
                .Select (entry => Owed (entry.Cost, entry.Cost.RunStartedAt, entry.Cost.UserId, entry.Cost.FeatureKind, entry.Charged))
                .ToList ();
        }

        /// <summary>
        /// The builder throws InvalidOperationException when a column the owed record needs is
        /// null. One bad row fails the whole list instead of being skipped.
        /// </summary>
        private static UsageCumulativeCostOwed Owed (VwCentralCostEventPriced cost, DateTime? runStartedAt, Guid? userId, string featureKind, decimal charged)
        {
            return new UsageCumulativeCostOwed (
                cost.EventId,
                cost.TenantId ?? throw new InvalidOperationException ($"Cost event {cost.EventId} has no tenant; only rows joined to a tenant's usage account are listed."),
                cost.TenantName,
                cost.ProjectId,
                cost.ProjectName,
                cost.LicenseKey,
                cost.SessionId ?? throw new InvalidOperationException ($"Cost event {cost.EventId} has no session; only session rows are listed."),
                DateTime.SpecifyKind (runStartedAt ?? throw new InvalidOperationException (
                    $"Cost event {cost.EventId} is marked usage_metered but has no run_started_at; the harvest writes both together."), DateTimeKind.Utc),
                userId,
                cost.ModelId ?? throw new InvalidOperationException ($"Cost event {cost.EventId} has no model; only rows with a model are listed."),
                cost.InputTokens,
                cost.OutputTokens,
                cost.CacheReadTokens,
                cost.CacheWriteTokens,
                cost.EstimatedCostUsd ?? throw new InvalidOperationException ($"Cost event {cost.EventId} has no priced cost; only priced rows are listed."),
                charged,
                featureKind);
        }

        /// <summary>
        /// Try to claim a notification slot by inserting a "claimed" row. Returns true when this caller wins the
        /// (tenant, kind, dedupe key, recipient) uniqueness - i.e. no other worker has sent or is sending this recipient
        /// this period. Returns false when another caller already claimed it (unique-index violation). The caller then
        /// sends the email and finalizes the row to "sent" (or discards it on failure so the period stays open).
        /// </summary>
        public async Task<bool> TryClaimNotificationAsync (TblSaasUsageNotification notification)
        {
            ArgumentNullException.ThrowIfNull (notification);
            ArgumentException.ThrowIfNullOrEmpty (notification.Kind);
            ArgumentException.ThrowIfNullOrEmpty (notification.DedupeKey);
            ArgumentException.ThrowIfNullOrEmpty (notification.Recipient);
            ArgumentException.ThrowIfNullOrEmpty (notification.Subject);

            // A caller-supplied id is kept. Only an empty Guid is replaced, so the id logged and
            // returned through the row is the one that was saved.
            if (notification.NotificationId == Guid.Empty)
            {
                notification.NotificationId = Guid.NewGuid ();
            }

            // Status, error and sent date are reset on every call, so whatever the caller passed
            // in for them is ignored.
            notification.Status = "claimed";
            notification.ErrorMessage = null;
            notification.DateSent = null;
            notification.DateCreated = DateTime.UtcNow;

            Context.TblSaasUsageNotifications.Add (notification);
            try
            {
                await Context.SaveChangesAsync ();
            }
            catch (DbUpdateException exception) when (IsUniqueViolation (exception))
            {
                // Detach the conflicting insert so the context stays clean for the caller.
                Context.Entry (notification).State = EntityState.Detached;
                // Report the claim as lost only when a row for this slot really exists; any other conflict propagates.
                var conflictExists = await Context.TblSaasUsageNotifications
                    .AsNoTracking ()
                    .AnyAsync (tbl_saas_usage_notification => tbl_saas_usage_notification.TenantId == notification.TenantId
                        && tbl_saas_usage_notification.Kind == notification.Kind
                        && tbl_saas_usage_notification.DedupeKey == notification.DedupeKey
                        && tbl_saas_usage_notification.Recipient == notification.Recipient);
                // A unique violation with no matching row points to some other index. It is
                // rethrown so it isn't reported as a lost claim.
                if (!conflictExists)
                {
                    throw;
                }

                Log.Information ("UsageRepository::TryClaimNotificationAsync tenant={TenantId} kind={Kind} key={DedupeKey} already claimed",
                    notification.TenantId, notification.Kind, notification.DedupeKey);
                return false;
            }

            // Detach so the caller's subsequent reads/updates go to the database rather than this cached instance.
            Context.Entry (notification).State = EntityState.Detached;
            Log.Information ("UsageRepository::TryClaimNotificationAsync tenant={TenantId} kind={Kind} key={DedupeKey} claimed as {NotificationId}",
                notification.TenantId, notification.Kind, notification.DedupeKey, notification.NotificationId);
            return true;
        }

        /// <summary>
        /// Finalize a previously claimed notification to "sent" with the delivery timestamp.
        /// </summary>
        public async Task MarkNotificationSentAsync (Guid notificationId)
        {
            // The row is loaded tracked, so SaveChanges writes only the changed columns. It is
            // detached afterwards, so later reads through this context come from the database.
            TblSaasUsageNotification? notification = await GetNotificationForUpdateAsync (notificationId);
            notification.Status = "sent";
            notification.ErrorMessage = null;
            notification.DateSent = DateTime.UtcNow;
            await Context.SaveChangesAsync ();
            Context.Entry (notification).State = EntityState.Detached;
        }

        /// <summary>
        /// Finalize a claimed notification to "failed" with an error message (leaves the row in place).
        /// </summary>
        public async Task MarkNotificationFailedAsync (Guid notificationId, string errorMessage)
        {
            ArgumentException.ThrowIfNullOrEmpty (errorMessage);
            TblSaasUsageNotification? notification = await GetNotificationForUpdateAsync (notificationId);
            notification.Status = "failed";
            // The message is cut to its first 2000 characters before it is stored.
            notification.ErrorMessage = errorMessage.Length > 2000 ? errorMessage.Substring (0, 2000) : errorMessage;
            notification.DateSent = null;
            await Context.SaveChangesAsync ();
            Context.Entry (notification).State = EntityState.Detached;
        }

        /// <summary>
        /// Whether any notification row - claimed, sent, or failed - already exists for any of the given dedupe keys
        /// within a tenant (and kind).
        /// </summary>
        public async Task<bool> AnyNotificationAsync (Guid tenantId, string kind, IReadOnlyCollection<string> dedupeKeys)
        {
            ArgumentException.ThrowIfNullOrEmpty (kind);
            ArgumentNullException.ThrowIfNull (dedupeKeys);
            // An empty key list is rejected instead of answering false.
            if (dedupeKeys.Count == 0)
            {
                throw new ArgumentException ("At least one dedupe key is needed.", nameof (dedupeKeys));
            }

            // Rows of every status count, so a failed notification still blocks its keys here.
            return await Context.TblSaasUsageNotifications
                .AsNoTracking ()
                .AnyAsync (tbl_saas_usage_notification => tbl_saas_usage_notification.TenantId == tenantId
                    && tbl_saas_usage_notification.Kind == kind
                    && dedupeKeys.Contains (tbl_saas_usage_notification.DedupeKey));
        }

        /// <summary>
        /// Fetch a notification row by id.
        /// </summary>
        public async Task<TblSaasUsageNotification?> GetNotificationAsync (Guid notificationId)
        {
            return await Context.TblSaasUsageNotifications
                .AsNoTracking ()
                .FirstOrDefaultAsync (tbl_saas_usage_notification => tbl_saas_usage_notification.NotificationId == notificationId);
        }

        /// <summary>
        /// Atomically reclaim a stale claim for the same slot. One UPDATE wins the race; concurrent callers get (null).
        /// Returns the reclaimed notification id when this caller won.
        /// </summary>
        public async Task<Guid?> TryReclaimNotificationAsync (Guid tenantId, string kind, string dedupeKey, string recipient,
            string subject, DateTime claimedBefore)
        {
            ArgumentNullException.ThrowIfNull (subject);
            // Both statements run as one batch, in order. The UPDATE only matches a row whose
            // status is "failed" or a "claimed" row created before claimedBefore. The SELECT then
            // finds that row again by the new date_created and status. A caller whose UPDATE
            // matched nothing gets an empty result, so FirstOrDefault gives null.
            const string sql = @"
UPDATE tbl_saas_usage_notification
   SET status = @p5,
       recipient = @p3,
       subject = @p4,
       error_message = NULL,
       date_sent = NULL,
       date_created = @p6
 WHERE tenant_id = @p0 AND kind = @p1 AND dedupe_key = @p2
   AND ((status = @p7 AND date_created < @p8) OR status = @p9);
SELECT notification_id
  FROM tbl_saas_usage_notification
 WHERE tenant_id = @p0 AND kind = @p1 AND dedupe_key = @p2
   AND date_created = @p6 AND status = @p5;";
            // The arguments are bound in order to @p0 through @p9. "claimed" appears twice because
            // @p5 is the new status and @p7 is the stale status being matched. Reordering them
            // changes which rows the UPDATE touches.
            var results = await Context.Database.SqlQueryRaw<Guid?> (
                sql,
                tenantId,
                kind,
                dedupeKey,
                recipient,
                subject,
                "claimed",
                DateTime.UtcNow,
                "claimed",
                claimedBefore,
                "failed").ToListAsync ().ConfigureAwait (false);
            return results.FirstOrDefault ();
        }

        /// <returns>
        /// The tenant's display name and the emails of its enabled tenant administrators.
        /// </returns>
        public async Task<UsageTenantAdministrators> GetTenantAdministratorsAsync (Guid tenantId)
        {
            var contacts = await GetTenantAdministratorContactsAsync (tenantId);
            return new UsageTenantAdministrators (
                contacts.DisplayName,
                contacts.Administrators.Select (administrator => administrator.Email).ToList ());
        }

        /// <summary>
        /// Keep a region run notification for later replay. Returns false when the same run is already kept.
        /// </summary>
        public async Task<bool> SpoolRegionRunAsync (Guid tenantId, string featureKind, string runReference, string payload, DateTime utcNow)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace (featureKind);
            ArgumentException.ThrowIfNullOrWhiteSpace (runReference);
            ArgumentException.ThrowIfNullOrWhiteSpace (payload);

            var row = new TblSaasUsageRegionSpool
            {
                SpoolId = Guid.NewGuid (),
                TenantId = tenantId,
                FeatureKind = featureKind,
                RunReference = runReference,
                Payload = payload,
                DateCreated = utcNow
            };
            Context.TblSaasUsageRegionSpools.Add (row);
            try
            {
                // A duplicate run is reported as false instead of an exception. The finally block
                // detaches the row on every path, so a duplicate that failed to insert is not
                // retried on the next SaveChanges.
                await Context.SaveChangesAsync ();
                return true;
            }
            catch (DbUpdateException exception) when (IsUniqueOrPrimaryKeyViolation (exception))
            {
                Log.Information ("UsageRepository::SpoolRegionRunAsync tenant={TenantId} feature={FeatureKind} run={RunReference} is already kept",
                    tenantId, featureKind, runReference);
                return false;
            }
            finally
            {
                Context.Entry (row).State = EntityState.Detached;
            }
        }

        /// <summary>
        /// Read all spooled region run notifications, oldest first (no tenant filter).
        /// </summary>
        public async Task<List<TblSaasUsageRegionSpool>> ListSpooledRegionRunsAsync ()
        {
            return await Context.TblSaasUsageRegionSpools
                .AsNoTracking ()
                .OrderBy (tbl_saas_usage_region_spool => tbl_saas_usage_region_spool.DateCreated)
                .ToListAsync ();
        }

        /// <summary>
        /// Bookkeep a failed replay attempt: increment the attempt count and record the latest error.
        /// </summary>
        public async Task MarkSpooledRegionRunAttemptAsync (Guid spoolId, string error, DateTime utcNow)
        {
            ArgumentNullException.ThrowIfNull (error);
            const string sql = @"
UPDATE tbl_saas_usage_region_spool
   SET attempt_count = attempt_count + 1,
       last_error = @p1,
       date_last_attempted = @p2
 WHERE spool_id = @p0;";
            // The counter is incremented inside the database, so concurrent attempts don't
            // overwrite each other's count. An unknown spoolId updates nothing and raises no
            // error.
            await Context.Database.ExecuteSqlRawAsync (sql, spoolId, error, utcNow).ConfigureAwait (false);
        }

        /// <summary>
        /// Remove a spool row.
        /// </summary>
        public async Task RemoveSpooledRegionRunAsync (Guid spoolId)
        {
            // The delete runs straight in the database without loading or tracking the row. A
            // missing id removes nothing.
            await Context.TblSaasUsageRegionSpools
                .Where (tbl_saas_usage_region_spool => tbl_saas_usage_region_spool.SpoolId == spoolId)
                .ExecuteDeleteAsync ();
        }

        /// <summary>
        /// All tenant ids, ordered by tenant name.
        /// </summary>
        public async Task<List<Guid>> ListTenantIdsAsync ()
        {
            return await Context.TblTenants
                .AsNoTracking ()
                .OrderBy (tbl_tenant => tbl_tenant.Name)
                .Select (tbl_tenant => tbl_tenant.TenantId)
                .ToListAsync ();
        }

        /// <summary>
        /// The tenant's display name (its id when the tenant is unknown) and its enabled, non-service tenant administrators.
        /// </summary>
        public async Task<(string DisplayName, IReadOnlyList<UsageRegionAdministrator> Administrators)> GetTenantAdministratorContactsAsync (Guid tenantId)
        {
            TblTenant? tenant = await Context.TblTenants
                .AsNoTracking ()
                .SingleOrDefaultAsync (tbl_tenant => tbl_tenant.TenantId == tenantId)
                .ConfigureAwait (false);
            List<UsageRegionAdministrator> administrators = await TenantAdministratorUsers (tenantId)
                .Where (tbl_user => !tbl_user.IsServiceAccount)
                .Select (tbl_user => new UsageRegionAdministrator (tbl_user.Emails, tbl_user.DisplayName))
                .ToListAsync ().ConfigureAwait (false);
            // When the tenant is unknown, its id string is used as the display name, and the
            // administrators list may still be filled.
            return (tenant?.Name ?? tenantId.ToString (), administrators);
        }

        /// <summary>
        /// Whether a user is one of a tenant's administrators: a user linked to the tenant with an administration
        /// role (Tenant Administrator or Studio Administrator), or the desktop seed user, that is not disabled.
        /// </summary>
        /// <returns>True when that directory user is an enabled tenant administrator.</returns>
        public async Task<bool> IsTenantAdministratorAsync (Guid tenantId, Guid userId)
        {
            return await TenantAdministratorUsers (tenantId)
                .AnyAsync (tbl_user => tbl_user.UserId == userId);
        }

        /// <summary>
        /// The enabled users linked to the tenant who administer it through an administration role, plus the desktop seed user.
        /// </summary>
        private IQueryable<TblUser> TenantAdministratorUsers (Guid tenantId)
        {
            return Context.TblUserTenants
                .Join (Context.TblUsers,
                    tbl_user_tenant => tbl_user_tenant.UserId,
                    tbl_user => tbl_user.UserId,
                    (tbl_user_tenant, tbl_user) => new { tbl_user_tenant, tbl_user })
                .Where (link => link.tbl_user_tenant.TenantId == tenantId
                    && (link.tbl_user.RoleId == 5 || link.tbl_user.RoleId == 10 || link.tbl_user.UserId == DesktopSeedIdentity.UserId) && !link.tbl_user.Disabled)
                .Select (link => link.tbl_user);
        }

        /// <summary>
        /// Narrow the tenant's enabled administrators to accounts eligible for usage notification mail:
        /// service accounts are left out.
        /// </summary>
        private IQueryable<TblUser> CreditEmailRecipientUsers (Guid tenantId)
        {
            return LinkedEnabledAdministratorUsers (tenantId)
                .Where (tbl_user => !tbl_user.IsServiceAccount);
        }

        /// <summary>
        /// The enabled users linked to the tenant whose role administers it (Tenant Administrator or Studio Administrator).
        /// </summary>
        private IQueryable<TblUser> LinkedEnabledAdministratorUsers (Guid tenantId)
        {
            return Context.TblUserTenants
                .Join (Context.TblUsers,
                    tbl_user_tenant => tbl_user_tenant.UserId,
                    tbl_user => tbl_user.UserId,
                    (tbl_user_tenant, tbl_user) => new { tbl_user_tenant, tbl_user })
                .Where (link => link.tbl_user_tenant.TenantId == tenantId
                    && (link.tbl_user.RoleId == 5 || link.tbl_user.RoleId == 10) && !link.tbl_user.Disabled)
                .Select (link => link.tbl_user);
        }

        /// <summary>
        /// The tenant a Pi project belongs to, or null when the project does not exist.
        /// </summary>
        /// <returns>The owning tenant id, or null when the project is unknown.</returns>
        public async Task<Guid?> GetPiProjectTenantAsync (Guid piProjectId)
        {
            return await Context.TblPiProjects
                .AsNoTracking ()
                .Where (tbl_pi_project => tbl_pi_project.PiProjectId == piProjectId)
                .Select (tbl_pi_project => tbl_pi_project.TenantId)
                .FirstOrDefaultAsync ();
        }
    }
}
