/*
 * Hosts the whole designer workspace and every dialog, building the render tree by hand instead of
 * from markup. Child components report commands through EventCallbacks bound to this component.
 * Each handler either sets a private dialog flag or calls the injected tab service and project
 * state, and the next render turns those flags into the IsOpen parameters of the dialogs. Three
 * outside sources trigger a re-render: the static MddDialogState.OnChanged hook and the
 * OnTabsChanged and OnStateChanged events. They are attached in OnInitialized and detached in
 * Dispose. Switching projects follows a fixed order: close all tabs, change the active project,
 * then open the Welcome tab.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using valdetor.DataDesigner.Blazor.Components.Dialogs;
using valdetor.DataDesigner.Blazor.Components.Editors;
using valdetor.DataDesigner.Blazor.Components.Explorer;
using valdetor.DataDesigner.Blazor.Components.Pages;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Components.Wizards;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using valdetor.LocalLlm;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components.Error;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace valdetor.DataDesigner.Blazor.Components.Layout;

/// <summary>
/// Layout for the data designer. It keeps dialog visibility as fields and hands file and tab work
/// to MddTabService and project selection to MddProjectState.
/// </summary>
public class MddLayout : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Owns the open tabs and their dirty state. Every save and close in this layout goes through
    /// it.
    /// </summary>
    [Inject] private MddTabService TabService { get; set; } = null!;
    /// <summary>
    /// Holds the active project and tenant. It is initialized on first use in OnInitialized and
    /// renamed on tenant changes in OnParametersSet.
    /// </summary>
    [Inject] private MddProjectState ProjectState { get; set; } = null!;

    /// <summary>
    /// Cascaded from the host and may be null. When it is null the tenant is never updated and
    /// IsAIConfiguredAsync reports AI as not configured.
    /// </summary>
    [CascadingParameter] public ValdetorApplicationState? ApplicationState { get; set; }

    // Dialog state
    private bool _showOpenProject;
    private bool _showCreateProject;
    private bool _showNewFile;
    private bool _showDeleteProject;
    private bool _showBuild;
    private bool _showUnsavedChanges;
    private bool _showEditProject;
    private bool _showAIEventLogBuilder;
    private bool _showBackupProject;
    private bool _showUploadProject;
    private bool _showReplacementText;
    private bool _showAbout;
    /// <summary>
    /// Unlike most flags here, this one and _showSchemaReport are never copied from MddDialogState.
    /// Only this component's own handlers open them.
    /// </summary>
    private bool _showAINotConfigured;
    private bool _showSchemaReport;
    /// <summary>
    /// Category preset for the new-file dialog. Null means no preset; it is filled only from
    /// MddDialogState and cleared whenever the dialog is opened or closed locally.
    /// </summary>
    private string? _newFileCategory;
    /// <summary>
    /// The tab waiting for a save, discard or cancel answer. UnsavedSave, UnsavedDontSave and
    /// UnsavedCancel each reset it to null.
    /// </summary>
    private MddTab? _unsavedChangesTab;

    protected override void OnInitialized()
    {
        // The guard keeps a ProjectState that is already initialized from being initialized again.
        if (!ProjectState.IsInitialized)
        {
            ProjectState.Initialize();
        }

        // This is an assignment, not a subscription, so only one handler can hang on the hook. A
        // later layout instance replaces this one, which is why Dispose checks the delegate target
        // before clearing it.
        MddDialogState.OnChanged = HandleDialogStateChanged;
        TabService.OnTabsChanged += HandleTabsChanged;
        ProjectState.OnStateChanged += HandleStateChanged;
    }

    protected override void OnParametersSet()
    {
        // Update tenant context from ApplicationState cascading parameter.
        // This runs on initial load AND when cascading parameter values change.
        string? tenantName = null;
        // Any exception from the lookup is swallowed and tenantName stays null, so a failing
        // lookup leaves the current tenant as it is.
        try { tenantName = ApplicationState?.GetCurrentTenantName(); } catch { }

        // A null or empty name never clears the tenant, and the same name as the current one skips
        // SetTenant. For example, "A" followed by "A" sets the tenant once.
        if (!string.IsNullOrEmpty(tenantName) && tenantName != ProjectState.TenantName)
        {
            ProjectState.SetTenant(tenantName);
        }
    }

    /// <summary>
    /// Copies the requests posted to the static MddDialogState into local fields. Each field is
    /// overwritten, not combined, so a flag that is false in the shared state also sets the local
    /// one to false.
    /// </summary>
    private void HandleDialogStateChanged()
    {
        _showOpenProject = MddDialogState.ShowOpenProject;
        _showCreateProject = MddDialogState.ShowCreateProject;
        _showNewFile = MddDialogState.ShowNewFile;
        _newFileCategory = MddDialogState.NewFileCategory;
        _showDeleteProject = MddDialogState.ShowDeleteProject;
        _showBuild = MddDialogState.ShowBuild;
        _showUnsavedChanges = MddDialogState.ShowUnsavedChanges;
        _showEditProject = MddDialogState.ShowEditProject;
        _showAIEventLogBuilder = MddDialogState.ShowAIEventLogBuilder;
        _showBackupProject = MddDialogState.ShowBackupProject;
        _showUploadProject = MddDialogState.ShowUploadProject;
        _showReplacementText = MddDialogState.ShowReplacementText;
        _showAbout = MddDialogState.ShowAbout;
        _unsavedChangesTab = MddDialogState.UnsavedChangesTab;

        // Resets the shared state once its values are copied, so the same request is not applied
        // again on a later change.
        MddDialogState.Reset();
        // The notification can arrive from outside the renderer's synchronization context, so the
        // re-render is sent through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private void HandleTabsChanged()
    {
        // Tab list changes come from the tab service, so the re-render is sent through InvokeAsync
        // just as for dialog changes.
        InvokeAsync(StateHasChanged);
    }

    private void HandleStateChanged()
    {
        // Project or tenant changes can come from outside this component's own event handlers,
        // hence InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private void ShowOpenProjectDialog() => _showOpenProject = true;
    private void ShowCreateProjectDialog() => _showCreateProject = true;

    /// <summary>
    /// Opening from the menu or header clears any category, so the dialog starts without a preset.
    /// Only the MddDialogState path can supply one.
    /// </summary>
    private void ShowNewFileDialog()
    {
        _newFileCategory = null;
        _showNewFile = true;
    }

    private void CloseNewFileDialog()
    {
        _showNewFile = false;
        _newFileCategory = null;
    }

    private void ShowDeleteProjectDialog() => _showDeleteProject = true;

    /// <summary>
    /// All tabs are saved before the dialog opens, so the build works from what is on disk. If
    /// SaveAllAsync throws, the dialog stays closed.
    /// </summary>
    private async Task ShowBuildDialog()
    {
        await TabService.SaveAllAsync();
        _showBuild = true;
    }
    private void ShowEditProjectDialog() => _showEditProject = true;

    /// <summary>
    /// When the tenant's copilot level is Level_0 or there is no application state, the
    /// AI-not-configured notice opens instead of the builder.
    /// </summary>
    private async Task ShowAIEventLogBuilder()
    {
        if (!await IsAIConfiguredAsync())
        {
            _showAINotConfigured = true;
            return;
        }
        _showAIEventLogBuilder = true;
    }

    private void ShowUploadProjectDialog() => _showUploadProject = true;
    private void ShowReplacementTextDialog() => _showReplacementText = true;
    private void ShowSchemaReportDialog() => _showSchemaReport = true;
    private void ShowAboutDialog() => _showAbout = true;

    /// <summary>
    /// Tabs are closed before the project changes, and they are not saved. The Welcome tab opens
    /// last so it belongs to the new project.
    /// </summary>
    private void OpenProject(string projectName)
    {
        TabService.CloseAllTabs();
        ProjectState.OpenProject(projectName);
        TabService.OpenSpecialTab("Welcome", "welcome", MddTabType.Welcome);
    }

    /// <summary>
    /// Same close, open and Welcome sequence as OpenProject, run after the create dialog reports
    /// success.
    /// </summary>
    private void OnProjectCreated(string projectName)
    {
        // Close all tabs from the previous project before opening the new one
        TabService.CloseAllTabs();
        ProjectState.OpenProject(projectName);
        TabService.OpenSpecialTab("Welcome", "welcome", MddTabType.Welcome);
    }

    private void OnProjectRenamed(string newName)
    {
        // Reopen the Welcome tab so it picks up the new name.
        TabService.OpenSpecialTab("Welcome", "welcome", MddTabType.Welcome);
    }

    /// <summary>
    /// Tabs are closed without saving before the active project is cleared.
    /// </summary>
    private void OnProjectDeleted()
    {
        TabService.CloseAllTabs();
        ProjectState.CloseProject();
    }

    /// <summary>
    /// An imported project is opened with the same sequence as OpenProject.
    /// </summary>
    private void OnProjectImported(string projectName)
    {
        TabService.CloseAllTabs();
        ProjectState.OpenProject(projectName);
        TabService.OpenSpecialTab("Welcome", "welcome", MddTabType.Welcome);
    }

    /// <summary>
    /// Only shows the backup dialog; the dialog does the backup itself.
    /// </summary>
    private void BackupProject()
    {
        _showBackupProject = true;
    }

    /// <summary>
    /// Dirty tabs are saved before the project is closed, and the save is awaited before closing
    /// goes on.
    /// </summary>
    private async Task CloseProject()
    {
        if (TabService.HasDirtyTabs())
        {
            await TabService.SaveAllAsync();
        }

        // If SaveAllAsync throws, these lines never run, so the tabs and the project stay open.
        TabService.CloseAllTabs();
        ProjectState.CloseProject();
    }

    /// <summary>
    /// The whole file is read as text before the tab opens, and HasLoaded marks the content as
    /// present. A failed read ends the handler with no tab opened.
    /// </summary>
    private async Task OpenFileFromExplorer(FileInfo fileInfo)
    {
        var projectFile = new MddProjectFile { FileInfo = fileInfo, Content = await File.ReadAllTextAsync(fileInfo.FullName) };
        projectFile.HasLoaded = true;
        TabService.OpenFileTab(projectFile);
    }

    /// <summary>
    /// Loads a file just made by the new-file dialog the same way an explorer selection is loaded,
    /// then opens it in a tab.
    /// </summary>
    private async Task OnFileCreated(FileInfo fileInfo)
    {
        var projectFile = new MddProjectFile { FileInfo = fileInfo, Content = await File.ReadAllTextAsync(fileInfo.FullName) };
        projectFile.HasLoaded = true;
        TabService.OpenFileTab(projectFile);
    }

    /// <summary>
    /// Opens the project's MainProject.mprj from its directory as an ordinary file tab. It does
    /// nothing when no project is active or the file does not exist.
    /// </summary>
    private async Task OpenProjectFile()
    {
        var project = ProjectState.ActiveProject;
        if (project == null) return;

        var projectFilePath = Path.Combine(project.CurrentProjectDirectoryPath, "MainProject.mprj");
        if (!File.Exists(projectFilePath)) return;

        var fileInfo = new FileInfo(projectFilePath);
        var projectFile = new MddProjectFile { FileInfo = fileInfo, Content = await File.ReadAllTextAsync(projectFilePath) };
        projectFile.HasLoaded = true;
        TabService.OpenFileTab(projectFile);
    }

    /// <summary>
    /// Each special tab is opened through OpenSpecialTab with a title, a string identifier and a
    /// MddTabType.
    /// </summary>
    private void OpenWelcomeTab()
    {
        TabService.OpenSpecialTab("Welcome", "welcome", MddTabType.Welcome);
    }

    private void OpenDatabaseBrowserTab()
    {
        TabService.OpenSpecialTab("Database Browser", "databasebrowser", MddTabType.DatabaseBrowser);
    }

    private void OpenDataSourcesTab()
    {
        TabService.OpenSpecialTab("Data Sources", "datasources", MddTabType.DataSources);
    }

    private void OpenDatabasesTab()
    {
        TabService.OpenSpecialTab("Databases", "databases", MddTabType.Databases);
    }

    /// <summary>
    /// Opens the assistant only when AI is configured; otherwise it shows the notice.
    /// </summary>
    private async Task OpenDatabaseAssistantTab()
    {
        if (!await IsAIConfiguredAsync())
        {
            _showAINotConfigured = true;
            return;
        }
        TabService.OpenSpecialTab("Database Assistant", "agent-db", MddTabType.DatabaseAssistant);
    }

    /// <summary>
    /// Same AI check as the database assistant, but opens a tab of type Agent.
    /// </summary>
    private async Task OpenEtlAssistantTab()
    {
        if (!await IsAIConfiguredAsync())
        {
            _showAINotConfigured = true;
            return;
        }
        TabService.OpenSpecialTab("ETL Query Assistant", "agent-etl", MddTabType.Agent);
    }

    /// <summary>
    /// Unlike the other two assistants, this tab opens with no AI configuration check.
    /// </summary>
    private void OpenLocalSqlAssistantTab()
    {
        TabService.OpenSpecialTab("Local SQL Assistant", "local-sql", MddTabType.LocalSqlAssistant);
    }

    /// <summary>
    /// A tab with unsaved changes is not closed here. It is stored and the unsaved-changes dialog
    /// opens, and one of the three Unsaved handlers finishes the close.
    /// </summary>
    private void HandleCloseTab(MddTab tab)
    {
        if (tab.HasChanges)
        {
            _unsavedChangesTab = tab;
            _showUnsavedChanges = true;
        }
        else
        {
            TabService.CloseTab(tab);
        }
    }

    /// <summary>
    /// Both save commands go straight to the tab service; the menu bar and the project header share
    /// these two handlers.
    /// </summary>
    private async Task SaveActiveTab() => await TabService.SaveActiveTabAsync();
    private async Task SaveAllTabs() => await TabService.SaveAllAsync();

    /// <summary>
    /// Like CloseProject, this waits for the save to finish before closing the tabs.
    /// </summary>
    private async Task CloseAllTabs()
    {
        if (TabService.HasDirtyTabs())
        {
            await TabService.SaveAllAsync();
        }
        TabService.CloseAllTabs();
    }

    /// <summary>
    /// Saves, then closes the pending tab. If the save throws, the dialog and the pending tab stay
    /// as they were.
    /// </summary>
    private async Task UnsavedSave()
    {
        if (_unsavedChangesTab != null)
        {
            await TabService.SaveFileAsync(_unsavedChangesTab);
            TabService.CloseTab(_unsavedChangesTab);
        }
        _showUnsavedChanges = false;
        _unsavedChangesTab = null;
    }

    /// <summary>
    /// Discards edits by marking the tab clean, then closes it without saving.
    /// </summary>
    private void UnsavedDontSave()
    {
        if (_unsavedChangesTab != null)
        {
            _unsavedChangesTab.SetHasChanges(false);
            TabService.CloseTab(_unsavedChangesTab);
        }
        _showUnsavedChanges = false;
        _unsavedChangesTab = null;
    }

    /// <summary>
    /// Leaves the tab open with its changes and only dismisses the dialog.
    /// </summary>
    private void UnsavedCancel()
    {
        _showUnsavedChanges = false;
        _unsavedChangesTab = null;
    }

    /// <summary>
    /// Any copilot level other than Level_0 counts as configured. A missing ApplicationState counts
    /// as not configured.
    /// </summary>
    private async Task<bool> IsAIConfiguredAsync()
    {
        if (ApplicationState == null) return false;
        var level = await ApplicationState.GetTenantCopilotLevel();
        return level != valdetor.Studio.CoPilot.CoPilotSettingsEnum.Level_0;
    }

    public void Dispose()
    {
        // Clears the static hook only if it still points at this instance, so a newer layout's
        // handler is not removed.
        if (MddDialogState.OnChanged?.Target == this)
        {
            MddDialogState.OnChanged = null;
        }
        // Detaching the events stops the services from calling into this component after it is
        // disposed.
        TabService.OnTabsChanged -= HandleTabsChanged;
        ProjectState.OnStateChanged -= HandleStateChanged;
    }

    /// <summary>
    /// Callbacks are created with this component as receiver, so running them re-renders this
    /// layout after the action finishes.
    /// </summary>
    private EventCallback Callback(Action action) => EventCallback.Factory.Create(this, action);
    private EventCallback Callback(Func<Task> action) => EventCallback.Factory.Create(this, action);

    /// <summary>
    /// The workspace and the dialogs are both rendered as the child content of the error component,
    /// so errors in either are handled by it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ApplicationErrorComponent>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            BuildWorkspace(content);
            BuildDialogs(content);
        }));
        builder.CloseComponent();
    }

    private void BuildWorkspace(RenderTreeBuilder builder)
    {
        // The sequence numbers are literal constants. Blazor diffs renders by them, so each must
        // stay the same for the same position from one render to the next.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-w-screen tw-h-screen tw-overflow-hidden tw-bg-neutral-950 tw-text-neutral-200");

        // The menu bar and the project header share several handlers, such as new file, save, save
        // all and backup, so both routes behave the same.
        builder.OpenComponent<MddMenuBar>(4);
        builder.AddComponentParameter(5, "OnOpenProject", Callback(ShowOpenProjectDialog));
        builder.AddComponentParameter(6, "OnCreateProject", Callback(ShowCreateProjectDialog));
        builder.AddComponentParameter(7, "OnNewFile", Callback(ShowNewFileDialog));
        builder.AddComponentParameter(8, "OnSave", Callback(SaveActiveTab));
        builder.AddComponentParameter(9, "OnSaveAll", Callback(SaveAllTabs));
        builder.AddComponentParameter(10, "OnCloseAllTabs", Callback(CloseAllTabs));
        builder.AddComponentParameter(11, "OnEditProject", Callback(ShowEditProjectDialog));
        builder.AddComponentParameter(12, "OnEditProjectFile", Callback(OpenProjectFile));
        builder.AddComponentParameter(13, "OnCloseProject", Callback(CloseProject));
        builder.AddComponentParameter(14, "OnDeleteProject", Callback(ShowDeleteProjectDialog));
        builder.AddComponentParameter(15, "OnUploadProject", Callback(ShowUploadProjectDialog));
        builder.AddComponentParameter(16, "OnBackupProject", Callback(BackupProject));
        builder.AddComponentParameter(17, "OnEditReplacementText", Callback(ShowReplacementTextDialog));
        builder.AddComponentParameter(18, "OnSchemaReport", Callback(ShowSchemaReportDialog));
        builder.AddComponentParameter(19, "OnAbout", Callback(ShowAboutDialog));
        builder.CloseComponent();

        builder.OpenComponent<MddProjectHeader>(21);
        builder.AddComponentParameter(22, "OnBuild", Callback(ShowBuildDialog));
        builder.AddComponentParameter(23, "OnDatabaseBrowser", Callback(OpenDatabaseBrowserTab));
        builder.AddComponentParameter(24, "OnBackup", Callback(BackupProject));
        builder.AddComponentParameter(25, "OnAIBuilder", Callback(ShowAIEventLogBuilder));
        builder.AddComponentParameter(26, "OnDatabaseAssistant", Callback(OpenDatabaseAssistantTab));
        builder.AddComponentParameter(27, "OnEtlAssistant", Callback(OpenEtlAssistantTab));
        builder.AddComponentParameter(28, "OnNewFile", Callback(ShowNewFileDialog));
        builder.AddComponentParameter(29, "OnSave", Callback(SaveActiveTab));
        builder.AddComponentParameter(30, "OnSaveAll", Callback(SaveAllTabs));
        builder.AddComponentParameter(31, "OnLocalSqlAssistant", Callback(OpenLocalSqlAssistantTab));
        builder.CloseComponent();

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "tw-flex tw-flex-row tw-flex-1 tw-overflow-hidden tw-min-h-0");

        builder.OpenComponent<MddIconBar>(35);
        builder.AddComponentParameter(36, "OnHome", Callback(OpenWelcomeTab));
        builder.AddComponentParameter(37, "OnDatabases", Callback(OpenDatabasesTab));
        builder.AddComponentParameter(38, "OnDataSources", Callback(OpenDataSourcesTab));
        builder.CloseComponent();

        // The explorer panel starts at 20% width, the two panels have minimum sizes of 150 and
        // 300, and the splitter is collapsible.
        builder.OpenComponent<MddSplitter>(40);
        builder.AddComponentParameter(41, "Orientation", MddSplitterOrientation.Horizontal);
        builder.AddComponentParameter(42, "Panel1Size", "20%");
        builder.AddComponentParameter(43, "Panel1MinSize", 150);
        builder.AddComponentParameter(44, "Panel2MinSize", 300);
        builder.AddComponentParameter(45, "BarSize", 4);
        builder.AddComponentParameter(46, "Collapsible", true);
        builder.AddComponentParameter(47, "CollapseThreshold", 50);
        builder.AddAttribute(48, "Panel1", (RenderFragment)(panel =>
        {
            panel.OpenComponent<MddProjectExplorer>(49);
            // A typed callback passes the selected FileInfo to OpenFileFromExplorer.
            panel.AddComponentParameter(50, "OnFileSelected", EventCallback.Factory.Create<FileInfo>(this, OpenFileFromExplorer));
            panel.CloseComponent();
        }));
        builder.AddAttribute(51, "Panel2", (RenderFragment)(panel =>
        {
            panel.OpenElement(52, "div");
            panel.AddAttribute(53, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-overflow-hidden");
            panel.OpenComponent<MddTabBar>(54);
            // Close requests from the tab bar go through HandleCloseTab, so dirty tabs get the
            // unsaved-changes prompt.
            panel.AddComponentParameter(55, "OnCloseTab", EventCallback.Factory.Create<MddTab>(this, HandleCloseTab));
            panel.CloseComponent();
            panel.OpenElement(57, "div");
            panel.AddAttribute(58, "class", "tw-flex-1 tw-overflow-hidden tw-min-h-0 tw-relative");
            // Body is the page content that the layout wraps, shown under the tab bar.
            panel.AddContent(59, Body);
            panel.CloseElement();
            panel.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        // Keyboard shortcuts are rendered with no parameters.
        builder.OpenComponent<MddKeyboardShortcuts>(61);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Most dialogs are always in the tree and are shown or hidden through IsOpen. Each OnClose
    /// callback clears the matching flag.
    /// </summary>
    private void BuildDialogs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddOpenProjectDialog>(63);
        builder.AddComponentParameter(64, "IsOpen", _showOpenProject);
        builder.AddComponentParameter(65, "OnClose", Callback(() => _showOpenProject = false));
        builder.AddComponentParameter(66, "OnProjectSelected", EventCallback.Factory.Create<string>(this, OpenProject));
        builder.CloseComponent();

        builder.OpenComponent<MddCreateProjectDialog>(68);
        builder.AddComponentParameter(69, "IsOpen", _showCreateProject);
        builder.AddComponentParameter(70, "OnClose", Callback(() => _showCreateProject = false));
        builder.AddComponentParameter(71, "OnProjectCreated", EventCallback.Factory.Create<string>(this, OnProjectCreated));
        builder.CloseComponent();

        builder.OpenComponent<MddNewFileDialog>(73);
        builder.AddComponentParameter(74, "IsOpen", _showNewFile);
        builder.AddComponentParameter(75, "Category", _newFileCategory);
        builder.AddComponentParameter(76, "OnClose", Callback(CloseNewFileDialog));
        builder.AddComponentParameter(77, "OnFileCreated", EventCallback.Factory.Create<FileInfo>(this, OnFileCreated));
        builder.CloseComponent();

        builder.OpenComponent<MddDeleteProjectDialog>(79);
        builder.AddComponentParameter(80, "IsOpen", _showDeleteProject);
        // The project name is read at render time, so the dialog shows whichever project is active
        // when it opens.
        builder.AddComponentParameter(81, "ProjectName", ProjectState.ActiveProjectName);
        builder.AddComponentParameter(82, "OnClose", Callback(() => _showDeleteProject = false));
        builder.AddComponentParameter(83, "OnDeleted", Callback(OnProjectDeleted));
        builder.CloseComponent();

        builder.OpenComponent<MddBuildDialog>(85);
        builder.AddComponentParameter(86, "IsOpen", _showBuild);
        builder.AddComponentParameter(87, "OnClose", Callback(() => _showBuild = false));
        builder.CloseComponent();

        builder.OpenComponent<MddUnsavedChangesDialog>(89);
        builder.AddComponentParameter(90, "IsOpen", _showUnsavedChanges);
        // FileName is null whenever no tab is waiting for an unsaved-changes answer.
        builder.AddComponentParameter(91, "FileName", _unsavedChangesTab?.Name);
        builder.AddComponentParameter(92, "OnSave", Callback(UnsavedSave));
        builder.AddComponentParameter(93, "OnDontSave", Callback(UnsavedDontSave));
        builder.AddComponentParameter(94, "OnCancel", Callback(UnsavedCancel));
        builder.CloseComponent();

        builder.OpenComponent<MddEditProjectDialog>(96);
        builder.AddComponentParameter(97, "IsOpen", _showEditProject);
        builder.AddComponentParameter(98, "OnClose", Callback(() => _showEditProject = false));
        builder.AddComponentParameter(99, "OnProjectRenamed", EventCallback.Factory.Create<string>(this, OnProjectRenamed));
        builder.CloseComponent();

        builder.OpenComponent<MddUploadProjectDialog>(101);
        builder.AddComponentParameter(102, "IsOpen", _showUploadProject);
        builder.AddComponentParameter(103, "OnClose", Callback(() => _showUploadProject = false));
        builder.AddComponentParameter(104, "OnProjectImported", EventCallback.Factory.Create<string>(this, OnProjectImported));
        builder.CloseComponent();

        builder.OpenComponent<MddTextReplaceDialog>(106);
        builder.AddComponentParameter(107, "IsOpen", _showReplacementText);
        builder.AddComponentParameter(108, "OnClose", Callback(() => _showReplacementText = false));
        builder.CloseComponent();

        builder.OpenComponent<MddAboutDialog>(110);
        builder.AddComponentParameter(111, "IsOpen", _showAbout);
        builder.AddComponentParameter(112, "OnClose", Callback(() => _showAbout = false));
        builder.CloseComponent();

        builder.OpenComponent<MddBackupProjectDialog>(114);
        builder.AddComponentParameter(115, "IsOpen", _showBackupProject);
        builder.AddComponentParameter(116, "OnClose", Callback(() => _showBackupProject = false));
        builder.CloseComponent();

        builder.OpenComponent<MddSchemaReportDialog>(118);
        builder.AddComponentParameter(119, "IsOpen", _showSchemaReport);
        builder.AddComponentParameter(120, "OnClose", Callback(() => _showSchemaReport = false));
        builder.CloseComponent();

        // This builder is added to the tree only while its flag is set. Closing it removes the
        // component, and each opening creates a fresh instance.
        if (_showAIEventLogBuilder)
        {
            builder.OpenComponent<MddAIEventLogBuilder>(121);
            builder.AddComponentParameter(122, "ProjectName", ProjectState.ActiveProjectName);
            // ProjectPath is null when no project is active.
            builder.AddComponentParameter(123, "ProjectPath", ProjectState.ActiveProject?.CurrentProjectDirectoryPath);
            builder.AddComponentParameter(124, "OnClose", Callback(() => _showAIEventLogBuilder = false));
            builder.CloseComponent();
        }

        // The notice is opened by the AI checks in ShowAIEventLogBuilder and the assistant tab
        // openers.
        builder.OpenComponent<MddDialog>(125);
        builder.AddComponentParameter(126, "IsOpen", _showAINotConfigured);
        builder.AddComponentParameter(127, "Title", "AI Not Configured");
        builder.AddComponentParameter(128, "OnClose", Callback(() => _showAINotConfigured = false));
        builder.AddAttribute(129, "ChildContent", (RenderFragment)(body =>
        {
            // Static markup with the notice text, shown as is.
            body.AddMarkupContent(130,
                "<div class=\"tw-flex tw-flex-col tw-gap-4\"><div class=\"tw-flex tw-items-center tw-gap-3\"><i class=\"fas fa-robot tw-text-2xl tw-text-neutral-400\"></i>\r\n" +
                "                <p class=\"tw-text-neutral-200 tw-text-sm\">\r\n" +
                "                    The AI features in Data Designer require an AI model to be configured for this tenant.\r\n" +
                "                </p></div>\r\n" +
                "            <p class=\"tw-text-neutral-400 tw-text-sm\">\r\n" +
                "                To enable AI features, open cyraNex and go to:<br>\r\n" +
                "                <span class=\"tw-text-neutral-200 tw-font-medium\">Settings &gt; AI Configuration</span></p>\r\n" +
                "            <p class=\"tw-text-neutral-400 tw-text-sm\">\r\n" +
                "                Once a model provider and default model are configured, these features will be available.\r\n" +
                "            </p></div>");
        }));
        builder.AddAttribute(131, "Footer", (RenderFragment)(footer =>
        {
            // The OK button only clears the flag, just as the dialog's own close does.
            footer.OpenComponent<MddButton>(132);
            footer.AddComponentParameter(133, "Appearance", MddButtonAppearance.Accent);
            footer.AddComponentParameter(134, "OnClick", Callback(() => _showAINotConfigured = false));
            footer.AddAttribute(135, "ChildContent", (RenderFragment)(label => label.AddContent(136, "OK")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
