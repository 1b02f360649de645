/*
 * Tracks which dashboard is bound and redraws it when the Dashboard parameter switches to another
 * dashboard: Refresh is set true for one render and false for the next. It also reacts to notebook
 * events by asking the child dashboard component to refresh after a dashboard block in this same
 * notebook executes. Its container id is read from that component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Components.Dashboard;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.Notebook.Views
{
    public partial class DashboardView
    {
        [Parameter]
        public ValdetorNotebook? Notebook { get; set; }

        [Parameter]
        public bool? ReadyOnly { get; set; }

        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        [Inject]
        public ILogger<DashboardView>? Log { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public ValdetorDashboard? Dashboard { get; set; }

        public SuperDashboardComponent? DashboardReference { get; set; }

        public Guid? DashboardId { get; set; }

        public bool Refresh { get; private set; }

        protected override void OnInitialized()
        {
            // Storing the starting id here means the first parameter pass sees no change, so no
            // refresh runs on first load.
            DashboardId = Dashboard?.DashboardId;
        }

        protected override async Task OnParametersSetAsync()
        {
            if (DashboardId != Dashboard?.DashboardId)
            {
                DashboardId = Dashboard?.DashboardId;

                // Each Task.Delay(1) yields before StateHasChanged, so the true value and then the
                // false value each get their own render.
                Refresh = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                Refresh = false;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        public async Task HandleNotebookEvent((valdetor.Shared.Enums.EBlockCommand command, valdetor.Engine.Blocks.BaseBlock block, valdetor.Engine.Blocks.ValdetorNotebook notebook) args)
        {
            // Events raised by other notebooks are ignored.
            if (args.notebook.NotebookId == Notebook?.NotebookId)
            {
                if (args.command == EBlockCommand.BlockExecuted && args.block is DashboardBlock)
                {
                    // Skipped while no dashboard component reference is held; the event is then
                    // dropped, not queued.
                    if (DashboardReference != null)
                    {
                        await DashboardReference.RefreshDashboard();
                    }
                }
            }
        }

        public string? GetDashboardContainerId()
        {
            if (DashboardReference != null)
            {
                return DashboardReference?.DashboardContainerId;
            }
            else
            {
                // The null result is logged only when a logger was injected.
                if (Log is not null)
                {
                    Log.LogInformation($"{nameof(DashboardReference)} returned null. {this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                }
                return null;
            }
        }
    }
}
