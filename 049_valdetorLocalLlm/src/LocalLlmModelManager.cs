using Microsoft.Extensions.Logging;

namespace valdetor.LocalLlm;

/// <summary>
/// Manages the local model file for downloading, importing, and deleting.
/// </summary>
public class LocalLlmModelManager
{
    private readonly LocalLlmConfig _config;
    private readonly ILogger<LocalLlmModelManager> _logger;

    public LocalLlmModelManager(
        LocalLlmConfig config,
        ILogger<LocalLlmModelManager> logger)
    {
        ArgumentNullException.ThrowIfNull(config);
        ArgumentNullException.ThrowIfNull(logger);

        _config = config;
        _logger = logger;
    }

    /// <summary>
    /// Imports a GGUF model file from a stream.
    /// Supports resume: if a partial file exists, skips bytes already written and continues.
    /// If the import fails (e.g., timeout), the next attempt resumes where it left off.
    /// </summary>
    public async Task ImportFromGgufAsync(Stream ggufStream, long totalSize,
        Action<double>? onProgress = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(ggufStream);

        EnsureModelDirectoryExists();

        var targetPath = _config.ModelFilePath;
        // Data goes to a ".import" sibling file, so the model path only ever receives a file once
        // the copy reached totalSize.
        var tempPath = targetPath + ".import";

        long bytesWritten = 0;
        FileMode fileMode = FileMode.Create;
        // Bytes read from the stream to compare with a partial file; they start the new copy
        // when that file is not resumed.
        byte[] head = Array.Empty<byte>();

        // Resume: if a partial import exists, skip the bytes already written
        if (File.Exists(tempPath))
        {
            var existingSize = new FileInfo(tempPath).Length;
            // Resume only applies to a non-empty partial file shorter than totalSize. Otherwise
            // FileMode.Create truncates it and the copy restarts from zero.
            var resume = existingSize > 0 && existingSize < totalSize;
            // A partial file that does not begin with the stream's first bytes belongs to another
            // model, so it is not resumed.
            if (resume)
            {
                head = new byte[(int)Math.Min(existingSize, 81920)];
                head = head[..await ggufStream.ReadAtLeastAsync(head, head.Length, false, ct)];
                var onDisk = new byte[head.Length];
                await using (var partial = File.OpenRead(tempPath))
                {
                    await partial.ReadExactlyAsync(onDisk, ct);
                }
                resume = head.AsSpan().SequenceEqual(onDisk);
            }
            if (resume)
            {
                // Skip bytes already written from the incoming stream
                bytesWritten = existingSize;
                fileMode = FileMode.Append;

                // The source is moved past the bytes already on disk, so a 2 GB partial file
                // continues from source offset 2 GB.
                if (ggufStream.CanSeek)
                {
                    ggufStream.Seek(existingSize, SeekOrigin.Begin);
                }
                else
                {
                    // Can't seek: read and discard the bytes we already have
                    var skipBuffer = new byte[81920];
                    long skipped = head.Length;
                    while (skipped < existingSize)
                    {
                        var toSkip = (int)Math.Min(skipBuffer.Length, existingSize - skipped);
                        var count = await ggufStream.ReadAsync(skipBuffer.AsMemory(0, toSkip), ct);
                        // A source that ends during the skip stops the loop. The copy loop then
                        // reads nothing and the import stays incomplete.
                        if (count == 0) break;
                        skipped += count;
                    }
                }

                // totalSize is positive here because existingSize is greater than 0 and less than
                // totalSize.
                _logger.LogInformation("Resuming import from {Percent:P0}", (double)bytesWritten / totalSize);
                onProgress?.Invoke((double)bytesWritten / totalSize);
                head = Array.Empty<byte>();
            }
        }

        await using var fileStream = new FileStream(tempPath, fileMode, FileAccess.Write, FileShare.None, 81920);
        await fileStream.WriteAsync(head, ct);
        bytesWritten += head.Length;

        var buffer = new byte[81920];
        int bytesRead;
        while ((bytesRead = await ggufStream.ReadAsync(buffer, ct)) > 0)
        {
            await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
            bytesWritten += bytesRead;

            // This guard avoids dividing by zero when the total size is reported as 0.
            if (totalSize > 0)
            {
                onProgress?.Invoke((double)bytesWritten / totalSize);
            }
        }

        // Verify we got the complete file before moving
        if (bytesWritten >= totalSize)
        {
            // The temp file is opened with FileShare.None, so it must be closed before File.Move.
            // The later using disposal then has nothing left to release.
            await fileStream.DisposeAsync();
            // Overwrite replaces any model already at the target path.
            File.Move(tempPath, targetPath, overwrite: true);
            _logger.LogInformation("Model file imported successfully ({Size:F1} GB)", bytesWritten / (1024.0 * 1024.0 * 1024.0));
        }
        else
        {
            // Keep the partial file for resume on next attempt
            _logger.LogWarning("Import incomplete: {Written:F1} GB of {Total:F1} GB. Temp file kept for resume.",
                bytesWritten / (1024.0 * 1024.0 * 1024.0), totalSize / (1024.0 * 1024.0 * 1024.0));
        }
    }

    /// <summary>
    /// Deletes the current model file.
    /// </summary>
    public void DeleteModel()
    {
        var filePath = _config.ModelFilePath;
        if (File.Exists(filePath))
        {
            // Only the final model file is removed. A leftover ".import" file stays on disk and is
            // resumed by the next import of the same file.
            File.Delete(filePath);
            _logger.LogInformation("Model file deleted");
        }
    }

    /// <summary>
    /// Gets information about the current model file.
    /// </summary>
    public ModelFileInfo? GetModelFileInfo()
    {
        var filePath = _config.ModelFilePath;
        if (!_config.IsConfigured || !File.Exists(filePath))
        {
            return null;
        }

        var fileInfo = new FileInfo(filePath);
        return new ModelFileInfo
        {
            FileName = fileInfo.Name,
            FileSizeBytes = fileInfo.Length,
            LastModified = fileInfo.LastWriteTimeUtc
        };
    }

    private void EnsureModelDirectoryExists()
    {
        if (!Directory.Exists(_config.ModelDirectory))
        {
            Directory.CreateDirectory(_config.ModelDirectory);
        }
    }
}

/// <summary>
/// Information about the installed model file.
/// </summary>
public class ModelFileInfo
{
    public required string FileName { get; init; }
    public required long FileSizeBytes { get; init; }
    public required DateTime LastModified { get; init; }

    public string FileSizeFormatted
    {
        get
        {
            double gb = FileSizeBytes / (1024.0 * 1024.0 * 1024.0);
            if (gb >= 1.0)
                return $"{gb:F1} GB";
            double mb = FileSizeBytes / (1024.0 * 1024.0);
            return $"{mb:F0} MB";
        }
    }
}
