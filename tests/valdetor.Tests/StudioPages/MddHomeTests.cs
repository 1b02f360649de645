using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.DataDesigner.Blazor.Components.Pages;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.Studio.Types;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The data designer's home page (053 MddHome) over MddProjectState and MddTabService, registered
/// scoped as the web site's start registers them: an opened file shows in the code editor
/// (125's ValdetorCodeEditor), and an edit there reaches the tab.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class MddHomeTests : BunitContext
{
    public MddHomeTests()
    {
        Services.AddScoped<MddProjectState>();
        Services.AddScoped<MddTabService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        CyraNexStaticInfo.LocalStorageDirectory = Directory.CreateTempSubdirectory("mdd-home-").FullName;
        Services.GetRequiredService<MddProjectState>().Initialize();
    }

    [Fact]
    public void An_opened_file_shows_in_the_editor_and_an_edit_marks_its_tab_changed()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("mdd-file-").FullName, "orders.sql");
        File.WriteAllText(path, "SELECT * FROM orders");
        var tabs = Services.GetRequiredService<MddTabService>();
        var tab = tabs.OpenFileTab(new MddProjectFile { FileInfo = new FileInfo(path), Content = File.ReadAllText(path), HasLoaded = true });

        var home = Render<MddHome>();
        var editor = home.Find("textarea");
        Assert.Equal("SELECT * FROM orders", editor.GetAttribute("value"));
        Assert.Contains("language-sql", editor.ClassList);

        editor.Input("SELECT id FROM orders");
        Assert.Equal("SELECT id FROM orders", tab.ProjectFile!.Content);
        Assert.True(tab.HasChanges);
    }

    [Fact]
    public void The_markdown_preview_shows_html_in_the_file_as_text()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("mdd-file-").FullName, "notes.md");
        File.WriteAllText(path, "# Notes\n\nSee <u>orders</u> first.");
        Services.GetRequiredService<MddTabService>().OpenFileTab(new MddProjectFile { FileInfo = new FileInfo(path), Content = File.ReadAllText(path), HasLoaded = true });

        var home = Render<MddHome>();
        home.FindAll("button").First(b => b.TextContent == "Preview").Click();

        Assert.Equal("Notes", home.Find(".tw-prose h1").TextContent);
        Assert.Empty(home.FindAll("u"));
        Assert.Contains("See <u>orders</u> first.", home.Find(".tw-prose p").TextContent);
    }
}
