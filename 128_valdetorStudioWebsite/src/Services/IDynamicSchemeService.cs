using System.Threading.Tasks;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Service for dynamically registering Azure AD authentication schemes per tenant.
    /// </summary>
    public interface IDynamicSchemeService
    {
        /// <summary>
        /// Ensures an authentication scheme is registered for the specified tenant.
        /// </summary>
        /// <param name="tenantName">The tenant name.</param>
        /// <returns>True if scheme was successfully registered or already exists.</returns>
        Task<bool> EnsureSchemeRegisteredAsync(string tenantName);
    }
}
