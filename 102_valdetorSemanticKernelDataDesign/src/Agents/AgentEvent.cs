namespace valdetor.SemanticKernel.DataDesigner.Agents;

/// <summary>
/// One event of an agent run, streamed to the UI while the model answers.
/// </summary>
public abstract class AgentEvent
{
}

/// <summary>The agent is working; Message says on what.</summary>
public class ThinkingEvent : AgentEvent
{
    public ThinkingEvent(string message) => Message = message;

    public string Message { get; }
}

/// <summary>A piece of the reply text as it streams in.</summary>
public class TextChunkEvent : AgentEvent
{
    public TextChunkEvent(string text) => Text = text;

    public string Text { get; }
}

/// <summary>The run has finished; FullResponse is the whole reply.</summary>
public class ResponseCompleteEvent : AgentEvent
{
    public ResponseCompleteEvent(string fullResponse) => FullResponse = fullResponse;

    public string FullResponse { get; }

    public int TotalIterations { get; init; }

    public int TotalToolCalls { get; init; }
}

/// <summary>The run failed with Message.</summary>
public class ErrorEvent : AgentEvent
{
    public ErrorEvent(string message) => Message = message;

    public string Message { get; }
}
