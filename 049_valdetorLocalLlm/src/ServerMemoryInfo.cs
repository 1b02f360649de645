namespace valdetor.LocalLlm;

/// <summary>
/// Reads the server's physical memory (or the container's limit) as the runtime sees it.
/// </summary>
public static class ServerMemoryInfo
{
    public static MemoryStats GetMemoryStats()
    {
        var info = GC.GetGCMemoryInfo();
        var total = info.TotalAvailableMemoryBytes;
        return new MemoryStats
        {
            TotalPhysicalBytes = total,
            AvailableBytes = Math.Max(0, total - info.MemoryLoadBytes)
        };
    }
}
