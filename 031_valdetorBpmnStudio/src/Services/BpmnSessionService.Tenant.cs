using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.Shared;

namespace valdetor.BpmnStudio.Services
{
    public partial class BpmnSessionService
    {
        /// <summary>
        /// The id of the tenant the application state has loaded. With none loaded yet, the user's
        /// first tenant is loaded; Guid.Empty when the user has no tenant.
        /// </summary>
        public async Task<Guid> EnsureTenantLoadedAsync(ValdetorApplicationState applicationState)
        {
            var tenantId = applicationState.GetCurrentTenantIdOrDefault();
            if (tenantId != Guid.Empty)
            {
                return tenantId;
            }

            var tenant = applicationState.ApplicationStateContainer.UserTenants?.FirstOrDefault();
            if (tenant == null)
            {
                return Guid.Empty;
            }

            await applicationState.LoadTenant(tenant.TenantId);
            return applicationState.GetCurrentTenantIdOrDefault();
        }
    }
}
