/*
 * Checks whether a tenant has an Azure AD sign-in scheme, returning true only when the scheme
 * provider already holds one named after the tenant. Otherwise it opens the database, loads the
 * tenant by name and checks that the tenant's authentication method and stored JSON settings
 * describe a usable Azure AD app. Every result other than an existing scheme is false, including a
 * tenant whose settings pass every check. Each false outcome is logged at its own level, so the
 * log shows which check stopped the call.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Options;
using Serilog;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Service for dynamically registering authentication schemes for tenants that don't have schemes registered
    /// </summary>
    public class DynamicSchemeService : IDynamicSchemeService
    {
        /// <summary>
        /// Queried by scheme name to detect a scheme that is already registered for the tenant.
        /// </summary>
        private readonly IAuthenticationSchemeProvider _schemeProvider;
        private readonly IOptionsMonitorCache<OpenIdConnectOptions> _optionsCache;
        private readonly ILogger _logger = Log.ForContext<DynamicSchemeService>();

        /// <summary>
        /// Initialize DynamicSchemeService
        /// </summary>
        public DynamicSchemeService(
            IAuthenticationSchemeProvider schemeProvider,
            IOptionsMonitorCache<OpenIdConnectOptions> optionsCache)
        {
            _schemeProvider = schemeProvider;
            _optionsCache = optionsCache;
        }

        /// <summary>
        /// Ensures that an authentication scheme is registered for a given tenant
        /// </summary>
        public async Task<bool> EnsureSchemeRegisteredAsync(string tenantName)
        {
            // A null or empty name returns false before any scheme lookup or database access.
            if (string.IsNullOrEmpty(tenantName))
            {
                return false;
            }

            // The name is built from a fixed prefix plus the raw tenant name, so tenant "north"
            // maps to "AzureAD-north"; the lookup below depends on this exact format.
            var schemeName = $"AzureAD-{tenantName}";

            // Check if scheme already exists
            var existingScheme = await _schemeProvider.GetSchemeAsync(schemeName);
            // This is the only path that returns true.
            if (existingScheme != null)
            {
                _logger.Debug("Azure AD scheme {SchemeName} already registered for tenant {TenantName}",
                    schemeName, tenantName);
                return true;
            }

            _logger.Information("Dynamically registering Azure AD scheme {SchemeName} for tenant {TenantName}",
                schemeName, tenantName);

            try
            {
                // A new database instance is opened per call, and the using block disposes it on
                // every return inside, including the early false results.
                using (var database = new ValdetorDatabase(null))
                {
                    // Look up tenant
                    var tenant = database.Tenants.LookupTenantByName(tenantName);

                    if (tenant == null)
                    {
                        _logger.Warning("Tenant {TenantName} not found in database, cannot register scheme", tenantName);
                        return false;
                    }

                    // Check if tenant uses Azure AD
                    if (tenant.AuthenticationMethod != "EntraID" && tenant.AuthenticationMethod != "AzureAD")
                    {
                        _logger.Information("Tenant {TenantName} does not use Azure AD authentication (method: {Method})",
                            tenantName, tenant.AuthenticationMethod);
                        return false;
                    }

                    // Parse authentication settings
                    if (string.IsNullOrEmpty(tenant.AuthenticationSettings))
                    {
                        _logger.Warning("Tenant {TenantName} has no authentication settings configured", tenantName);
                        return false;
                    }

                    // System.Text.Json matches property names case-sensitively by default, and
                    // malformed JSON throws, which the catch below turns into false.
                    var azureConfig = JsonSerializer.Deserialize<AzureADConfig>(tenant.AuthenticationSettings);
                    // TenantId, ClientId and ClientSecret must all be non-empty; Domain is not
                    // checked.
                    if (azureConfig == null || string.IsNullOrEmpty(azureConfig.TenantId) ||
                        string.IsNullOrEmpty(azureConfig.ClientId) || string.IsNullOrEmpty(azureConfig.ClientSecret))
                    {
                        _logger.Warning("Invalid Azure AD configuration for tenant {TenantName}", tenantName);
                        return false;
                    }

                    // Runtime registration is not supported; schemes are registered at startup
                    _logger.Warning("Dynamic scheme registration attempted but not fully supported. " +
                        "Tenant {TenantName} scheme should be registered at startup. " +
                        "Consider restarting the application or registering schemes dynamically using IAuthenticationSchemeProvider extensions.",
                        tenantName);

                    // A tenant that passes every check still ends here with false.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Database and JSON errors land here, so the method reports failure as false
                // rather than throwing.
                _logger.Error(ex, "Error dynamically registering Azure AD scheme for tenant {TenantName}", tenantName);
                return false;
            }
        }
    }

    /// <summary>
    /// Azure AD configuration structure
    /// </summary>
    public class AzureADConfig
    {
        /// <summary>
        /// Application (client) ID
        /// </summary>
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// Directory (tenant) ID
        /// </summary>
        public string TenantId { get; set; } = string.Empty;

        /// <summary>
        /// Client secret
        /// </summary>
        public string ClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// Optional domain
        /// </summary>
        public string? Domain { get; set; }
    }
}
