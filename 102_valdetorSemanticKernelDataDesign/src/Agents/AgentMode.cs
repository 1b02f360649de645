namespace valdetor.SemanticKernel.DataDesigner.Agents;

/// <summary>
/// What the data-designer agent is set up for: building an ETL project, building an event log,
/// or answering questions about a connected database.
/// </summary>
public enum AgentMode
{
    ETL,
    EventLog,
    Database
}

/// <summary>
/// The ETL agent first writes an implementation plan, then carries it out.
/// </summary>
public enum AgentPhase
{
    Planning,
    Executing
}
