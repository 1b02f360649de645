/*
 * Holds the investigation to export, a list of selected notebooks and a flag for whether the
 * notebook selector is visible. Submit makes the selector visible and then waits one second before
 * it returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Investigation;
public partial class ExportInvestigationDialog : ComponentBase
{
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Parameter]
    public ValdetorInvestigation Investigation { get; set; }

    [Inject]
    public ValdetorDbService DbService { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    public List<ValdetorNotebook> SelectedNotebooks { get; set; }

    public bool NotebookSelectorVisible { get; private set; }

    async Task Submit()
    {
        // The flag has a private setter, so only this component can change it.
        NotebookSelectorVisible = true;
        await Task.Delay(1000);
    }
}
