/*
 * Looks up a tenant by name in a newly created ValdetorDatabase. If the tenant's authentication
 * method is "EntraID" or "AzureAD", it deserializes the stored JSON settings into an
 * AzureADConfig. GetAzureADConfigAsync logs the reason and returns null for a missing tenant,
 * another method, empty settings, a failed parse or any thrown exception. IsAzureADEnabled checks
 * only the method and returns false on error. The two methods share nothing but the logger.
 */
using valdetor.DatabaseRepository.Implementation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Serilog;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Services;

public class AzureADConfigurationService : IAzureADConfigurationService
{
    private readonly Serilog.ILogger _logger = Log.ForContext<AzureADConfigurationService>();

    public AzureADConfigurationService()
    {
    }

    /// <summary>
    /// Runs synchronously: the only await is on an already-completed task in the finally block,
    /// which just satisfies the async signature.
    /// </summary>
    public async Task<AzureADConfig> GetAzureADConfigAsync(string tenantName)
    {
        try
        {
            _logger.Information("***** LOADING AZURE AD CONFIG FOR TENANT {TenantName} *****", tenantName);

            var valdetor = new ValdetorDatabase();
            var tenant = valdetor.Tenants.LookupTenantByName(tenantName);

            if (tenant == null)
            {
                _logger.Warning("Tenant {TenantName} not found in database", tenantName);
                return null;
            }

            // Check if tenant uses Azure AD authentication
            if (string.IsNullOrEmpty(tenant?.AuthenticationMethod) ||
                (tenant.AuthenticationMethod != "EntraID" && tenant.AuthenticationMethod != "AzureAD"))
            {
                _logger.Information("Tenant {TenantName} does not use Azure AD authentication. Method: {Method}",
                    tenantName, tenant?.AuthenticationMethod);
                return null;
            }

            // Empty settings are caught here and never reach Deserialize, which would throw on
            // empty input and be logged as an error instead of a warning.
            if (string.IsNullOrEmpty(tenant.AuthenticationSettings))
            {
                _logger.Warning("Tenant {TenantName} has no authentication settings configured", tenantName);
                return null;
            }

            // Parse the JSON configuration
            var config = JsonSerializer.Deserialize<AzureADConfig>(tenant.AuthenticationSettings);

            // Deserialize yields null only for the JSON literal null; malformed JSON throws and
            // falls into the catch.
            if (config == null)
            {
                _logger.Warning("Failed to deserialize authentication settings for tenant {TenantName}", tenantName);
                return null;
            }

            _logger.Information("Successfully loaded Azure AD config for tenant {TenantName}. ClientId: {ClientId}, TenantId: {TenantId}",
                tenantName, config.ClientId, config.TenantId);

            return config;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error loading Azure AD configuration for tenant {TenantName}", tenantName);
            return null;
        }
        finally
        {
            await Task.CompletedTask;
        }
    }

    public bool IsAzureADEnabled(string tenantName)
    {
        try
        {
            var valdetor = new ValdetorDatabase();
            var tenant = valdetor.Tenants.LookupTenantByName(tenantName);

            var authMethod = tenant?.AuthenticationMethod;
            // The comparison is case-sensitive, so "azuread" counts as disabled; a missing tenant
            // gives a null method and false.
            return authMethod == "EntraID" || authMethod == "AzureAD";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error checking Azure AD status for tenant {TenantName}", tenantName);
            return false;
        }
    }
}
