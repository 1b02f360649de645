using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Studio.CoPilot;
using valdetor.Studio.ApplicationState;
using valdetor.Engine.FilterAndCalculator;

namespace valdetor.Studio.Shared.Components.Copilot
{
    /// <summary>
    /// Base component for all Copilot panels.
    /// Handles common initialization pattern, tenant loading, and state management.
    /// Uses Template Method pattern for subclass-specific base knowledge loading.
    /// </summary>
    public abstract class CopilotPanelBase : ComponentBase, IDisposable
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ILogger<CopilotPanelBase> Logger { get; set; }

        [Parameter]
        public CoPilotSettingsEnum CoPilotSetting { get; set; } = CoPilotSettingsEnum.PrimaryWithFallback;

        protected bool _collapsed = false;
        protected bool _initialized = false;
        protected Guid _currentTenantId = Guid.Empty;

        /// <summary>
        /// Abstract property each subclass must provide - the assistant ID for this panel
        /// </summary>
        protected abstract Guid AssistantId { get; }

        /// <summary>
        /// Abstract property for panel name (used in logging and component labels)
        /// </summary>
        protected abstract string PanelName { get; }

        /// <summary>
        /// Template method - subclass-specific base knowledge loading
        /// </summary>
        protected abstract Task<KnowledgeSegment[]> GetBaseKnowledgeAsync();

        /// <summary>
        /// When no tenant is found, _initialized stays false and _currentTenantId stays empty, so
        /// subclasses keep rendering the loading placeholder instead of the assistant panel.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            var tenant = ApplicationState.GetCurrentTenant();

            if (tenant == null)
            {
                Logger.LogError("No current tenant available for {PanelName} Copilot", PanelName);
                return Task.CompletedTask;
            }

            _currentTenantId = tenant.TenantId;

            // Load collapsed state from ApplicationState
            _collapsed = ApplicationState.CopilotPanelCollapsed;
            _initialized = true;

            Logger.LogInformation("{PanelName} Copilot initialized for tenant {TenantId}",
                PanelName, _currentTenantId);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Updates both the local field and the shared state so the next panel created starts with
        /// the same collapsed setting.
        /// </summary>
        protected Task HandleCollapsedChanged(bool collapsed)
        {
            _collapsed = collapsed;
            ApplicationState.CopilotPanelCollapsed = collapsed;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empty by default; virtual so subclasses that hold resources can release them.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
