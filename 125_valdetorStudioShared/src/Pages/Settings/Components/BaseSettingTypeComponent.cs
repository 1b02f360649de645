using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Pages.Settings.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.Settings.Components;

/// <summary>
/// Base for editors of one tenant setting. The parent supplies the setting and the action, which
/// defaults to View.
/// </summary>
public abstract class BaseSettingTypeComponent : ComponentBase
{
    [Parameter]
    public TenantSetting TenantSetting { get; set; }

    [Parameter]
    public TenantSettingActions TenantSettingAction { get; set; } = TenantSettingActions.View;
    
    public virtual void OnBeforeAdd()
    {
    }
    
    public virtual void OnBeforeUpdate()
    {
    }
}
