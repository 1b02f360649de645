using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.DataDesigner.Blazor.Components.Editors;
using valdetor.DataDesigner.Blazor.Components.Layout;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.Studio.Types;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The data designer's workspace bars (053) over MddProjectState and MddTabService, registered scoped as the web
/// site's start registers them: the layout renders them once, so they follow the project and the tabs themselves.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class MddWorkspaceBarsTests : BunitContext
{
    public MddWorkspaceBarsTests()
    {
        Services.AddScoped<MddProjectState>();
        Services.AddScoped<MddTabService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        CyraNexStaticInfo.LocalStorageDirectory = Directory.CreateTempSubdirectory("mdd-bars-").FullName;
        Services.GetRequiredService<MddProjectState>().Initialize();
    }

    [Fact]
    public void A_project_created_and_a_file_opened_show_in_the_header_and_the_tab_bar()
    {
        var state = Services.GetRequiredService<MddProjectState>();
        state.SetTenant("acme");
        var header = Render<MddProjectHeader>();
        var tabBar = Render<MddTabBar>();
        Assert.Contains("No project loaded", header.Markup);
        Assert.Contains("No files open", tabBar.Markup);

        state.CreateProject("OrdersETL");
        state.OpenProject("OrdersETL");
        var file = state.CreateProjectFile("orders.sql", "Playground");
        Services.GetRequiredService<MddTabService>().OpenFileTab(new MddProjectFile { FileInfo = file, Content = "", HasLoaded = true });

        header.WaitForAssertion(() => Assert.Contains("OrdersETL", header.Markup));
        Assert.NotNull(header.Find("button[title='Database Browser']"));
        tabBar.WaitForAssertion(() => Assert.Contains("orders.sql", tabBar.Markup));
    }
}
