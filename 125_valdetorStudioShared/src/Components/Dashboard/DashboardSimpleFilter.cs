using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Engine.Blocks;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Components.Dashboard;

/// <summary>
/// The dashboard's filter bar: a button that opens the <see cref="DashboardFilterDialog"/> for the
/// dashboard's investigations and passes the investigations whose filters changed on to OnUpdateFilters.
/// </summary>
public class DashboardSimpleFilter : ComponentBase
{
    [Parameter]
    public List<ValdetorInvestigation> Investigations { get; set; } = new();
    [Parameter]
    public List<DashboardPanelBase>? DashboardPanels { get; set; }
    [Parameter]
    public EventCallback<List<ValdetorInvestigation>> OnUpdateFilters { get; set; }
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    private bool ShowDialog { get; set; }

    private async Task Submit(List<ValdetorInvestigation> investigations)
    {
        ShowDialog = false;
        await OnUpdateFilters.InvokeAsync(investigations);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperButton>(0);
        builder.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDialog = true));
        builder.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Outline);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, L["Dashboard.Filter.DashboardFilters"].Value)));
        builder.CloseComponent();
        if (ShowDialog)
        {
            builder.OpenComponent<DashboardFilterDialog>(5);
            builder.AddComponentParameter(6, "Investigations", Investigations);
            builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, () => ShowDialog = false));
            builder.AddComponentParameter(8, "OnSubmit", EventCallback.Factory.Create<List<ValdetorInvestigation>>(this, Submit));
            builder.CloseComponent();
        }
    }
}
