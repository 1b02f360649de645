/*
 * Adapts single-string and mixed string/array arguments into the two string arrays taken by the
 * one abstract overload, which derived clients implement to send the request. Every convenience
 * overload funnels through the private helper to that method.
 */
using System.Threading.Tasks;

namespace valdetor.Llm.Base;

public abstract class ChatCompletionClientBase
{
    /// <summary>
    /// Derived clients implement this; systemMessages arrives as null when a caller passes a null
    /// system message.
    /// </summary>
    public abstract Task<ChatResponseBase> RequestChatCompletionAsync(string[] systemMessages, string[] userPrompts);

    public virtual async Task<ChatResponseBase> RequestChatCompletionAsync(string systemMessage, string userPrompt)
    {
        // A null system message becomes a null array rather than a one-element array holding null,
        // while userPrompt is wrapped even when it is null.
        if (systemMessage == null)
        {
            return await RequestChatCompletionAsyncInternal(null, new[] { userPrompt });
        }
        return await RequestChatCompletionAsyncInternal(new[] { systemMessage }, new[] { userPrompt });
    }

    public virtual async Task<ChatResponseBase> RequestChatCompletionAsync(string[] systemMessages, string userPrompt)
    {
        if (systemMessages == null)
        {
            return await RequestChatCompletionAsyncInternal(null, new[] { userPrompt });
        }
        return await RequestChatCompletionAsyncInternal(systemMessages, new[] { userPrompt });
    }

    public virtual async Task<ChatResponseBase> RequestChatCompletionAsync(string systemMessage, string[] userPrompts)
    {
        if (systemMessage == null)
        {
            return await RequestChatCompletionAsyncInternal(null, userPrompts);
        }
        return await RequestChatCompletionAsyncInternal(new[] { systemMessage }, userPrompts);
    }

    private Task<ChatResponseBase> RequestChatCompletionAsyncInternal(string[] systemMessages, string[] userPrompts)
    {
        return RequestChatCompletionAsync(systemMessages, userPrompts);
    }
}
