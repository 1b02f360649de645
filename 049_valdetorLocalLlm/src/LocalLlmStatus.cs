namespace valdetor.LocalLlm;

/// <summary>
/// State of the local model: whether its file is there, whether it is loaded, and with what context size.
/// </summary>
public class LocalLlmStatus
{
    public bool IsModelAvailable { get; set; }

    public bool IsModelLoaded { get; set; }

    public string ModelFileName { get; set; } = string.Empty;

    public uint ContextSize { get; set; }
}
