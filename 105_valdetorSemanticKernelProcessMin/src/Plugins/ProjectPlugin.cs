/*
 * Lets the assistant list a tenant's projects and load one project's dataset into the shared
 * analysis context. Listing and loading each open a new ValdetorDatabase and query projects for
 * the tenant given at construction. Loading picks a project by name, then picks a dataset, fetches
 * its log through the injected delegate, and only then calls Initialize on the context.
 * GetCurrentProject reads only that context, so it reports a dataset only after something has
 * initialized it.
 */
using System.ComponentModel;
using Microsoft.SemanticKernel;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin for project discovery and management within a tenant.
/// </summary>
public class ProjectPlugin
{
    private readonly IProcessMiningContext _context;
    private readonly System.Guid _tenantId;
    /// <summary>
    /// Supplied by the host: given a dataset id, it returns the loaded log, and a null result is
    /// reported to the user as a failed load.
    /// </summary>
    private readonly System.Func<System.Guid, System.Threading.Tasks.Task<SuperLog>> _loadDatasetAsync;

    public ProjectPlugin(
        IProcessMiningContext context,
        System.Guid tenantId,
        System.Func<System.Guid, System.Threading.Tasks.Task<SuperLog>> loadDatasetAsync)
    {
        _context = context;
        _tenantId = tenantId;
        _loadDatasetAsync = loadDatasetAsync;
    }

    [KernelFunction("list_projects")]
    [Description("List all available projects in the tenant. Call this when the user asks about their projects, what data is available, or wants to see what they can analyze.")]
    public string ListProjects()
    {
        // A new database object is created per call and disposed by the using declaration when the
        // method returns.
        using var database = new ValdetorDatabase();
        var projects = database.Projects.GetTenantProjects(_tenantId);

        // A null result and an empty array produce the same message.
        if (projects == null || projects.Length == 0)
        {
            return "No projects found in this tenant.";
        }

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"Found {projects.Length} projects:");
        sb.AppendLine();

        foreach (var p in projects)
        {
            sb.AppendLine($"- {p.Name}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Fallback order is exact name match, then substring match, then the latest enriched dataset,
    /// else the first of all datasets. Each failure returns a message string instead of throwing,
    /// and the context changes only after a log has loaded.
    /// </summary>
    [KernelFunction("load_project")]
    [Description("Load a project's dataset for analysis. Call this when the user wants to analyze a specific project, work with a project's data, or switch to a different project. After loading, data analysis tools become available.")]
    public async System.Threading.Tasks.Task<string> LoadProjectAsync(
        [Description("The name of the project to load")]
        string projectName)
    {
        if (string.IsNullOrWhiteSpace(projectName))
        {
            return "Please specify a project name. Use list_projects to see available projects.";
        }

        using var database = new ValdetorDatabase();

        // Find the project by name
        var projects = database.Projects.GetTenantProjects(_tenantId);
        // Case-insensitive exact comparison against the trimmed name; a null project array leaves
        // project null, so the not-found message lists "none".
        var project = projects?.FirstOrDefault(p =>
            p.Name.Equals(projectName.Trim(), System.StringComparison.OrdinalIgnoreCase));

        // The substring fallback takes the first project whose name contains the input; for
        // example "sales" matches "Q1 Sales" when no project is named exactly "sales".
        if (project == null)
        {
            // Try partial match
            project = projects?.FirstOrDefault(p =>
                p.Name.Contains(projectName.Trim(), System.StringComparison.OrdinalIgnoreCase));
        }

        if (project == null)
        {
            var available = projects != null ? string.Join(", ", projects.Select(p => p.Name)) : "none";
            return $"Project '{projectName}' not found. Available projects: {available}";
        }

        // Get the latest dataset
        var dataset = database.Datasets.GetLatestEnrichedDataset(project.ProjectId);
        // Without an enriched dataset, the first dataset returned for the project is used.
        if (dataset == null)
        {
            // Try to get any dataset
            var datasets = database.Datasets.GetAllDatasetsForProject(project.ProjectId);
            dataset = datasets?.FirstOrDefault();
        }

        if (dataset == null)
        {
            return $"Project '{project.Name}' has no datasets. Upload data in cyraNex first.";
        }

        // Load the dataset
        var superLog = await _loadDatasetAsync(dataset.DatasetId);

        if (superLog == null)
        {
            return $"Failed to load dataset '{dataset.DatasetName}'. The data may not be available.";
        }

        // Initialize the context with the loaded dataset
        _context.Initialize(superLog, dataset.DatasetName);

        // Counts come from the loaded log itself, a missing table counts as zero, and N0 formats
        // them with thousands separators.
        var caseCount = superLog.CaseTable?.RowCount ?? 0;
        var eventCount = superLog.EventTable?.RowCount ?? 0;

        return $"Loaded project '{project.Name}' with dataset '{dataset.DatasetName}'. " +
               $"Cases: {caseCount:N0}, Events: {eventCount:N0}. " +
               $"You can now analyze this data using the available tools.";
    }

    [KernelFunction("get_current_project")]
    [Description("Check which project and dataset is currently loaded for analysis.")]
    public string GetCurrentProject()
    {
        // Reads only the context, so the answer reflects whatever was last initialized, not a
        // fresh database query.
        if (!_context.IsLogLoaded)
        {
            return "No project is currently loaded. Use list_projects to see available projects, then load_project to load one.";
        }

        return $"Currently loaded: '{_context.DatasetName}' with {_context.CaseCount:N0} cases and {_context.EventCount:N0} events.";
    }
}
