using System.Runtime.CompilerServices;
using System.Text;
using LLama;
using InferenceParams = LLama.Common.InferenceParams;
using ModelParams = LLama.Common.ModelParams;
using LLama.Sampling;
using Microsoft.Extensions.Logging;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;

namespace valdetor.LocalLlm;

/// <summary>
/// Chat completion over the local GGUF model (LLamaSharp, in process, no network). LoadModel reads the model
/// file named by the configuration; each request formats the chat history with the model's own chat template
/// and generates the reply from it.
/// </summary>
public class LocalLlmService : IChatCompletionService, IDisposable
{
    private const int MaxReplyTokens = 2048;

    private readonly LocalLlmConfig _config;
    private readonly ILogger<LocalLlmService> _logger;
    private readonly object _gate = new();
    private LLamaWeights? _weights;
    private ModelParams? _parameters;
    private bool _disposed;

    public LocalLlmService(LocalLlmConfig config, ILogger<LocalLlmService> logger)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public IReadOnlyDictionary<string, object?> Attributes { get; } = new Dictionary<string, object?>();

    /// <summary>
    /// Loads the model file into memory; a second call while loaded does nothing.
    /// </summary>
    public void LoadModel()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (!_config.IsModelAvailable)
            throw new FileNotFoundException("Local model file not found.", _config.ModelFilePath);

        lock (_gate)
        {
            if (_weights != null)
                return;
            var parameters = new ModelParams(_config.ModelFilePath)
            {
                ContextSize = _config.ContextSize,
                GpuLayerCount = _config.GpuLayerCount,
                Threads = (int)_config.ThreadCount
            };
            _logger.LogInformation("Loading local model {File} (context {ContextSize})", _config.ModelFileName, _config.ContextSize);
            _weights = LLamaWeights.LoadFromFile(parameters);
            _parameters = parameters;
        }
    }

    /// <summary>
    /// Releases the model's memory; the service can load it again.
    /// </summary>
    public void UnloadModel()
    {
        lock (_gate)
        {
            _weights?.Dispose();
            _weights = null;
            _parameters = null;
        }
    }

    public LocalLlmStatus GetStatus() => new()
    {
        IsModelAvailable = _config.IsModelAvailable,
        IsModelLoaded = _weights != null,
        ModelFileName = _config.ModelFileName,
        ContextSize = _config.ContextSize
    };

    public async Task<IReadOnlyList<ChatMessageContent>> GetChatMessageContentsAsync(ChatHistory chatHistory, PromptExecutionSettings? executionSettings = null, Kernel? kernel = null, CancellationToken cancellationToken = default)
    {
        var reply = new StringBuilder();
        await foreach (var chunk in GetStreamingChatMessageContentsAsync(chatHistory, executionSettings, kernel, cancellationToken))
            reply.Append(chunk.Content);
        return new[] { new ChatMessageContent(AuthorRole.Assistant, reply.ToString()) };
    }

    public async IAsyncEnumerable<StreamingChatMessageContent> GetStreamingChatMessageContentsAsync(ChatHistory chatHistory, PromptExecutionSettings? executionSettings = null, Kernel? kernel = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(chatHistory);
        var (weights, parameters) = Loaded();

        var template = new LLamaTemplate(weights) { AddAssistant = true };
        foreach (var message in chatHistory.Where(m => !string.IsNullOrEmpty(m.Content)))
            template.Add(message.Role.Label, message.Content!);
        var prompt = Encoding.UTF8.GetString(template.Apply());

        var executor = new StatelessExecutor(weights, parameters);
        var inference = new InferenceParams
        {
            MaxTokens = MaxReplyTokens,
            SamplingPipeline = new DefaultSamplingPipeline { Temperature = Temperature(executionSettings) }
        };

        await foreach (var text in executor.InferAsync(prompt, inference, cancellationToken))
            yield return new StreamingChatMessageContent(AuthorRole.Assistant, text);
    }

    private (LLamaWeights, ModelParams) Loaded()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        lock (_gate)
        {
            if (_weights == null || _parameters == null)
                throw new InvalidOperationException("The local model is not loaded. Call LoadModel first.");
            return (_weights, _parameters);
        }
    }

    private static float Temperature(PromptExecutionSettings? settings)
    {
        if (settings?.ExtensionData != null && settings.ExtensionData.TryGetValue("temperature", out var value)
            && value != null && float.TryParse(value.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var t))
            return t;
        return 0.2f;
    }

    public void Dispose()
    {
        if (_disposed) return;
        UnloadModel();
        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
