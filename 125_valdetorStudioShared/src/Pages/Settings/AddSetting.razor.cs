/*
 * Backs the page for creating a tenant setting. On initialization it lists the setting type names
 * and starts an empty setting. On create, the type-specific child component runs its pre-add step,
 * then a copy of the setting is stored for the current tenant. A duplicate key is shown as an
 * error message, and other failures are not caught here.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using valdetor.Api.Dto;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Pages.Settings.Components;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.SettingService.Settings.Exceptions;
using valdetor.Studio.Shared.Resources;
using System.Reflection;

namespace valdetor.Studio.Shared.Pages.Settings
{
    [Authorize(Policy = "TenantSettingsManagePolicy")]
    [Route("/settings/add")]
    public partial class AddSetting : ComponentBase
    {
        [Inject]
        public required Microsoft.Extensions.Localization.IStringLocalizer<SharedResources> L { get; set; }

        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        public BaseSettingTypeComponent? BaseSettingTypeComponent { get; set; }

        public List<string>? TenantSettingTypeNames { get; set; }

        public string? SelectedTenantSettingType { get; set; }

        public TenantSetting? NewTenantSetting { get; set; }        

        protected override void OnInitialized()
        {
            // Reads the public fields of TenantSettingTypes by reflection, so each field name
            // becomes one selectable type.
            TenantSettingTypeNames = typeof(TenantSettingTypes).GetFields()
                                                               .Select(f => f.Name)
                                                               .ToList();
            NewTenantSetting = new TenantSetting();
        }

        public async Task HandleNewSettingCreateAsync()
        {
            try
            {
                // Runs before the add so the child's pre-add step comes first; a null component
                // throws here.
                BaseSettingTypeComponent!.OnBeforeAdd();

                // Passes a clone rather than the page's own instance.
                await TenantSettingsHelper.AddTenantSettingAsync(ApplicationState!.GetCurrentTenantId(), NewTenantSetting!.Clone());
            }
            catch (TenantSettingKeyExistingException ex)
            {
                MessageService.ShowError("Unable to create tenant setting. Tenant Key already exists: " + ex.TenantSettingKey);
            }
        }

        public void IsEncryptedToggled()
        {
            NewTenantSetting!.IsEncrypted = !NewTenantSetting!.IsEncrypted;
        }
    }
}
