using valdetor.DataDesigner.Common;
using valdetor.Engine.Transform.Connectors;

namespace valdetor.SemanticKernel.DataDesigner.Context;

/// <summary>
/// What the data-designer plugins see of the open project: its helper, the live database
/// connector, and a way to tell the UI that a project file was written.
/// </summary>
public interface IDataDesignerContext
{
    /// <summary>Null while no project is open.</summary>
    ProjectHelper? ProjectHelper { get; }

    /// <summary>Null while no database is connected.</summary>
    ValdetorTransformConnectorBase? Connector { get; }

    bool HasDatabaseConnection { get; }

    string? ProjectName { get; }

    void NotifyFileChanged(string filePath);

    string GetContextSummary();
}
