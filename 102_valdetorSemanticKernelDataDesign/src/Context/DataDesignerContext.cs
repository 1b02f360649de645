using System.Text;
using valdetor.DataDesigner.Common;
using valdetor.Engine.Transform.Connectors;

namespace valdetor.SemanticKernel.DataDesigner.Context;

/// <summary>
/// The live context of one agent panel: the open project, its data source and connector. The
/// context owns the connector it is given and disposes it when replaced or disposed.
/// </summary>
public class DataDesignerContext : IDataDesignerContext, IDisposable
{
    public ProjectHelper? ProjectHelper { get; private set; }

    public ValdetorTransformConnectorBase? Connector { get; private set; }

    public string? DataSourceName { get; private set; }

    public string? PlanPath { get; private set; }

    public bool HasDatabaseConnection => Connector != null;

    public string? ProjectName => ProjectHelper?.GetTransformProject()?.ProjectName
        ?? (ProjectHelper != null ? ProjectHelper.ProjectDirectoryInfo.Name : null);

    /// <summary>Raised with the full path of a file an agent tool wrote.</summary>
    public event Action<string>? FileChanged;

    /// <summary>Raised with the data source name and whether a connector is now set.</summary>
    public event Action<string, bool>? ConnectorChanged;

    public void Initialize(string projectDirectoryPath, ValdetorTransformConnectorBase? connector, string? dataSourceName)
    {
        ProjectHelper = new ProjectHelper(projectDirectoryPath);
        Connector = connector;
        DataSourceName = dataSourceName;
    }

    public void SetConnector(ValdetorTransformConnectorBase? connector, string dataSourceName)
    {
        if (!ReferenceEquals(Connector, connector))
            Connector?.Dispose();
        Connector = connector;
        DataSourceName = dataSourceName;
        ConnectorChanged?.Invoke(dataSourceName, connector != null);
    }

    public void SetPlanPath(string? planPath)
    {
        PlanPath = planPath;
    }

    public void NotifyFileChanged(string filePath)
    {
        FileChanged?.Invoke(filePath);
    }

    public string GetContextSummary()
    {
        var sb = new StringBuilder();
        if (ProjectHelper == null)
        {
            sb.AppendLine("No project is open.");
        }
        else
        {
            sb.AppendLine($"Project: {ProjectName}");
            sb.AppendLine($"Project directory: {ProjectHelper.CurrentProjectDirectoryPath}");
        }
        sb.AppendLine($"Data source: {DataSourceName ?? "(none)"}");
        sb.AppendLine($"Database connection: {(HasDatabaseConnection ? "Connected" : "Not connected")}");
        if (!string.IsNullOrEmpty(PlanPath))
            sb.AppendLine($"Implementation plan: {PlanPath}");
        return sb.ToString();
    }

    public void Dispose()
    {
        Connector?.Dispose();
        Connector = null;
        GC.SuppressFinalize(this);
    }
}
