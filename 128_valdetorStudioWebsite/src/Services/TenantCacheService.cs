/*
 * Answers whether a named tenant signs in through EntraID or AzureAD, and keeps each answer in an
 * injected in-memory cache keyed by the lowercased tenant name. TenantUsesAzureAD checks the cache
 * first. On a miss it opens a ValdetorDatabase, looks the tenant up, and stores the result for
 * five minutes, or for one minute when no tenant is found. InvalidateCache removes one tenant's
 * entry so that the next lookup goes back to the database. Database errors are logged and yield
 * false without being cached.
 */
using Microsoft.Extensions.Caching.Memory;
using valdetor.DatabaseRepository.Implementation;
using Serilog;
using System;
using System.Linq;

namespace valdetor.Studio.Website.Services
{
    public class TenantCacheService : ITenantCacheService
    {
        private readonly IMemoryCache _cache;
        private readonly ILogger _logger = Log.ForContext<TenantCacheService>();
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(5);

        public TenantCacheService(IMemoryCache cache)
        {
            _cache = cache;
        }

        public bool TenantUsesAzureAD(string tenantName)
        {
            if (string.IsNullOrEmpty(tenantName))
                return false;

            // Lowercasing makes "Acme" and "ACME" share one entry. InvalidateCache builds the same
            // key format, so the two must stay in sync.
            var cacheKey = $"tenant_auth_{tenantName.ToLowerInvariant()}";

            // Try to get from cache first
            if (_cache.TryGetValue<bool>(cacheKey, out bool usesAzureAD))
            {
                _logger.Debug("Tenant authentication method retrieved from cache for {TenantName}: {UsesAzureAD}", 
                    tenantName, usesAzureAD);
                return usesAzureAD;
            }

            // Cache miss - query database
            _logger.Debug("Cache miss for tenant {TenantName}, querying database", tenantName);
            
            try
            {
                using (var database = new ValdetorDatabase())
                {
                    var tenant = database.Tenants.LookupTenantByName(tenantName);
                    
                    // A missing tenant is cached as false for one minute rather than five.
                    // Repeated requests for an unknown name then skip the database, while a tenant
                    // added later is seen within a minute.
                    if (tenant == null)
                    {
                        // Cache the unknown tenant for a short time
                        _cache.Set(cacheKey, false, TimeSpan.FromMinutes(1));
                        return false;
                    }

                    // Check if tenant uses EntraID authentication
                    usesAzureAD = tenant.AuthenticationMethod == "EntraID" || tenant.AuthenticationMethod == "AzureAD";
                    
                    // Cache the result for 5 minutes
                    _cache.Set(cacheKey, usesAzureAD, CacheDuration);
                    
                    _logger.Information("Cached tenant authentication method for {TenantName}: {UsesAzureAD} (TTL: {TTL} minutes)",
                        tenantName, usesAzureAD, CacheDuration.TotalMinutes);
                    
                    // The result is true only when the method is exactly "EntraID" or "AzureAD",
                    // compared case-sensitively. Any other value, including null, gives false.
                    return usesAzureAD;
                }
            }
            catch (Exception ex)
            {
                // The false result is not cached, so the next call queries the database again
                // instead of holding on to an error outcome.
                _logger.Error(ex, "Error checking tenant authentication method for {TenantName}", tenantName);
                // In case of error, don't cache and return false
                return false;
            }
        }

        public void InvalidateCache(string tenantName)
        {
            // An empty name never gets an entry, because TenantUsesAzureAD returns before building
            // a key, so there is nothing to remove.
            if (string.IsNullOrEmpty(tenantName))
                return;

            var cacheKey = $"tenant_auth_{tenantName.ToLowerInvariant()}";
            _cache.Remove(cacheKey);
            
            _logger.Information("Invalidated cache for tenant {TenantName}", tenantName);
        }

        public void InvalidateAllCache()
        {
            // IMemoryCache doesn't have a built-in clear all method
            _logger.Warning("InvalidateAllCache called but IMemoryCache doesn't support clearing all entries. Consider restarting the application.");
        }
    }
}
