using System.Data;
using Bunit;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel.ChatCompletion;
using Stubs.OpenAiCompatible;
using valdetor.DataDesigner.Common.Database;
using valdetor.Engine.Llm;
using valdetor.SemanticKernel.DataDesigner.Agents;
using valdetor.SemanticKernel.DataDesigner.Configuration;
using valdetor.SemanticKernel.DataDesigner.Context;
using valdetor.DataDesigner.Blazor.Components.Agent;
using valdetor.DataDesigner.Blazor.Components.Database;
using valdetor.DataDesigner.Blazor.Components.Dialogs;
using valdetor.DataDesigner.Blazor.Components.Editors;
using valdetor.DataDesigner.Blazor.Components.LocalModel;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.Studio.Types;

namespace valdetor.Tests.DataDesigner;

/// <summary>
/// The data designer's dialogs, tab bar and database browser over MddProjectState and
/// MddTabService, registered scoped as the web site's start registers them, on a tenant's ETL
/// storage in a temporary folder.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class DataDesignerTests : BunitContext
{
    private readonly string storage = Directory.CreateTempSubdirectory("mdd-").FullName;

    public DataDesignerTests()
    {
        Services.AddScoped<MddProjectState>();
        Services.AddScoped<MddTabService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        CyraNexStaticInfo.LocalStorageDirectory = storage;
        State.Initialize();
        State.SetTenant("acme");
    }

    private MddProjectState State => Services.GetRequiredService<MddProjectState>();

    private MddTabService Tabs => Services.GetRequiredService<MddTabService>();

    private static void Click<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent
        => cut.FindAll("button").Single(b => b.TextContent.Trim() == text).Click();

    private string CreateProject(string typedName)
    {
        string? created = null;
        var dialog = Render<MddCreateProjectDialog>(p => p.Add(x => x.IsOpen, true).Add(x => x.OnProjectCreated, (string name) => created = name));
        dialog.Find("input").Input(typedName);
        Click(dialog, "Create");
        State.OpenProject(created!);
        return created!;
    }

    [Fact]
    public async Task Project_is_created_a_file_added_in_a_tab_saved_and_opened_again()
    {
        var name = CreateProject(" Sales ");
        Assert.Equal("Sales", name);
        Assert.Equal(new[] { "Sales" }, State.GetProjectList());

        FileInfo? file = null;
        var newFile = Render<MddNewFileDialog>(p => p.Add(x => x.IsOpen, true).Add(x => x.Category, "Playground").Add(x => x.OnFileCreated, (FileInfo f) => file = f));
        newFile.Find("input").Input("orders");
        Click(newFile, "Create");
        Assert.Equal(Path.Combine(storage, "acme", "ETL", "Projects", "Sales", "Playground", "orders.sql"), file!.FullName);

        // As the layout does with a created file: read it and open it in a tab.
        var tab = Tabs.OpenFileTab(new MddProjectFile { FileInfo = file, Content = File.ReadAllText(file.FullName), HasLoaded = true });
        var bar = Render<MddTabBar>();
        tab.ProjectFile!.Content = "SELECT 1";
        Tabs.MarkDirty(tab);
        bar.Render();
        Assert.Contains("orders.sql *", bar.Markup);

        await Tabs.SaveActiveTabAsync();
        Assert.False(Tabs.HasDirtyTabs());

        Tabs.CloseAllTabs();
        State.CloseProject();
        State.OpenProject("Sales");
        var saved = State.ActiveProject!.GetPlayground().Single();
        Tabs.OpenFileTab(new MddProjectFile { FileInfo = saved, Content = File.ReadAllText(saved.FullName), HasLoaded = true });
        bar.Render();
        Assert.Equal("SELECT 1", Tabs.ActiveTab!.ProjectFile!.Content);
        Assert.Contains("orders.sql", bar.Markup);
        Assert.DoesNotContain("orders.sql *", bar.Markup);
    }

    [Fact]
    public void A_project_name_taken_in_other_case_is_refused()
    {
        CreateProject("Sales");
        var dialog = Render<MddCreateProjectDialog>(p => p.Add(x => x.IsOpen, true));
        dialog.Find("input").Input("sales");
        Click(dialog, "Create");
        Assert.Contains("Project 'sales' already exists.", dialog.Markup);
        Assert.Single(State.GetProjectList());
    }

    [Fact]
    public void Deleting_the_open_project_closes_it_and_removes_its_folder()
    {
        CreateProject("Old");
        var closed = false;
        State.OnProjectClosed += () => closed = true;
        var dialog = Render<MddDeleteProjectDialog>(p => p.Add(x => x.IsOpen, true).Add(x => x.ProjectName, "Old"));
        Click(dialog, "Delete");
        Assert.True(closed);
        Assert.False(State.IsProjectOpen);
        Assert.Empty(State.GetProjectList());
    }

    [Fact]
    public void Closing_the_active_tab_activates_its_neighbour_and_raises_the_activation()
    {
        var welcome = Tabs.OpenSpecialTab("Welcome", "welcome", MddTabType.Welcome);
        var browser = Tabs.OpenSpecialTab("Database Browser", "databasebrowser", MddTabType.DatabaseBrowser);
        var sources = Tabs.OpenSpecialTab("Data Sources", "datasources", MddTabType.DataSources);
        Assert.Same(browser, Tabs.OpenSpecialTab("Database Browser", "databasebrowser", MddTabType.DatabaseBrowser));

        MddTab? activated = null;
        Tabs.OnTabActivated += t => activated = t;
        Tabs.CloseTab(browser);
        Assert.Same(sources, activated);
        Tabs.CloseTab(sources);
        Assert.Same(welcome, Tabs.ActiveTab);
        Tabs.CloseTab(welcome);
        Assert.Null(Tabs.ActiveTab);
    }

    [Fact]
    public void Data_sources_show_once_a_tenant_is_selected_and_their_tab_activated()
    {
        State.SetTenant("");
        var sources = Render<MddManageDataSources>();
        Assert.Contains("No tenant selected.", sources.Markup);

        State.SetTenant("acme");
        Tabs.OpenSpecialTab("Data Sources", "datasources", MddTabType.DataSources);
        sources.WaitForAssertion(() => Assert.Contains("Add Data Source", sources.Markup));
        Assert.DoesNotContain("No tenant selected.", sources.Markup);
    }

    [Fact]
    public void Data_grid_shows_a_database_null_as_NULL()
    {
        var table = new DataTable();
        table.Columns.Add("name", typeof(string));
        table.Rows.Add(DBNull.Value);

        var grid = Render<MddDataGrid>(p => p.Add(x => x.Data, table));

        Assert.Equal("NULL", grid.FindAll("tbody td")[1].TextContent);
    }

    /// <summary>A SQLite database in the tenant's Databases folder, a data source made by the dialog, the project pointed at it.</summary>
    private void ShopDatabaseAsProjectSource()
    {
        CreateProject("Shop");
        Directory.CreateDirectory(State.DatabasesDirectoryPath);
        var path = Path.Combine(State.DatabasesDirectoryPath, "shop.db");
        using (var connection = new SqliteConnection($"Data Source={path};Pooling=false"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE customers (id INTEGER PRIMARY KEY, name TEXT);" +
                "CREATE TABLE orders (id INTEGER PRIMARY KEY, customer_id INTEGER REFERENCES customers(id), total REAL);" +
                "INSERT INTO customers VALUES (1, 'Bob'), (2, 'Ada'); INSERT INTO orders VALUES (10, 1, 9.5);";
            command.ExecuteNonQuery();
        }

        var dialog = Render<MddCreateDataSourceDialog>(p => p.Add(x => x.IsOpen, true));
        dialog.Find("input").Input("shop");
        dialog.FindAll("select")[0].Change("SQLITE");
        dialog.FindAll("select")[1].Change("shop.db");
        Click(dialog, "Create");

        var project = State.ActiveProject!;
        var transformProject = project.GetTransformProject()!;
        transformProject.DataSourceName = "shop";
        project.SaveProject(transformProject);
    }

    [Fact]
    public void Database_browser_lists_the_tables_and_shows_a_tables_keys()
    {
        ShopDatabaseAsProjectSource();
        Tabs.OpenSpecialTab("Database Browser", "databasebrowser", MddTabType.DatabaseBrowser);

        var browser = Render<MddDatabaseBrowser>();
        browser.WaitForAssertion(() => Assert.Contains("orders", browser.Markup));
        Assert.Contains("customers", browser.Markup);

        browser.FindAll("button").Single(b => b.TextContent.Trim() == "orders").Click();
        browser.WaitForAssertion(() => Assert.Contains("PRIMARY_KEY", browser.Markup));
        var keyColumn = browser.FindAll("th").ToList().FindIndex(th => th.TextContent == "PRIMARY_KEY");
        var keys = browser.FindAll("tbody tr").ToDictionary(
            row => row.Children[browser.FindAll("th").ToList().FindIndex(th => th.TextContent == "COLUMN_NAME")].TextContent,
            row => row.Children[keyColumn].TextContent);
        Assert.Equal("True", keys["id"]);
        Assert.Equal("False", keys["customer_id"]);
    }

    [Fact]
    public void Schema_report_of_the_project_reads_its_tables_and_foreign_key()
    {
        ShopDatabaseAsProjectSource();
        var dialog = Render<MddSchemaReportDialog>(p => p.Add(x => x.IsOpen, true));
        Click(dialog, "Generate");
        dialog.WaitForAssertion(() => Assert.Contains("Report written.", dialog.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("Read 2 tables and 1 foreign keys.", dialog.Markup);
    }

    [Fact]
    public void A_query_on_the_projects_source_returns_its_rows_and_a_bad_query_its_error()
    {
        ShopDatabaseAsProjectSource();

        // The calls the query editor's Run makes.
        var project = State.ActiveProject!;
        using var connector = project.GetConnector(project.GetTransformProject())!;
        var rows = connector.ExecuteToDataTable("SELECT name FROM customers ORDER BY name", 100);
        Assert.Equal(new object[] { "Ada", "Bob" }, rows.Rows.Cast<DataRow>().Select(r => r[0]));

        var error = Assert.ThrowsAny<Exception>(() => connector.ExecuteToDataTable("SELECT nope FROM customers", 100));
        Assert.Contains("no such column: nope", error.Message);
    }

    [Fact]
    public void Local_sql_assistant_says_plainly_that_no_model_is_loaded()
    {
        CreateProject("Shop");
        var panel = Render<MddLocalSqlAssistantPanel>();
        panel.WaitForAssertion(() => Assert.Contains("Model not loaded", panel.Markup));
        Assert.Contains("Local model is not loaded.", panel.Markup);
    }

    [Fact]
    public void Agent_panel_without_a_licence_reports_that_the_proxy_cannot_be_used()
    {
        CreateProject("Shop");
        var panel = Render<MddAgentPanel>();
        panel.WaitForAssertion(() => Assert.Contains("No license available for proxy mode.", panel.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Agent_turn_runs_the_models_query_on_the_projects_source_and_answers_with_its_rows()
    {
        ShopDatabaseAsProjectSource();
        using var server = new OpenAiCompatibleServer();
        var project = State.ActiveProject!;
        var transformProject = project.GetTransformProject()!;

        // As the agent panel builds its agent from a tenant provider served at a base URL.
        using var context = new DataDesignerContext();
        context.Initialize(project.CurrentProjectDirectoryPath, project.GetConnector(transformProject), transformProject.DataSourceName);
        var config = new DataDesignerKernelConfig { Provider = SemanticKernelProviderType.ValdetorProxy, ModelId = "gpt-4o", ApiKey = "local-key", ProxyBaseUrl = server.BaseUrl };
        using var agent = new DataDesignerUnifiedAgent(context, config, AgentMode.Database,
            () => new ValdetorDataDesignerDatabase(State.TenantDatabasePath!)) { AutonomousMode = true };

        var history = new ChatHistory();
        var result = await agent.InvokeAsync("query=\"SELECT name FROM customers ORDER BY name\"", history, AgentPhase.Planning, null);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(new[] { "Query.run_query" }, result.ToolCalls);
        Assert.True(result.Response.Contains("Ada"), result.Response);
        Assert.True(result.Response.IndexOf("Ada") < result.Response.IndexOf("Bob"));
        Assert.Equal(2, history.Count);
    }
}
