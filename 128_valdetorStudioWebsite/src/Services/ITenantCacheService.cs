
namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Service for caching tenant configuration data to reduce database queries.
    /// </summary>
    public interface ITenantCacheService
    {
        /// <summary>
        /// Checks if a tenant uses Azure AD authentication.
        /// Uses cached data when available.
        /// </summary>
        /// <param name="tenantName">The tenant name to check.</param>
        /// <returns>True if the tenant uses Azure AD authentication.</returns>
        bool TenantUsesAzureAD(string tenantName);

        /// <summary>
        /// Invalidates the cache for a specific tenant.
        /// Call this when tenant configuration is updated.
        /// </summary>
        /// <param name="tenantName">The tenant name to invalidate.</param>
        void InvalidateCache(string tenantName);

        /// <summary>
        /// Invalidates the entire tenant cache.
        /// </summary>
        void InvalidateAllCache();
    }
}
