namespace valdetor.LocalLlm;

/// <summary>
/// Configuration for the local LLM provider.
/// </summary>
public class LocalLlmConfig
{
    /// <summary>
    /// Directory where model files are stored.
    /// </summary>
    public string ModelDirectory { get; set; } = string.Empty;

    /// <summary>
    /// Name of the GGUF model file.
    /// </summary>
    public string ModelFileName { get; set; } = "local-sql-model.gguf";

    /// <summary>
    /// Number of layers to offload to GPU (0 = CPU only).
    /// </summary>
    public int GpuLayerCount { get; set; } = 0;

    /// <summary>
    /// Context size for the model.
    /// </summary>
    public uint ContextSize { get; set; } = 4096;

    /// <summary>
    /// Number of threads for inference.
    /// </summary>
    public uint ThreadCount { get; set; } = (uint)Math.Max(1, Environment.ProcessorCount / 2);

    /// <summary>
    /// Full path to the model file.
    /// </summary>
    public string ModelFilePath => Path.Combine(ModelDirectory, ModelFileName);

    /// <summary>
    /// Whether the configuration is valid.
    /// </summary>
    public bool IsConfigured => !string.IsNullOrEmpty(ModelDirectory);

    /// <summary>
    /// Whether the model file exists.
    /// </summary>
    public bool IsModelAvailable => IsConfigured && File.Exists(ModelFilePath);
}
