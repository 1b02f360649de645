using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.IO.Binary;

namespace valdetor.Engine.Parquet;

/// <summary>
/// Engine surface for converting valdetor log files to Parquet — optionally
/// encrypted as a .mzp envelope.
/// </summary>
public static class ValdetorParquetConverter
{
    /// <summary>
    /// Convert a single log file to a Parquet output. The input is loaded
    /// through BinaryHelper. When <paramref name="key"/> is non-null the
    /// output is wrapped in the encrypted .mzp envelope; otherwise it's
    /// plain Parquet.
    /// </summary>
    public static async Task ConvertFileAsync(
        string mzzPath,
        string parquetPath,
        byte[]? key = null,
        ValdetorEnrichment? enrichment = null)
    {
        ArgumentNullException.ThrowIfNull(mzzPath);
        ArgumentNullException.ThrowIfNull(parquetPath);

        if (!File.Exists(mzzPath))
        {
            throw new FileNotFoundException($"Input file not found: {mzzPath}", mzzPath);
        }

        SuperLog superLog = BinaryHelper.LoadFromCompressedFile(mzzPath);
        if (key is null)
        {
            await ValdetorParquetWriter.WriteAsync(superLog, parquetPath, enrichment);
        }
        else
        {
            await ValdetorParquetWriter.WriteEncryptedAsync(superLog, parquetPath, key, enrichment);
        }
    }

    /// <summary>
    /// Convert every file under <paramref name="inputDir"/> whose extension
    /// is in <see cref="LegacyExtensions"/>, optionally recursing into
    /// subdirectories. Output files get the <c>.mzp</c> extension (when
    /// encrypted) or <c>.parquet</c> (when not), written next to the input
    /// or mirrored under <paramref name="outputDir"/>. <paramref name="key"/>
    /// (when non-null) opts into encrypted output. <paramref name="log"/> is
    /// the per-file progress callback; null disables logging. Returns the
    /// number of files converted.
    /// </summary>
    public static async Task<int> ConvertDirectoryAsync(
        string inputDir,
        string? outputDir,
        bool recursive,
        byte[]? key = null,
        IProgress<string>? log = null)
    {
        ArgumentNullException.ThrowIfNull(inputDir);
        if (!Directory.Exists(inputDir))
        {
            throw new DirectoryNotFoundException($"Input directory not found: {inputDir}");
        }

        // Recursion is the caller's choice; with TopDirectoryOnly, nested folders are ignored even
        // when outputDir is set.
        SearchOption searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        var inputs = new List<string>();
        foreach (string ext in LegacyExtensions)
        {
            inputs.AddRange(Directory.EnumerateFiles(inputDir, "*" + ext, searchOption));
        }
        // Each extension is enumerated separately, so results are sorted to give a stable,
        // case-insensitive processing and log order across both extensions.
        inputs.Sort(StringComparer.OrdinalIgnoreCase);

        // The key alone picks the extension, so every output in one run is either all plain
        // Parquet or all .mzp envelopes.
        string outputExt = key is null ? ".parquet" : ".mzp";
        int converted = 0;
        foreach (string inputPath in inputs)
        {
            // Inputs sharing a stem but differing in extension, such as a.mzz and a.mz6, resolve
            // to the same output path, and the later one in sorted order overwrites the earlier.
            string outputPath = ResolveOutputPath(inputPath, inputDir, outputDir, outputExt);
            // Created before the try, so a failure to create the directory aborts the whole run
            // rather than being logged as one failed file.
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
            try
            {
                // Enrichment is never passed in directory mode; only ConvertFileAsync callers can
                // supply it.
                await ConvertFileAsync(inputPath, outputPath, key, enrichment: null);
                log?.Report($"OK   {inputPath} -> {outputPath}");
                converted++;
            }
            catch (Exception ex)
            {
                // Per-file failures are swallowed so one bad file does not stop the batch; the
                // return value counts only successes.
                log?.Report($"FAIL {inputPath}: {ex.GetType().Name}: {ex.Message}");
            }
        }
        return converted;
    }

    private static string ResolveOutputPath(string inputPath, string inputDir, string? outputDir, string outputExt)
    {
        string stem = Path.GetFileNameWithoutExtension(inputPath);
        if (outputDir is null)
        {
            // Write next to input with new extension.
            return Path.Combine(Path.GetDirectoryName(inputPath)!, stem + outputExt);
        }
        // Mirror the relative subdirectory under outputDir.
        string relativeDir = Path.GetRelativePath(inputDir, Path.GetDirectoryName(inputPath)!);
        // Files directly under inputDir give a relative path of ".", which Combine keeps, so they
        // land in outputDir itself.
        return Path.Combine(outputDir, relativeDir, stem + outputExt);
    }

    /// <summary>
    /// Input extensions picked up by directory conversion. <c>.mzp</c>
    /// inputs are intentionally not in this list — an already-encrypted
    /// file is not transcoded as if it were a plaintext source.
    /// </summary>
    public static readonly string[] LegacyExtensions = [".mzz", ".mz6"];
}
