namespace valdetor.Studio.Shared.Services;

/// <summary>An uploaded or stored file: its name, its extension and its length in bytes.</summary>
public record FileDescritption(string FileName, string Extension, long Length);
