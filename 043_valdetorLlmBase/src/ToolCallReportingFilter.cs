using Microsoft.SemanticKernel;

namespace valdetor.Llm.Base;

/// <summary>
/// Reports every tool call of a kernel as it runs: first its name and the call with its arguments
/// (each cut to 100 characters), then the full result text ("(no result)" when there is none).
/// The agents and orchestrators log and collect these through their own callbacks.
/// </summary>
public sealed class ToolCallReportingFilter : IFunctionInvocationFilter
{
    private readonly Action<string, string> _onCall;
    private readonly Action<string> _onResult;

    public ToolCallReportingFilter(Action<string, string> onCall, Action<string> onResult)
    {
        _onCall = onCall;
        _onResult = onResult;
    }

    public async Task OnFunctionInvocationAsync(FunctionInvocationContext context, Func<FunctionInvocationContext, Task> next)
    {
        var name = $"{context.Function.PluginName}.{context.Function.Name}";
        var args = string.Join(", ", context.Arguments.Select(a => $"{a.Key}={Truncate(a.Value?.ToString(), 100)}"));
        _onCall(name, $"{name}({args})");
        await next(context);
        _onResult(context.Result?.GetValue<object>()?.ToString() ?? "(no result)");
    }

    /// <summary>The text cut to maxLength characters with "..." after it; null gives an empty text.</summary>
    public static string Truncate(string? text, int maxLength)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            return text ?? string.Empty;
        return text[..maxLength] + "...";
    }
}
