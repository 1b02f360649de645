namespace valdetor.LocalLlm;

/// <summary>
/// Physical memory of the server, to tell whether a local model can be loaded.
/// </summary>
public class MemoryStats
{
    /// <summary>
    /// Free memory a local model needs to load (the ~8 GB the setup page names).
    /// </summary>
    public const long RequiredBytesForModel = 8L * 1024 * 1024 * 1024;

    private const double BytesPerGb = 1024d * 1024 * 1024;

    public long TotalPhysicalBytes { get; set; }

    public long AvailableBytes { get; set; }

    public double TotalPhysicalGb => TotalPhysicalBytes / BytesPerGb;

    public double AvailableGb => AvailableBytes / BytesPerGb;

    public bool HasEnoughForModel => AvailableBytes >= RequiredBytesForModel;
}
