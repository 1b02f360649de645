using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.Components.Settings;
using valdetor.Studio.Shared.Pages.Theme.Components;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// E-mail service panel for one tier, chosen by the DataSource type like the other unified
    /// panels: a ServerSettingsDataSource shows the server's e-mail settings
    /// (ApplicationEmailSettingsComponent); any other source shows the current tenant's
    /// (EmailSettingsComponent).
    /// </summary>
    public class UnifiedEmailSettingsPanel : ComponentBase
    {
        [Parameter]
        public ISettingsDataSource? DataSource { get; set; }

        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsServerMode)
            {
                builder.OpenComponent<ApplicationEmailSettingsComponent>(0);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<EmailSettingsComponent>(1);
                builder.CloseComponent();
            }
        }
    }
}
