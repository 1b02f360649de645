using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;

namespace valdetor.DataDesigner.Blazor.Components.Editors;

/// <summary>
/// Horizontal tab bar showing open tabs with close buttons.
/// </summary>
public partial class MddTabBar : ComponentBase, IDisposable
{
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private MddTabService TabService { get; set; } = null!;

    /// <summary>Reference to the scrollable tabs container div.</summary>
    private ElementReference _tabContainer;

    /// <summary>Callback invoked when the user requests closing a tab.</summary>
    [Parameter]
    public EventCallback<MddTab> OnCloseTab { get; set; }

    // The bar lists the tabs open now, so it renders again when they change.
    protected override void OnInitialized() => TabService.OnTabsChanged += HandleTabsChanged;

    private void HandleTabsChanged() => InvokeAsync(StateHasChanged);

    public void Dispose() => TabService.OnTabsChanged -= HandleTabsChanged;

    /// <summary>
    /// The tab bar never removes a tab itself. The parent gets the tab and decides whether and how
    /// to close it.
    /// </summary>
    private async Task RequestCloseTab(MddTab tab)
    {
        await OnCloseTab.InvokeAsync(tab);
    }

    /// <summary>Get the FontAwesome icon class for a tab type.</summary>
    private static string GetTabIcon(MddTab tab)
    {
        // File tabs with no ProjectFile, and any unlisted tab type, fall back to the generic file
        // icon.
        return tab.TabType switch
        {
            MddTabType.Welcome => "fas fa-home",
            MddTabType.DatabaseBrowser => "fas fa-database",
            MddTabType.DataSources => "fas fa-link",
            MddTabType.Databases => "fas fa-hdd",
            MddTabType.Agent => "fas fa-robot",
            MddTabType.CliInfo => "fas fa-terminal",
            MddTabType.File => tab.ProjectFile != null
                ? MddEditorLanguage.GetFileIcon(tab.ProjectFile.Extension)
                : "fas fa-file",
            _ => "fas fa-file"
        };
    }

    /// <summary>
    /// The sign sets the direction: -1 scrolls the tab container left and 1 scrolls it right. The
    /// JS helper decides the distance.
    /// </summary>
    private async Task ScrollLeft()
    {
        await JS.InvokeVoidAsync("mddFileOperations.scrollTabContainer", _tabContainer, -1);
    }

    private async Task ScrollRight()
    {
        await JS.InvokeVoidAsync("mddFileOperations.scrollTabContainer", _tabContainer, 1);
    }
}
