using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public partial class UsageRepository
	{
		public async Task<string> GetUsageTenantRegionAsync(Guid tenantId)
		{
			return await Context.TblSaasUsageTenants
				.AsNoTracking()
				.Where(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tenantId)
				.Select(tbl_saas_usage_tenant => tbl_saas_usage_tenant.Region)
				.FirstOrDefaultAsync();
		}

		/// <summary>
		/// Registers a tenant of another region in this database's registry. A tenant of this database, or one
		/// already registered to a different region, is refused with <see cref="UsageRegionRegistration.OtherRegion"/>.
		/// A new tenant gets its registry row, its region row with administrators and its account
		/// (<see cref="UsageRegionRegistration.Registered"/>). A repeat registration for the same region updates the
		/// tenant's name, profile and administrators and adds a missing account, inside the tenant's serialised
		/// transaction.
		/// </summary>
		public async Task<UsageRegionRegistration> RegisterRegionTenantAsync(Guid tenantId, string region, UsageRegionTenantProfile profile)
		{
			if (region == null) throw new ArgumentNullException(nameof(region));
			if (profile == null) throw new ArgumentNullException(nameof(profile));
			if (tenantId == Guid.Empty) throw new ArgumentException("A registered tenant has an id.", nameof(tenantId));
			// The region "home" is refused here because it stands for this database's own tenants;
			// GetRegionTenantNameAsync filters on it, so a tenant registered as "home" would never
			// count as another region.
			if (string.Equals(region, "home", StringComparison.Ordinal) || region.Trim().Length == 0)
			{
				throw new ArgumentException($"'{region}' is not another region.", nameof(region));
			}

			var wanted = UsageTenantRegistry.Normalised(profile);
			var utcNow = DateTime.UtcNow;
			var existing = await Context.TblSaasUsageTenants
				.FirstOrDefaultAsync(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tenantId);
			if (existing == null)
			{
				// A tenant that already lives in this database must not also be registered as
				// another region's tenant, so it is refused before anything is added.
				if (await Context.TblTenants.AsNoTracking().AnyAsync(tbl_tenant => tbl_tenant.TenantId == tenantId))
				{
					Log.Warning("UsageRepository::RegisterRegionTenantAsync REFUSED tenant={TenantId} region={Region}: it is a tenant of this database",
						tenantId, region);
					return UsageRegionRegistration.OtherRegion;
				}

				var row = new TblSaasUsageTenant
				{
					TenantId = tenantId,
					Region = region,
					TenantName = wanted.TenantName,
					DateCreated = utcNow,
					DateModified = utcNow
				};
				var regionRow = RegionRowOf(tenantId, wanted, utcNow);
				// The new account is built before the three rows are added, so a throw here leaves
				// nothing pending on the context.
				var account = await UsageNewAccount.ForRegionTenantAsync(Context, tenantId, region, utcNow);
				Context.TblSaasUsageTenants.Add(row);
				Context.TblSaasUsageRegionTenants.Add(regionRow);
				Context.TblSaasUsageAccounts.Add(account);
				try
				{
					await Context.SaveChangesAsync();
					DetachRegistration(row, regionRow, account);
					Log.Information("UsageRepository::RegisterRegionTenantAsync tenant={TenantId} region={Region} registered with allowance={MonthlyAllowance} stopLimitUsd={StopLimitUsd} agentOwnProvider={AgentOwnProvider} administrators={Administrators}",
						tenantId, region, account.MonthlyAllowance, account.StopLimitUsd, wanted.AgentOwnProvider, wanted.Administrators.Count);
					return UsageRegionRegistration.Registered;
				}
				catch (DbUpdateException ex) when (IsUniqueOrPrimaryKeyViolation(ex))
				{
					// A concurrent writer inserted the same tenant first. Our three rows are
					// detached so a later SaveChangesAsync on this context does not try to insert
					// them again. The winner's row is then reread and goes through the same region
					// check below, as a repeat registration would.
					DetachRegistration(row, regionRow, account);
					// A duplicate-key refusal with no registry row afterwards means the conflict
					// came from somewhere else, so it is raised rather than treated as success.
					existing = await Context.TblSaasUsageTenants
						.FirstOrDefaultAsync(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tenantId)
						?? throw new InvalidOperationException($"Registering tenant {tenantId} was refused as a duplicate, yet no registry row holds it.", ex);
					Log.Information("UsageRepository::RegisterRegionTenantAsync tenant={TenantId} region={Region} registered by a concurrent writer as {Winner}",
						tenantId, region, existing.Region);
				}
			}

			// Region names are compared ordinally, so a region that differs only by case counts as
			// another region and is refused.
			if (!string.Equals(existing.Region, region, StringComparison.Ordinal))
			{
				// The row is detached on both paths, so nothing loaded outside the serialised
				// transaction stays tracked.
				Context.Entry(existing).State = EntityState.Detached;
				Log.Warning("UsageRepository::RegisterRegionTenantAsync REFUSED tenant={TenantId} region={Region}: it is registered to region {Registered}",
					tenantId, region, existing.Region);
				return UsageRegionRegistration.OtherRegion;
			}
			Context.Entry(existing).State = EntityState.Detached;

			// The update rereads every row inside the tenant's transaction. The values read before
			// this call only decide whether the update runs.
			var outcome = await RunSerializedForTenantAsync(tenantId, () => UpdateRegionTenantAsync(tenantId, region, wanted, utcNow));
			Log.Information("UsageRepository::RegisterRegionTenantAsync tenant={TenantId} region={Region} {Outcome} accountAdded={AccountAdded} agentOwnProvider={AgentOwnProvider} administrators={Administrators}",
				tenantId, region, outcome.Outcome, outcome.AccountAdded, wanted.AgentOwnProvider, wanted.Administrators.Count);
			return outcome.Outcome;
		}

		/// <summary>
		/// The update of an already registered tenant's registry rows, run inside that tenant's serialised
		/// transaction so the change cannot interleave another write.
		/// </summary>
		private async Task<(UsageRegionRegistration Outcome, bool AccountAdded)> UpdateRegionTenantAsync(Guid tenantId, string region, UsageRegionTenantProfile wanted, DateTime utcNow)
		{
			// FirstAsync throws if the registry row disappeared between the check above and this
			// transaction.
			var tenantRow = await Context.TblSaasUsageTenants
				.FirstAsync(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tenantId);
			var changed = false;
			if (!string.Equals(tenantRow.TenantName, wanted.TenantName, StringComparison.Ordinal))
			{
				tenantRow.TenantName = wanted.TenantName;
				tenantRow.DateModified = utcNow;
				changed = true;
			}

			var regionRow = await Context.TblSaasUsageRegionTenants
				.Include(tbl_saas_usage_region_tenant => tbl_saas_usage_region_tenant.TblSaasUsageTenantAdmins)
				.FirstOrDefaultAsync(tbl_saas_usage_region_tenant => tbl_saas_usage_region_tenant.TenantId == tenantId);
			if (regionRow == null)
			{
				Context.TblSaasUsageRegionTenants.Add(RegionRowOf(tenantId, wanted, utcNow));
				changed = true;
			}
			else if (!SameProfile(regionRow, wanted))
			{
				regionRow.AgentOwnProvider = wanted.AgentOwnProvider;
				regionRow.EmailLanguage = wanted.EmailLanguage;
				regionRow.DateModified = utcNow;
				ReplaceAdministrators(regionRow, wanted);
				changed = true;
			}

			var hasAccount = await Context.TblSaasUsageAccounts
				.AnyAsync(tbl_saas_usage_account => tbl_saas_usage_account.TenantId == tenantId);
			if (!hasAccount)
			{
				// An account is added even when the profile is unchanged. This alone does not set
				// changed, so the outcome can be AlreadyRegistered with AccountAdded true.
				Context.TblSaasUsageAccounts.Add(await UsageNewAccount.ForRegionTenantAsync(Context, tenantId, region, utcNow));
			}
			await Context.SaveChangesAsync();
			// The saved entities are detached so later reads on this repository return fresh
			// instances.
			DetachRegistryEntities();
			return (changed ? UsageRegionRegistration.Updated : UsageRegionRegistration.Unchanged, !hasAccount);
		}

		/// <summary>
		/// Detaches the rows a registration added, so later reads on the same context load fresh instances
		/// instead of returning these tracked ones.
		/// </summary>
		private void DetachRegistration(TblSaasUsageTenant row, TblSaasUsageRegionTenant regionRow, TblSaasUsageAccount account)
		{
			Context.Entry(row).State = EntityState.Detached;
			foreach (var administrator in regionRow.TblSaasUsageTenantAdmins)
			{
				Context.Entry(administrator).State = EntityState.Detached;
			}
			Context.Entry(regionRow).State = EntityState.Detached;
			Context.Entry(account).State = EntityState.Detached;
		}

		/// <summary>
		/// Detaches every registry entity tracked by this repository instance: tenant rows, region rows,
		/// their administrators and accounts.
		/// </summary>
		private void DetachRegistryEntities()
		{
			// The entries are copied to a list first because detaching changes the tracker's entry
			// set while it is being enumerated.
			var registryEntries = Context.ChangeTracker.Entries()
				.Where(entry => entry.Entity is TblSaasUsageTenant
					|| entry.Entity is TblSaasUsageRegionTenant
					|| entry.Entity is TblSaasUsageTenantAdmin
					|| entry.Entity is TblSaasUsageAccount)
				.ToList();
			foreach (var entry in registryEntries)
			{
				entry.State = EntityState.Detached;
			}
		}

		/// <summary>
		/// The region row agrees with the profile on the agent provider flag, the e-mail language and the
		/// administrator set (addresses and names, regardless of the rows' order), so an unchanged profile
		/// skips the write entirely.
		/// </summary>
		private static bool SameProfile(TblSaasUsageRegionTenant row, UsageRegionTenantProfile profile)
		{
			if (row.AgentOwnProvider != profile.AgentOwnProvider
				|| !string.Equals(row.EmailLanguage, profile.EmailLanguage, StringComparison.Ordinal))
			{
				return false;
			}
			// Both sides are sorted by address with the same ordinal comparer, so row order does
			// not matter. Duplicate addresses still count, so two equal addresses on one side and
			// one on the other compare as different.
			return row.TblSaasUsageTenantAdmins.OrderBy(administrator => administrator.Email, StringComparer.Ordinal)
				.Select(administrator => (administrator.Email, administrator.Name))
				.SequenceEqual(profile.Administrators.OrderBy(administrator => administrator.Email, StringComparer.Ordinal)
					.Select(administrator => (administrator.Email, administrator.Name)));
		}

		/// <summary>
		/// The tenant's name for a tenant registered to another region. Throws when the tenant is not
		/// registered to another region.
		/// </summary>
		public async Task<string> GetRegionTenantNameAsync(Guid tenantId)
		{
			return await Context.TblSaasUsageTenants
				.AsNoTracking()
				.Where(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tenantId && tbl_saas_usage_tenant.Region != "home")
				.Select(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantName)
				.FirstOrDefaultAsync()
				?? throw new InvalidOperationException($"Tenant {tenantId} is not registered to another region.");
		}

		private static TblSaasUsageRegionTenant RegionRowOf(Guid tenantId, UsageRegionTenantProfile profile, DateTime utcNow)
		{
			var row = new TblSaasUsageRegionTenant
			{
				TenantId = tenantId,
				AgentOwnProvider = profile.AgentOwnProvider,
				EmailLanguage = profile.EmailLanguage,
				DateModified = utcNow
			};
			foreach (var administrator in AdminRowsOf(tenantId, profile))
			{
				row.TblSaasUsageTenantAdmins.Add(administrator);
			}
			return row;
		}

		private static IEnumerable<TblSaasUsageTenantAdmin> AdminRowsOf(Guid tenantId, UsageRegionTenantProfile profile)
		{
			return profile.Administrators.Select(administrator => new TblSaasUsageTenantAdmin
			{
				TenantId = tenantId,
				Email = administrator.Email,
				Name = administrator.Name
			});
		}

		/// <summary>
		/// Diffs the administrator rows against the profile by address: survivors keep their rows and take
		/// the profile's name, vanished addresses are removed, and new ones are added.
		/// </summary>
		private void ReplaceAdministrators(TblSaasUsageRegionTenant row, UsageRegionTenantProfile profile)
		{
			// Addresses are matched ignoring case here, unlike the ordinal comparison in
			// SameProfile. A profile listing the same address twice, even in different case, makes
			// ToDictionary throw ArgumentException.
			var wanted = profile.Administrators.ToDictionary(administrator => administrator.Email, administrator => administrator, StringComparer.OrdinalIgnoreCase);
			// The rows are copied to a list because removing from the context can also take them
			// out of the navigation collection being looped over.
			foreach (var existing in row.TblSaasUsageTenantAdmins.ToList())
			{
				// Remove takes each matched address out of the dictionary, so only addresses with
				// no existing row are left for the loop below.
				if (wanted.Remove(existing.Email, out var administrator))
				{
					existing.Name = administrator.Name;
				}
				else
				{
					Context.TblSaasUsageTenantAdmins.Remove(existing);
				}
			}
			foreach (var administrator in wanted.Values)
			{
				Context.TblSaasUsageTenantAdmins.Add(new TblSaasUsageTenantAdmin
				{
					TenantId = row.TenantId,
					Email = administrator.Email,
					Name = administrator.Name
				});
			}
		}

		private async Task<TblSaasUsageNotification> GetNotificationForUpdateAsync(Guid notificationId)
		{
			var notification = await Context.TblSaasUsageNotifications
				.FirstOrDefaultAsync(tbl_saas_usage_notification => tbl_saas_usage_notification.NotificationId == notificationId);
			// A notification is expected to have been claimed before any update, so a missing row
			// is an error rather than a null return.
			if (notification == null) throw new InvalidOperationException($"Usage notification {notificationId} was never claimed.");
			return notification;
		}

		/// <summary>
		/// Runs work for one tenant in its own transaction. On SQL Server the tenant's account row is locked
		/// with UPDLOCK, HOLDLOCK until commit; SQLite relies on its single-writer transaction.
		/// </summary>
		public async Task<T> RunSerializedForTenantAsync<T>(Guid tenantId, Func<Task<T>> work)
		{
			if (work == null) throw new ArgumentNullException(nameof(work));
			// A transaction already in progress would not be committed or rolled back by this
			// method, and the lock would not end with the work, so nesting is refused.
			if (Context.Database.CurrentTransaction != null)
			{
				throw new InvalidOperationException("RunSerializedForTenantAsync starts its own transaction; it cannot run inside another.");
			}
			// The tracker is cleared at the start of each attempt, so unsaved changes would
			// otherwise be dropped silently. The caller has to save or discard them first.
			if (Context.ChangeTracker.HasChanges())
			{
				throw new InvalidOperationException("RunSerializedForTenantAsync was entered with unsaved changes on this repository; save or discard them first.");
			}
			// The execution strategy may retry the whole unit, so the transaction is begun inside it.
			return await Context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
			{
				// Clearing the tracker at the start of each attempt means a retried attempt does
				// not carry entities left over from a failed one.
				Context.ChangeTracker.Clear();
				await using var transaction = await Context.Database.BeginTransactionAsync();
				if (Context.Database.IsSqlServer())
				{
					// Holds the tenant's account row until the transaction ends.
					await Context.Database.ExecuteSqlInterpolatedAsync(
						$"SELECT tenant_id FROM tbl_saas_usage_account WITH (UPDLOCK, HOLDLOCK) WHERE tenant_id = {tenantId}");
				}
				// If the work throws, the transaction is disposed without a commit, and everything
				// it wrote is rolled back.
				var result = await work();
				await transaction.CommitAsync();
				return result;
			});
		}

		private static void PrepareEntry(TblSaasUsageEntry entry)
		{
			if (!UsageEntryKinds.IsValid(entry.Kind)) throw new ArgumentException($"'{entry.Kind}' is not a usage entry kind.", nameof(entry));
			if (!UsageOrigins.IsValid(entry.Origin)) throw new ArgumentException($"'{entry.Origin}' is not a usage entry origin.", nameof(entry));
			// PaymentKind and FeatureKind may be null; only a value that is present has to be a
			// known kind.
			if (entry.PaymentKind != null && !UsagePaymentKinds.IsValid(entry.PaymentKind))
			{
				throw new ArgumentException($"'{entry.PaymentKind}' is not a usage payment kind.", nameof(entry));
			}
			if (entry.FeatureKind != null && !UsageFeatureKinds.IsValid(entry.FeatureKind))
			{
				throw new ArgumentException($"'{entry.FeatureKind}' is not a usage feature kind.", nameof(entry));
			}
			// A charge carries its cost, the factor that priced it, and the id of its cost event.
			if (entry.Kind == "charge"
				&& (entry.CostUsd == null || entry.Factor == null || entry.CostEventId == null))
			{
				throw new ArgumentException("A charge must carry its cost_usd, its factor and its cost_event_id.", nameof(entry));
			}
			// A top-up or a refund records how it was paid; a refund also names the Stripe refund and the
			// top-up it reverses.
			var entersWallet = entry.Kind == "topup" || entry.Kind == "refund";
			// A top-up or refund without a payment kind is refused, and any other kind carrying
			// one is refused too.
			if (entersWallet && entry.PaymentKind == null)
			{
				throw new ArgumentException($"A {entry.Kind} must record how it was paid (payment_kind).", nameof(entry));
			}
			if (!entersWallet && entry.PaymentKind != null)
			{
				throw new ArgumentException($"Only a top-up or a refund records a payment; this entry is '{entry.Kind}'.", nameof(entry));
			}
			// A refund is only accepted when it is the system's, paid through "stripe", names a
			// non-blank payment reference, and points at the entry it reverses.
			if (entry.Kind == "refund"
				&& (entry.Origin != "system" || entry.PaymentKind != "stripe" || string.IsNullOrWhiteSpace(entry.PaymentReference)
					|| entry.TriggeredByEntryId == null))
			{
				throw new ArgumentException("A refund is the system's, paid back through Stripe, and names its Stripe refund (payment_reference) and the top-up it reverses (triggered_by_entry_id).", nameof(entry));
			}
			UsagePeriod.ThrowIfInvalid(entry.Period);
			// The sign follows the kind. For a kind that subtracts, -5 and 0 pass and 5 fails; for
			// any other kind, 5 and 0 pass and -5 fails.
			var signedRight = UsageEntryKinds.Subtracts(entry.Kind)
				? entry.Amount <= decimal.Zero
				: entry.Amount >= decimal.Zero;
			if (!signedRight)
			{
				throw new ArgumentException($"A {entry.Kind} cannot have the amount {entry.Amount}: a charge or refund is zero or negative, a grant or top-up zero or positive.", nameof(entry));
			}
			// Missing ids and timestamps are filled in here, so the caller may leave them unset. A
			// value the caller already set is kept.
			if (entry.EntryId == Guid.Empty) entry.EntryId = Guid.NewGuid();
			// A Ts left at its default is replaced with the current UTC time, not local time.
			if (entry.Ts == default) entry.Ts = DateTime.UtcNow;
		}

		private static void ThrowIfInvalidAccount(TblSaasUsageAccount account)
		{
			if (account.TenantId == Guid.Empty) throw new ArgumentException("A usage account needs its tenant id.", nameof(account));
			// A null currency fails this pattern as well, and so does any code whose length is not
			// exactly 3.
			if (account.Currency is not { Length: 3 })
			{
				throw new ArgumentException($"'{account.Currency}' is not a three-letter currency code.", nameof(account));
			}
			// A threshold of zero is allowed, but an auto top-up amount of zero is not.
			if (account.MonthlyAllowance < decimal.Zero || account.AutoTopupBelow < decimal.Zero || account.AutoTopupAmount <= decimal.Zero)
			{
				throw new ArgumentException("The monthly allowance and the auto top-up threshold cannot be negative, and the auto top-up amount must be above zero.", nameof(account));
			}
			if (account.StopLimitUsd <= decimal.Zero)
			{
				throw new ArgumentException("The stop limit must be above zero.", nameof(account));
			}
		}

		/// <summary>
		/// SQL Server reports a duplicate key as 2601 (unique index) or 2627 (unique constraint); SQLite as a
		/// constraint error with the unique extended result code.
		/// </summary>
		internal static bool IsUniqueViolation(DbUpdateException ex)
		{
			return ex.InnerException switch
			{
				SqlException sqlException => sqlException.Number == SqlServerDuplicateKeyRow
					|| sqlException.Number == SqlServerUniqueConstraint,
				SqliteException sqliteException => sqliteException.SqliteErrorCode == SqliteConstraint
					&& sqliteException.SqliteExtendedErrorCode == SqliteConstraintUnique,
				_ => false
			};
		}
		/// <summary>
		/// The primary-key case is added for SQLite only, because SQLite reports a primary-key
		/// clash with its own extended code. A registry insert racing on TenantId can fail that
		/// way.
		/// </summary>
		internal static bool IsUniqueOrPrimaryKeyViolation(DbUpdateException ex)
		{
			return IsUniqueViolation(ex) || ex.InnerException is SqliteException sqliteException
				&& sqliteException.SqliteErrorCode == SqliteConstraint
				&& sqliteException.SqliteExtendedErrorCode == SqliteConstraintPrimaryKey;
		}

		private static void LogEntry(string method, TblSaasUsageEntry entry)
		{
			Log.Information("UsageRepository::{Method} tenant={TenantId} kind={Kind} period={Period} amount={Amount} origin={Origin} entry={EntryId} costEvent={CostEventId} feature={FeatureKind} user={UserId}",
				method, entry.TenantId, entry.Kind, entry.Period, entry.Amount, entry.Origin, entry.EntryId, entry.CostEventId, entry.FeatureKind, entry.UserId);
		}
	}
}
