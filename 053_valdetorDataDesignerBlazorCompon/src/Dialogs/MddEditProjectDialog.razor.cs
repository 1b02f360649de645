/*
 * Renders a modal for editing the active project's name, data source, target datasets and Python
 * image. When the dialog opens, OnParametersSet copies the project's stored settings into private
 * fields and reads the tenant's data source names from its database file. Edits change only those
 * fields until SaveAsync validates the name and writes the fields back through the active
 * project's Edit. On a rename, SaveAsync also closes every tab, reopens the project under the new
 * name and raises OnProjectRenamed before OnClose. Adding a target dataset takes two steps:
 * ShowAddDatasetAsync fetches the tenant id, base URL, an API key and the tenant's projects on a
 * background task, and AddDataset stamps those values onto the new entry. TestPython runs a test
 * script with the chosen image and shows the result inline, and BuildRenderTree builds all markup
 * by hand with fixed sequence numbers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Database;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.DataDesigner.Common;
using valdetor.Engine.Python;
using valdetor.Engine.TranformData;
using valdetor.Studio.Types;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// <summary>
/// All edits are held in component fields rather than on the project object. Cancel therefore
/// discards them, and only SaveAsync writes them back to the active project.
/// </summary>
public class MddEditProjectDialog : ComponentBase
{
    /// <summary>
    /// Drives loading: the switch from closed to open triggers LoadProjectData, and closing clears
    /// the loaded flag and both messages so the next opening starts fresh.
    /// </summary>
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Raised only after a successful rename, with the trimmed new name, and before OnClose.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnProjectRenamed { get; set; }

    [Inject]
    public required MddProjectState ProjectState { get; set; }

    [Inject]
    public required MddTabService TabService { get; set; }

    [Inject]
    public required ILogger<MddEditProjectDialog> Logger { get; set; }

    private string _projectName = "";
    private string? _dataSourceName;
    /// <summary>
    /// Copies of the project's target datasets. Additions and removals affect only this list until
    /// SaveAsync assigns it to the project.
    /// </summary>
    private List<TargetDataset> _targetDatasets = new();
    private string? _pythonImage;
    private string? _errorMessage;
    private string? _successMessage;
    private bool _isSaving;
    /// <summary>
    /// Marks that data has been read for the current opening. Without it, every parameter update
    /// while the dialog is open would reload and overwrite the user's unsaved edits.
    /// </summary>
    private bool _isLoaded;
    private bool _showAddDatasetForm;
    /// <summary>
    /// True while the add form waits for LoadApiConfigurationAsync; during that time the form shows
    /// a loading line instead of its inputs.
    /// </summary>
    private bool _isLoadingApiConfig;
    /// <summary>
    /// Filled by LoadApiConfigurationAsync and copied onto each dataset that AddDataset creates.
    /// Any of these three that stays null keeps CanAddDataset false.
    /// </summary>
    private string? _autoBaseUrl;
    private string? _autoApiKey;
    private Guid? _autoTenantId;

    /// <summary>
    /// Sorted data source names for the Connection list. The list is empty when the tenant database
    /// file is missing or reading it fails.
    /// </summary>
    private string[] _availableDataSources = Array.Empty<string>();
    private string _newDatasetName = "";
    /// <summary>
    /// Tenant projects offered as the new dataset's target. _selectedProject starts as the first of
    /// them and changes through OnProjectSelected.
    /// </summary>
    private TblProject[] _availableProjects = Array.Empty<TblProject>();
    private TblProject? _selectedProject;
    /// <summary>
    /// State of the Python test: a busy flag that disables the test button, plus the message and
    /// its pass or fail colour for the result panel.
    /// </summary>
    private bool _pythonTesting;
    private string? _pythonTestResult;
    private bool _pythonTestSuccess;

    /// <summary>
    /// Runs on every parameter update from the parent, so the loaded flag limits loading to once
    /// per opening. Example: open loads; a parent re-render while open does nothing; close clears
    /// the flag and messages; reopening loads fresh values from the project.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen && !_isLoaded)
        {
            LoadProjectData();
        }
        else if (!IsOpen)
        {
            _isLoaded = false;
            _errorMessage = null;
            _successMessage = null;
        }
    }

    private void LoadProjectData()
    {
        try
        {
            // With no active project the method returns before setting _isLoaded, so the next
            // parameter update while the dialog is open tries again.
            var activeProject = ProjectState.ActiveProject;
            if (activeProject == null)
            {
                return;
            }

            // Missing transform data falls back to the state's project name and to empty values. A
            // project with no stored settings still opens with its name filled in.
            var transformProject = activeProject.GetTransformProject();
            _projectName = transformProject?.ProjectName ?? ProjectState.ActiveProjectName ?? "";
            _dataSourceName = transformProject?.DataSourceName;
            _pythonImage = transformProject?.PythonImage;
            // Each dataset is copied field by field into a new object, so edits and removals in
            // the dialog don't touch the project's own list before Save.
            _targetDatasets = transformProject?.TargetDatasets? .Select(td => new TargetDataset
            {
                TargetName = td.TargetName,
                DatasetName = td.DatasetName,
                DatasetId = td.DatasetId,
                BaseUrl = td.BaseUrl,
                ApiKey = td.ApiKey,
                TenantId = td.TenantId,
                ProjectId = td.ProjectId
            }).ToList() ?? new List<TargetDataset>();

            LoadDataSources();

            // Set only after the whole load succeeds. On an exception it stays false, and the
            // error message is shown in place of a result.
            _isLoaded = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load project data for edit dialog");
            _errorMessage = $"Failed to load project: {ex.Message}";
        }
    }

    private void LoadDataSources()
    {
        try
        {
            var databasePath = ProjectState.TenantDatabasePath;
            // A missing tenant database file is not treated as an error. The list is just empty,
            // and the form shows its "no data sources" hint.
            if (!File.Exists(databasePath))
            {
                _availableDataSources = Array.Empty<string>();
                return;
            }

            var database = new ValdetorDataDesignerDatabase(databasePath);
            var repository = new EtlDatasourceRepository(database);
            var dataSources = repository.GetAllDataSources();
            // Only the names are kept, ordered alphabetically for the select list.
            _availableDataSources = dataSources
                .Select(ds => ds.DatasourceName)
                .OrderBy(name => name)
                .ToArray();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load data sources");
            _availableDataSources = Array.Empty<string>();
        }
    }

    /// <summary>
    /// Validates the input, then writes the dialog fields back to the active project. Each
    /// validation failure sets _errorMessage and returns without touching the project, so the
    /// dialog stays open and shows the message.
    /// </summary>
    private async Task SaveAsync()
    {
        _errorMessage = null;
        _successMessage = null;

        if (string.IsNullOrWhiteSpace(_projectName))
        {
            _errorMessage = "Project name is required.";
            return;
        }

        // The trimmed name is what gets checked and stored; for example, "  Sales  " is saved as
        // "Sales".
        var trimmedName = _projectName.Trim();

        // Rejects the name if it contains any character that Path.GetInvalidFileNameChars lists
        // for the current platform, such as the '/' in "Sales/Q1".
        if (trimmedName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            _errorMessage = "Project name contains invalid characters.";
            return;
        }

        var activeProject = ProjectState.ActiveProject;
        if (activeProject == null)
        {
            _errorMessage = "No project is open.";
            return;
        }

        // Set and rendered before the work begins, so the Save button shows its loading state and
        // is disabled. The finally block clears it on every exit, including the duplicate-name
        // return inside the try.
        _isSaving = true;
        StateHasChanged();

        try
        {
            // Falls back to a new TransformProject when the project has none, so there is always
            // an object to fill.
            var transformProject = activeProject.GetTransformProject() ?? new TransformProject();
            var oldName = ProjectState.ActiveProjectName ?? "";
            // Rename detection is case-sensitive, so "sales" replacing "Sales" counts as a change.
            // The duplicate check below ignores case, so a new name matching any listed project in
            // any casing is refused.
            var nameChanged = !trimmedName.Equals(oldName, StringComparison.Ordinal);

            if (nameChanged)
            {
                var existing = ProjectState.GetProjectList();
                if (existing.Any(p => p.Equals(trimmedName, StringComparison.OrdinalIgnoreCase)))
                {
                    _errorMessage = $"Project '{trimmedName}' already exists.";
                    return;
                }

                // Tabs are closed only on a rename, and only after the duplicate check passes, so
                // a refused name leaves the open tabs untouched.
                TabService.CloseAllTabs();
            }

            // These assignments replace the stored values outright. _targetDatasets is handed over
            // as the list itself, and the next opening makes fresh copies from it.
            transformProject.DataSourceName = _dataSourceName;
            transformProject.TargetDatasets = _targetDatasets;
            transformProject.PythonImage = _pythonImage;

            activeProject.Edit(trimmedName, transformProject);

            if (nameChanged)
            {
                // After a rename the project is reopened under its new name, and the parent is
                // told of the rename before the close callback runs.
                ProjectState.OpenProject(trimmedName);
                await OnProjectRenamed.InvokeAsync(trimmedName);
            }

            // The dialog closes only on success. On an exception it stays open and shows the
            // failure message.
            await OnClose.InvokeAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to save project");
            _errorMessage = $"Save failed: {ex.Message}";
        }
        finally
        {
            _isSaving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only asks the parent to close, so nothing is written. Closing clears _isLoaded, so the next
    /// opening reloads the fields from the project.
    /// </summary>
    private async Task CancelAsync()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Clears everything left from a previous add so stale tenant, key or project values can't
    /// carry over. It then opens the form in its loading state and renders before the slow lookup.
    /// Once the lookup ends, whether or not it succeeded, loading is turned off and the form shows
    /// its inputs or the warning.
    /// </summary>
    private async Task ShowAddDatasetAsync()
    {
        _newDatasetName = "";
        _selectedProject = null;
        _autoBaseUrl = null;
        _autoApiKey = null;
        _autoTenantId = null;
        _availableProjects = Array.Empty<TblProject>();
        _showAddDatasetForm = true;
        _isLoadingApiConfig = true;
        StateHasChanged();

        await LoadApiConfigurationAsync();

        _isLoadingApiConfig = false;
        StateHasChanged();
    }

    /// <summary>
    /// Gathers the connection values a new target dataset needs. It never throws: failures are
    /// logged, and any value not reached stays null, which keeps Add Dataset disabled. Example:
    /// tenant found, no existing key and no users gives a tenant id and base URL, but no key and no
    /// projects.
    /// </summary>
    private async Task LoadApiConfigurationAsync()
    {
        try
        {
            var tenantName = ProjectState.TenantName;
            // Without a tenant name there is nothing to look up, so all auto values stay null and
            // the form shows its warning.
            if (string.IsNullOrWhiteSpace(tenantName))
            {
                Logger.LogWarning("No tenant selected, cannot auto-populate API configuration");
                return;
            }

            // The database work runs on a pool thread so the UI is not held while it completes.
            // Each early return inside the lambda ends only the lambda, and the await then resumes
            // normally.
            await Task.Run(() =>
            {
                // The using declaration disposes the database object when the lambda ends, on
                // every path including the early returns.
                using var valdetorDb = new ValdetorDatabase(null);

                var tenant = valdetorDb.Tenants.LookupTenantByName(tenantName);
                if (tenant == null)
                {
                    Logger.LogWarning("Tenant '{TenantName}' not found in database", tenantName);
                    return;
                }
                // The tenant id is stored before the key lookup, so it survives a later early
                // return.
                _autoTenantId = tenant.TenantId;

                // Use the standard configured web base URL for API calls
                _autoBaseUrl = CyraNexStaticInfo.WebBaseUri;

                // The key is looked up by a fixed name and the tenant id. A new key is created
                // only when none exists, so repeated openings reuse the same key.
                var apiKey = valdetorDb.ApiKeys.FindKey("ValdetorDataDesigner", tenant.TenantId);
                if (apiKey == null)
                {
                    // Creating a key needs a user, taken as the first one returned for the tenant.
                    // A null or empty Guid stops here, leaving only the tenant id and base URL
                    // set.
                    var userId = valdetorDb.Users.GetUsersFromTenant(tenant.TenantId).FirstOrDefault()?.UserId;
                    if (userId == null || userId == Guid.Empty)
                    {
                        Logger.LogWarning("No users found for tenant '{TenantName}', cannot create API key", tenantName);
                        return;
                    }
                    apiKey = valdetorDb.ApiKeys.CreateAndAddKey("ValdetorDataDesigner", tenant.TenantId, userId);
                }
                _autoApiKey = apiKey.Key;

                // Projects load last, and the first one becomes the default choice. This matches
                // the first option shown, since the select list has no placeholder.
                _availableProjects = valdetorDb.Projects.GetTenantProjects(tenantName);
                _selectedProject = _availableProjects.FirstOrDefault();

                Logger.LogInformation("Auto-populated API config for tenant '{TenantName}': BaseUrl={BaseUrl}, Projects={ProjectCount}",
                    tenantName, _autoBaseUrl, _availableProjects.Length);
            });
        }
        catch (Exception ex)
        {
            // Swallowed after logging, so ShowAddDatasetAsync always goes on to clear the loading
            // state.
            Logger.LogError(ex, "Failed to auto-populate API configuration");
        }
    }

    /// <summary>
    /// Hides the form only. Values already fetched stay in the fields until the next
    /// ShowAddDatasetAsync clears them.
    /// </summary>
    private void CancelAddDataset()
    {
        _showAddDatasetForm = false;
    }

    /// <summary>
    /// Builds the new dataset from the typed name and the auto-filled connection values and appends
    /// it to the dialog's list; nothing is stored until Save. Only a blank name is checked here.
    /// The other requirements are enforced by CanAddDataset, which disables the button.
    /// </summary>
    private void AddDataset()
    {
        if (string.IsNullOrWhiteSpace(_newDatasetName))
        {
            return;
        }

        var dataset = new TargetDataset
        {
            DatasetName = _newDatasetName.Trim(),
            BaseUrl = _autoBaseUrl,
            ApiKey = _autoApiKey,
            TenantId = _autoTenantId,
            ProjectId = _selectedProject?.ProjectId
        };

        // Appending to the list and closing the form together make the new row appear in the next
        // render.
        _targetDatasets.Add(dataset);
        _showAddDatasetForm = false;
    }

    /// <summary>
    /// Option values are project ids rendered as Guid text. A value that doesn't parse leaves the
    /// selection unchanged, while a parsed id that isn't in the list sets it to null.
    /// </summary>
    private void OnProjectSelected(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        var projectIdStr = e.Value?.ToString();
        if (Guid.TryParse(projectIdStr, out var projectId))
        {
            _selectedProject = _availableProjects.FirstOrDefault(p => p.ProjectId == projectId);
        }
    }

    /// <summary>
    /// All five conditions must hold: a non-blank name, every auto-filled value and a chosen
    /// project. The result drives the disabled state of the Add Dataset button.
    /// </summary>
    private bool CanAddDataset()
    {
        return !string.IsNullOrWhiteSpace(_newDatasetName)
               && _autoBaseUrl != null
               && _autoApiKey != null
               && _autoTenantId != null
               && _selectedProject != null;
    }

    /// <summary>
    /// List.Remove drops the first element equal to the argument. The render passes each instance
    /// taken from this list, so the clicked row is the one removed.
    /// </summary>
    private void RemoveDataset(TargetDataset dataset)
    {
        _targetDatasets.Remove(dataset);
    }

    /// <summary>
    /// Runs the runner's test script with the image from the Advanced field and stores a text
    /// result for the panel below it. The test button stays disabled while this runs.
    /// </summary>
    private async Task TestPython()
    {
        _pythonTesting = true;
        _pythonTestResult = null;
        StateHasChanged();

        try
        {
            // A blank image field tests with "LOCAL"; other values are trimmed, so " my-image "
            // becomes "my-image".
            var imageName = string.IsNullOrWhiteSpace(_pythonImage) ? "LOCAL" : _pythonImage.Trim();
            var runner = new PythonRunner(imageName);
            var result = await runner.TestScriptAsync();

            _pythonTestSuccess = result.Success;
            if (result.Success)
            {
                // The runtime is shown with one decimal place; for example, 2.46 seconds prints as
                // "2.5s".
                _pythonTestResult = $"Python test passed. Runtime: {result.RunTime.TotalSeconds:F1}s. Run by: {result.RunBy}";
            }
            else
            {
                _pythonTestResult = $"Python test failed: {result.ErrorMessage}";
                // Standard error, when present, follows the failure message on a new line inside
                // the monospace result panel.
                if (!string.IsNullOrEmpty(result.Stderr))
                {
                    _pythonTestResult += "\n" + result.Stderr;
                }
            }
        }
        catch (Exception ex)
        {
            // An exception from the runner is shown the same way as a failed test, in red.
            _pythonTestSuccess = false;
            _pythonTestResult = $"Test failed: {ex.Message}";
        }
        finally
        {
            // Clears the busy flag and renders on every path, which re-enables the button and
            // shows the result.
            _pythonTesting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds a dialog component whose ChildContent holds four sections and whose Footer holds
    /// Cancel and Save. The renderer uses the literal sequence numbers to match elements between
    /// renders. Inside loops the same numbers repeat for each item, which is expected, so keep each
    /// literal unique within its fragment when changing markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Edit Project");
        builder.AddComponentParameter(3, "WidthClass", "tw-w-[640px]");
        // The dialog's own close action runs CancelAsync, the same as the footer Cancel button.
        builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, CancelAsync));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-5");

            // General
            content.OpenElement(8, "section");
            content.AddMarkupContent(9, "<div class=\"tw-text-xs tw-font-semibold tw-text-neutral-500 tw-uppercase tw-tracking-wider tw-mb-3\">General</div>");
            content.OpenElement(10, "div");
            content.AddMarkupContent(11, "<label class=\"tw-block tw-text-neutral-400 tw-text-xs tw-mb-1\" for=\"edit-project-name\">Project Name</label>");
            content.OpenElement(12, "input");
            content.AddAttribute(13, "id", "edit-project-name");
            content.AddAttribute(14, "type", "text");
            content.AddAttribute(15, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-2 tw-text-neutral-200 tw-text-sm focus:tw-border-accent focus:tw-outline-none");
            content.AddAttribute(16, "placeholder", "Enter project name...");
            content.AddAttribute(17, "aria-label", "Project name");
            // Two-way binding: value shows the field, the oninput binder writes each keystroke
            // back, and SetUpdatesAttributeName keeps the DOM value in step with the field.
            content.AddAttribute(18, "value", BindConverter.FormatValue(_projectName));
            content.AddAttribute(19, "oninput", EventCallback.Factory.CreateBinder(this, value => _projectName = value, _projectName));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            // Data source
            content.OpenElement(21, "section");
            content.AddMarkupContent(22, "<div class=\"tw-text-xs tw-font-semibold tw-text-neutral-500 tw-uppercase tw-tracking-wider tw-mb-3\">Data Source</div>");
            content.OpenElement(23, "div");
            content.AddMarkupContent(24, "<label class=\"tw-block tw-text-neutral-400 tw-text-xs tw-mb-1\" for=\"edit-datasource\">Connection</label>");
            content.OpenElement(25, "select");
            content.AddAttribute(26, "id", "edit-datasource");
            content.AddAttribute(27, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-2 tw-text-neutral-200 tw-text-sm focus:tw-border-accent focus:tw-outline-none tw-appearance-none");
            content.AddAttribute(28, "aria-label", "Data source connection");
            // Bound on change rather than on input, since picking an option is a single event.
            content.AddAttribute(29, "value", BindConverter.FormatValue(_dataSourceName));
            content.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, value => _dataSourceName = value, _dataSourceName));
            content.SetUpdatesAttributeName("value");
            content.OpenElement(31, "option");
            content.AddAttribute(32, "value");
            content.AddContent(33, "-- Select a data source --");
            content.CloseElement();
            // One option per loaded data source name, each using the name as both value and label,
            // after the placeholder option.
            foreach (var dataSource in _availableDataSources)
            {
                content.OpenElement(34, "option");
                content.AddAttribute(35, "value", dataSource);
                content.AddContent(36, dataSource);
                content.CloseElement();
            }
            content.CloseElement();
            // The hint appears under the select only when no names were loaded.
            if (_availableDataSources.Length == 0)
            {
                content.AddMarkupContent(37, "<p class=\"tw-text-neutral-600 tw-text-xs tw-mt-1\">No data sources configured for this tenant.</p>");
            }
            content.CloseElement();
            content.CloseElement();

            // Target datasets
            content.OpenElement(39, "section");
            content.OpenElement(40, "div");
            content.AddAttribute(41, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
            content.AddMarkupContent(42, "<div class=\"tw-text-xs tw-font-semibold tw-text-neutral-500 tw-uppercase tw-tracking-wider\">Target Datasets</div>");
            content.OpenElement(43, "button");
            content.AddAttribute(44, "class", "tw-text-xs tw-text-accent hover:tw-text-accent/80 tw-cursor-pointer");
            // Opens the add form. The handler awaits the API lookup, so the form first renders in
            // its loading state.
            content.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddDatasetAsync));
            content.AddAttribute(46, "aria-label", "Add target dataset");
            content.AddMarkupContent(47, "<i class=\"fas fa-plus tw-mr-1\"></i>Add");
            content.CloseElement();
            content.CloseElement();

            // The empty-state box shows only when the list is empty and the add form is closed.
            // With the form open, an empty list container renders instead.
            if (_targetDatasets.Count == 0 && !_showAddDatasetForm)
            {
                content.AddMarkupContent(48, "<div class=\"tw-text-neutral-600 tw-text-xs tw-py-3 tw-text-center tw-border tw-border-dashed tw-border-neutral-700 tw-rounded\">No target datasets configured.</div>");
            }
            else
            {
                content.OpenElement(49, "div");
                content.AddAttribute(50, "class", "tw-space-y-2");
                foreach (var dataset in _targetDatasets)
                {
                    content.OpenElement(51, "div");
                    content.AddAttribute(52, "class", "tw-flex tw-items-start tw-gap-3 tw-p-3 tw-bg-neutral-900 tw-rounded tw-border tw-border-neutral-700");
                    content.OpenElement(53, "div");
                    content.AddAttribute(54, "class", "tw-flex-1 tw-min-w-0");
                    content.OpenElement(55, "div");
                    content.AddAttribute(56, "class", "tw-text-sm tw-text-neutral-200 tw-font-medium tw-truncate");
                    // A dataset without a name is labelled "(unnamed)".
                    content.AddContent(57, dataset.DatasetName ?? "(unnamed)");
                    content.CloseElement();
                    if (!string.IsNullOrEmpty(dataset.BaseUrl))
                    {
                        content.OpenElement(58, "div");
                        content.AddAttribute(59, "class", "tw-text-xs tw-text-neutral-500 tw-truncate tw-mt-0.5");
                        content.AddContent(60, dataset.BaseUrl);
                        content.CloseElement();
                    }
                    if (dataset.TenantId.HasValue)
                    {
                        content.OpenElement(61, "div");
                        content.AddAttribute(62, "class", "tw-text-xs tw-text-neutral-600 tw-truncate tw-mt-0.5");
                        content.AddMarkupContent(63, "Tenant: ");
                        // Ids are shortened to the first 8 characters of their Guid text, so
                        // 3f2504e0-4f89-11d3-9a0c-0305e82c3301 shows as "3f2504e0...". Guid text
                        // is always 36 characters, so the Substring never runs past the end.
                        content.AddContent(64, dataset.TenantId.Value.ToString().Substring(0, 8));
                        content.AddMarkupContent(65, "...");
                        // The project id is shown only inside the tenant line, so a dataset with a
                        // project but no tenant shows neither id.
                        if (dataset.ProjectId.HasValue)
                        {
                            content.OpenElement(66, "span");
                            content.AddAttribute(67, "class", "tw-ml-2");
                            content.AddContent(68, "Project: ");
                            content.AddContent(69, dataset.ProjectId.Value.ToString().Substring(0, 8));
                            content.AddContent(70, "...");
                            content.CloseElement();
                        }
                        content.CloseElement();
                    }
                    content.CloseElement();
                    content.OpenElement(72, "button");
                    content.AddAttribute(73, "class", "tw-text-neutral-500 hover:tw-text-red-400 tw-cursor-pointer tw-p-1");
                    // The lambda captures this iteration's dataset, so each row's button removes
                    // its own row.
                    content.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveDataset(dataset)));
                    content.AddAttribute(75, "aria-label", "Remove dataset " + dataset.DatasetName);
                    content.AddMarkupContent(76, "<i class=\"fas fa-trash-alt tw-text-xs\"></i>");
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
            }

            if (_showAddDatasetForm)
            {
                content.OpenElement(77, "div");
                content.AddAttribute(78, "class", "tw-mt-3 tw-p-3 tw-bg-neutral-900/50 tw-rounded tw-border tw-border-neutral-600 tw-space-y-2");
                content.AddMarkupContent(79, "<div class=\"tw-text-xs tw-font-semibold tw-text-neutral-400 tw-mb-2\">New Target Dataset</div>");
                // While loading, only the heading and the loading line render, with no inputs or
                // buttons.
                if (_isLoadingApiConfig)
                {
                    content.AddMarkupContent(80, "<div class=\"tw-text-xs tw-text-neutral-500 tw-py-2\">Loading API configuration...</div>");
                }
                else
                {
                    content.OpenElement(81, "div");
                    content.AddMarkupContent(82, "<label class=\"tw-block tw-text-neutral-500 tw-text-xs tw-mb-1\" for=\"new-dataset-name\">Dataset Name *</label>");
                    content.OpenElement(83, "input");
                    content.AddAttribute(84, "id", "new-dataset-name");
                    content.AddAttribute(85, "type", "text");
                    content.AddAttribute(86, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-2.5 tw-py-1.5 tw-text-neutral-200 tw-text-xs focus:tw-border-accent focus:tw-outline-none");
                    content.AddAttribute(87, "placeholder", "e.g. MyEventLog");
                    content.AddAttribute(88, "aria-label", "New dataset name");
                    content.AddAttribute(89, "value", BindConverter.FormatValue(_newDatasetName));
                    content.AddAttribute(90, "oninput", EventCallback.Factory.CreateBinder(this, value => _newDatasetName = value, _newDatasetName));
                    content.SetUpdatesAttributeName("value");
                    content.CloseElement();
                    content.CloseElement();

                    // The project select renders only when projects were loaded. With none,
                    // _selectedProject stays null and Add Dataset stays disabled.
                    if (_availableProjects.Length != 0)
                    {
                        content.OpenElement(91, "div");
                        content.AddMarkupContent(92, "<label class=\"tw-block tw-text-neutral-500 tw-text-xs tw-mb-1\" for=\"new-dataset-project\">Target Project *</label>");
                        content.OpenElement(93, "select");
                        content.AddAttribute(94, "id", "new-dataset-project");
                        content.AddAttribute(95, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-2.5 tw-py-1.5 tw-text-neutral-200 tw-text-xs focus:tw-border-accent focus:tw-outline-none tw-appearance-none");
                        content.AddAttribute(96, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnProjectSelected));
                        content.AddAttribute(97, "aria-label", "Target project");
                        foreach (var project in _availableProjects)
                        {
                            content.OpenElement(98, "option");
                            // Each option's value is the project id, which OnProjectSelected
                            // parses back. The selected flag marks whichever project is current.
                            content.AddAttribute(99, "value", project.ProjectId);
                            content.AddAttribute(100, "selected", project.ProjectId == _selectedProject?.ProjectId);
                            content.AddContent(101, project.Name);
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.CloseElement();
                    }

                    // Shows the auto-filled server and tenant when both the base URL and the
                    // tenant id exist; otherwise the amber warning renders instead.
                    if (_autoBaseUrl != null && _autoTenantId.HasValue)
                    {
                        content.OpenElement(102, "div");
                        content.AddAttribute(103, "class", "tw-text-xs tw-text-neutral-600 tw-space-y-0.5 tw-pt-1");
                        content.OpenElement(104, "div");
                        content.AddContent(105, "Server: ");
                        content.AddContent(106, _autoBaseUrl);
                        content.CloseElement();
                        content.OpenElement(108, "div");
                        content.AddContent(109, "Tenant: ");
                        content.AddContent(110, _autoTenantId.Value.ToString().Substring(0, 8));
                        content.AddContent(111, "...");
                        content.CloseElement();
                        content.AddMarkupContent(113, "<div>API Key: configured</div>");
                        content.CloseElement();
                    }
                    else
                    {
                        content.AddMarkupContent(114, "<div class=\"tw-text-xs tw-text-amber-400 tw-py-1\">Could not auto-configure API connection. Check that the tenant exists in the database.</div>");
                    }

                    content.OpenElement(115, "div");
                    content.AddAttribute(116, "class", "tw-flex tw-items-center tw-justify-end tw-gap-2 tw-pt-1");
                    content.OpenElement(117, "button");
                    content.AddAttribute(118, "class", "tw-text-xs tw-text-neutral-400 hover:tw-text-neutral-200 tw-cursor-pointer tw-px-2 tw-py-1");
                    content.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAddDataset));
                    content.AddAttribute(120, "aria-label", "Cancel adding dataset");
                    content.AddContent(121, "Cancel");
                    content.CloseElement();
                    content.OpenElement(123, "button");
                    content.AddAttribute(124, "class", "tw-text-xs tw-bg-accent tw-text-white tw-rounded tw-px-3 tw-py-1 hover:tw-bg-accent/80 tw-cursor-pointer disabled:tw-opacity-50 disabled:tw-cursor-not-allowed");
                    // Disabled unless CanAddDataset holds. This is the only guard on the values
                    // AddDataset does not check itself.
                    content.AddAttribute(125, "disabled", !CanAddDataset());
                    content.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddDataset));
                    content.AddAttribute(127, "aria-label", "Confirm add dataset");
                    content.AddContent(128, "Add Dataset");
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
            }
            content.CloseElement();

            // Advanced
            content.OpenElement(130, "section");
            content.AddMarkupContent(131, "<div class=\"tw-text-xs tw-font-semibold tw-text-neutral-500 tw-uppercase tw-tracking-wider tw-mb-3\">Advanced</div>");
            content.OpenElement(132, "div");
            content.AddMarkupContent(133, "<label class=\"tw-block tw-text-neutral-400 tw-text-xs tw-mb-1\" for=\"edit-python-image\">Python Image</label>");
            content.OpenElement(134, "div");
            content.AddAttribute(135, "class", "tw-flex tw-items-center tw-gap-2");
            content.OpenElement(136, "input");
            content.AddAttribute(137, "id", "edit-python-image");
            content.AddAttribute(138, "type", "text");
            content.AddAttribute(139, "class", "tw-flex-1 tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-2 tw-text-neutral-200 tw-text-sm focus:tw-border-accent focus:tw-outline-none");
            content.AddAttribute(140, "placeholder", "e.g. LOCAL or docker image name");
            content.AddAttribute(141, "aria-label", "Python image");
            content.AddAttribute(142, "value", BindConverter.FormatValue(_pythonImage));
            content.AddAttribute(143, "oninput", EventCallback.Factory.CreateBinder(this, value => _pythonImage = value, _pythonImage));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            // Disabled and showing its loading state while TestPython runs, so a second test can't
            // start over the first.
            content.OpenComponent<MddButton>(145);
            content.AddComponentParameter(146, "Appearance", MddButtonAppearance.Neutral);
            content.AddComponentParameter(147, "OnClick", EventCallback.Factory.Create(this, TestPython));
            content.AddComponentParameter(148, "Disabled", _pythonTesting);
            content.AddComponentParameter(149, "Loading", _pythonTesting);
            content.AddComponentParameter(150, "Title", "Test Python connectivity");
            content.AddAttribute(151, "ChildContent", (RenderFragment)(buttonContent => buttonContent.AddContent(152, "Test Python")));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(154, "<p class=\"tw-text-neutral-600 tw-text-xs tw-mt-1\">Leave empty for default. Use LOCAL for local Python, or a Docker image name.</p>");
            // The result panel appears after the first test and turns green or red from
            // _pythonTestSuccess.
            if (_pythonTestResult != null)
            {
                content.OpenElement(155, "div");
                content.AddAttribute(156, "class", "tw-mt-2 tw-p-2 tw-bg-neutral-950 tw-rounded tw-border tw-border-neutral-700 tw-font-mono tw-text-xs " + (_pythonTestSuccess ? "tw-text-green-400" : "tw-text-red-400"));
                content.AddContent(157, _pythonTestResult);
                content.CloseElement();
            }
            content.CloseElement();
            content.CloseElement();

            // Validation and save errors appear at the bottom of the dialog body, above the footer
            // buttons.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                content.OpenElement(158, "div");
                content.AddAttribute(159, "class", "tw-flex tw-items-start tw-gap-2 tw-p-3 tw-bg-red-900/20 tw-border tw-border-red-700/30 tw-rounded");
                content.AddMarkupContent(160, "<i class=\"fas fa-exclamation-circle tw-text-red-400 tw-text-sm tw-mt-0.5\"></i>");
                content.OpenElement(161, "p");
                content.AddAttribute(162, "class", "tw-text-red-300 tw-text-xs");
                content.AddContent(163, _errorMessage);
                content.CloseElement();
                content.CloseElement();
            }

            if (!string.IsNullOrEmpty(_successMessage))
            {
                content.OpenElement(164, "div");
                content.AddAttribute(165, "class", "tw-flex tw-items-start tw-gap-2 tw-p-3 tw-bg-green-900/20 tw-border tw-border-green-700/30 tw-rounded");
                content.AddMarkupContent(166, "<i class=\"fas fa-check-circle tw-text-green-400 tw-text-sm tw-mt-0.5\"></i>");
                content.OpenElement(167, "p");
                content.AddAttribute(168, "class", "tw-text-green-300 tw-text-xs");
                content.AddContent(169, _successMessage);
                content.CloseElement();
                content.CloseElement();
            }

            content.CloseElement();
        }));
        // The footer Cancel behaves like closing the dialog; Save runs SaveAsync.
        builder.AddAttribute(170, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenComponent<MddButton>(171);
            footer.AddComponentParameter(172, "Appearance", MddButtonAppearance.Neutral);
            footer.AddComponentParameter(173, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
            footer.AddAttribute(174, "ChildContent", (RenderFragment)(buttonContent => buttonContent.AddContent(175, "Cancel")));
            footer.CloseComponent();

            footer.OpenComponent<MddButton>(177);
            footer.AddComponentParameter(178, "Appearance", MddButtonAppearance.Accent);
            footer.AddComponentParameter(179, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
            // Save is disabled for a blank name or while a save is running. SaveAsync still
            // repeats the blank check itself.
            footer.AddComponentParameter(180, "Disabled", string.IsNullOrWhiteSpace(_projectName) || _isSaving);
            footer.AddComponentParameter(181, "Loading", _isSaving);
            footer.AddAttribute(182, "ChildContent", (RenderFragment)(buttonContent => buttonContent.AddContent(183, "Save")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
