using System.Threading.Tasks;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Service for retrieving Azure AD configuration per tenant.
    /// </summary>
    public interface IAzureADConfigurationService
    {
        /// <summary>
        /// Gets the Azure AD configuration for a specific tenant.
        /// </summary>
        /// <param name="tenantName">The tenant name (also used as the Azure AD application name).</param>
        /// <returns>Azure AD configuration or null if not found/not enabled.</returns>
        Task<AzureADConfig> GetAzureADConfigAsync(string tenantName);

        /// <summary>
        /// Checks if Azure AD is enabled for a specific tenant.
        /// </summary>
        /// <param name="tenantName">The tenant name.</param>
        /// <returns>True if Azure AD is enabled for this tenant.</returns>
        bool IsAzureADEnabled(string tenantName);
    }
}
