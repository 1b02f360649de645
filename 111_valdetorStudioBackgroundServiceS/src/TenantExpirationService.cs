using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using Serilog;

namespace valdetor.Studio.BackgroundService.Services
{
	/// <summary>
	/// Service responsible for automatically disabling expired tenants.
	/// </summary>
	public class TenantExpirationService
	{
		private readonly ValdetorDbService _dbService;

		public TenantExpirationService(ValdetorDbService dbService)
		{
			_dbService = dbService;
		}

		/// <summary>
		/// Initializes the valdetor Full permission on startup.
		/// </summary>
		public void InitializeFullPermissions()
		{
			_dbService.InitFullPermissions();
		}

		/// <summary>
		/// Checks all tenants and disables any that have passed their expiration date.
		/// </summary>
		/// <returns>Number of tenants that were disabled</returns>
		public async Task<int> DisableExpiredTenantsAsync()
		{
			try
			{
				// One UTC snapshot is used for every tenant, so all tenants are compared against
				// the same moment. ExpirationDate is compared as stored, so it is assumed to be
				// UTC.
				var now = DateTime.UtcNow;
				var allTenants = _dbService.Database.Tenants.GetAllTenants();

				// Tenants with no expiration date never expire, and tenants that are already
				// disabled are skipped so they are not updated or logged again.
				var expiredTenants = allTenants
					.Where(t => t.ExpirationDate.HasValue &&
					            t.ExpirationDate.Value < now &&
					            !t.TenantDisabled)
					.ToList();

				// Each tenant is saved on its own; if one update throws, the ones before it stay
				// disabled and the exception is rethrown to the caller.
				foreach (var tenant in expiredTenants)
				{
					tenant.TenantDisabled = true;
					await _dbService.Database.Tenants.UpdateTenantAsync(tenant);

					Log.Warning($"Tenant '{tenant.DisplayName}' ({tenant.TenantId}) " +
						$"auto-disabled due to expiration (expired: {tenant.ExpirationDate:yyyy-MM-dd})");
				}

				return expiredTenants.Count;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error during tenant expiration check");
				throw;
			}
		}
	}
}
