using System.Buffers;
using System.Buffers.Binary;

namespace valdetor.LocalLlm;

/// <summary>
/// Validates GGUF model files to ensure they are valid and supported.
/// </summary>
public static class GgufValidator
{
    // GGUF magic bytes: "GGUF" in ASCII
    private static readonly byte[] GgufMagic = { 0x47, 0x47, 0x55, 0x46 };

    // Supported architectures for our SQL generation use case
    private static readonly HashSet<string> SupportedArchitectures = new(StringComparer.OrdinalIgnoreCase)
    {
        "llama",      // Llama, Llama 2, Llama 3
        "mistral",    // Mistral models
        "phi",        // Phi-2, Phi-3
        "phi2",       // Phi-2 specific
        "phi3",       // Phi-3 specific
        "qwen2",      // Qwen 2.5 series
        "gemma",      // Google Gemma
        "gemma2",     // Google Gemma 2
        "starcoder",  // StarCoder models (great for code/SQL)
        "starcoder2", // StarCoder 2 models
        "mamba",      // Mamba models
        "command-r",  // Cohere Command-R
        "dbrx",       // Databricks DBRX
        "olmo",       // AI2 OLMo
        "deepseek",   // DeepSeek models
        "deepseek2",  // DeepSeek V2/V3
        "falcon",     // Falcon models
        "gpt2",       // GPT-2 derivatives
        "gptneox",    // GPT-NeoX models
        "internlm2",  // InternLM 2
        "orion",      // OrionStar
        "refact"      // Refact models
    };

    /// <summary>
    /// Validates a GGUF file and extracts its metadata.
    /// </summary>
    /// <param name="filePath">Path to the GGUF file.</param>
    /// <returns>Validation result with metadata if valid.</returns>
    public static GgufValidationResult Validate(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return GgufValidationResult.Error("Model file not found.");
        }

        var fileInfo = new FileInfo(filePath);
        // Files under 100 bytes are rejected before opening, so the header reads below never start
        // on an obviously truncated file.
        if (fileInfo.Length < 100) // Minimum GGUF header size
        {
            return GgufValidationResult.Error("File is too small to be a valid GGUF model.");
        }

        try
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var reader = new BinaryReader(stream);

            // Read and validate magic bytes
            byte[] magicBytes = reader.ReadBytes(4);
            // Anything whose first four bytes differ from the magic is rejected before the version
            // or counts are read.
            if (!magicBytes.SequenceEqual(GgufMagic))
            {
                return GgufValidationResult.Error("File is not a valid GGUF model (invalid header).");
            }

            // Read version
            uint version = reader.ReadUInt32();

            // Read tensor and metadata counts
            ulong tensorCount = reader.ReadUInt64();
            ulong metadataKVCount = reader.ReadUInt64();

            // Parse metadata key-value pairs to get architecture and other info
            string? architecture = null;
            string? modelName = null;
            string? quantizationType = null;

            // Only the first 50 metadata pairs are examined. A key stored later leaves its field
            // at the fallback, such as "unknown".
            for (ulong i = 0; i < Math.Min(metadataKVCount, 50); i++)
            {
                var key = ReadGgufString(reader);
                // The type code comes between the key and the value. It decides how many bytes the
                // next read consumes, so it must be read even for skipped keys.
                var valueType = reader.ReadUInt32();

                if (key == "general.architecture")
                {
                    architecture = ReadGgufTypedValue(reader, valueType) as string;
                }
                else if (key == "general.name")
                {
                    modelName = ReadGgufTypedValue(reader, valueType) as string;
                }
                else if (key == "general.file_type")
                {
                    var typeVal = ReadGgufTypedValue(reader, valueType);
                    // Only a UINT32 file type is mapped to a name. Any other value type falls back
                    // to ToString, so an INT32 value of 15 yields "15".
                    quantizationType = typeVal is uint ft ? GetQuantizationName(ft) : typeVal?.ToString();
                }
                else
                {
                    // Skip this value
                    SkipGgufValue(reader, valueType);
                }

                // Early exit if we have everything we need
                if (architecture != null && modelName != null && quantizationType != null)
                    break;
            }

            // A missing architecture counts as unsupported. The set ignores case, so "Llama"
            // matches "llama".
            bool isSupported = architecture != null && SupportedArchitectures.Contains(architecture);

            // IsValid is true whenever the magic matched. IsSupported separately reports whether
            // the architecture is in the set.
            return new GgufValidationResult
            {
                IsValid = true,
                IsSupported = isSupported,
                Architecture = architecture ?? "unknown",
                ModelName = modelName ?? "Unknown Model",
                QuantizationType = quantizationType ?? "unknown",
                Version = version,
                TensorCount = tensorCount,
                FileSizeBytes = fileInfo.Length,
                UnsupportedReason = isSupported ? null : $"Architecture '{architecture}' is not supported. Supported: Qwen 2.5, Llama, Phi, Mistral, Gemma, DeepSeek."
            };
        }
        catch (Exception ex)
        {
            // Read failures, such as hitting end of stream in a short file, come back as an error
            // result rather than an exception.
            return GgufValidationResult.Error($"Could not read model file: {ex.Message}");
        }
    }

    private static string ReadGgufString(BinaryReader reader)
    {
        // A GGUF string is a 64-bit length followed by that many UTF-8 bytes, with no terminator.
        // At most 1024 of those bytes are kept here; the remainder is skipped.
        ulong length = reader.ReadUInt64();
        byte[] bytes = reader.ReadBytes((int)Math.Min(length, 1024)); // Safety limit
        if (length > (ulong)bytes.Length)
        {
            reader.BaseStream.Seek((long)(length - (ulong)bytes.Length), SeekOrigin.Current);
        }
        return System.Text.Encoding.UTF8.GetString(bytes);
    }

    private static object? ReadGgufTypedValue(BinaryReader reader, uint valueType)
    {
        // BinaryReader always reads little-endian. The switch returns the decoded value so the
        // same routine serves both reading and skipping.
        return valueType switch
        {
            0 => reader.ReadByte(),    // UINT8
            1 => reader.ReadSByte(),   // INT8
            2 => reader.ReadUInt16(),  // UINT16
            3 => reader.ReadInt16(),   // INT16
            4 => reader.ReadUInt32(),  // UINT32
            5 => reader.ReadInt32(),   // INT32
            6 => reader.ReadSingle(),  // FLOAT32
            7 => reader.ReadBoolean(), // BOOL
            8 => ReadGgufString(reader), // STRING
            10 => reader.ReadUInt64(), // UINT64
            11 => reader.ReadInt64(),  // INT64
            12 => reader.ReadDouble(), // FLOAT64
            9 => SkipGgufArray(reader), // ARRAY - skip complex arrays
            _ => SkipUnknownType(reader) // Unknown - try to skip gracefully
        };
    }

    private static void SkipGgufValue(BinaryReader reader, uint valueType)
    {
        ReadGgufTypedValue(reader, valueType);
    }

    /// <summary>
    /// Array layout is a 32-bit element type, a 64-bit count, then the elements. Nested arrays
    /// recurse through ReadGgufTypedValue. Returns null so it fits the switch's value type.
    /// </summary>
    private static object? SkipGgufArray(BinaryReader reader)
    {
        uint elementType = reader.ReadUInt32();
        ulong count = reader.ReadUInt64();

        for (ulong i = 0; i < count; i++)
        {
            ReadGgufTypedValue(reader, elementType);
        }
        return null;
    }

    private static object? SkipUnknownType(BinaryReader reader)
    {
        // For unknown types, we can't reliably skip
        return null;
    }

    /// <summary>
    /// Unlisted codes become "Type N", so 30 gives "Type 30".
    /// </summary>
    private static string GetQuantizationName(uint fileType)
    {
        // These are the most common GGML file types
        return fileType switch
        {
            0 => "F32",
            1 => "F16",
            2 => "Q4_0",
            3 => "Q4_1",
            7 => "Q8_0",
            8 => "Q5_0",
            9 => "Q5_1",
            10 => "Q2_K",
            11 => "Q3_K_S",
            12 => "Q3_K_M",
            13 => "Q3_K_L",
            14 => "Q4_K_S",
            15 => "Q4_K_M",
            16 => "Q5_K_S",
            17 => "Q5_K_M",
            18 => "Q6_K",
            19 => "IQ2_XXS",
            20 => "IQ2_XS",
            _ => $"Type {fileType}"
        };
    }
}

/// <summary>
/// Result of GGUF file validation.
/// </summary>
public class GgufValidationResult
{
    /// <summary>
    /// Whether the file is a valid GGUF file.
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Whether the model architecture is supported for SQL generation.
    /// </summary>
    public bool IsSupported { get; init; }

    /// <summary>
    /// The model architecture (e.g., "llama", "phi", "mistral").
    /// </summary>
    public string Architecture { get; init; } = string.Empty;

    /// <summary>
    /// The model name from GGUF metadata (may be empty).
    /// </summary>
    public string ModelName { get; init; } = string.Empty;

    /// <summary>
    /// The quantization type (e.g., "Q4_K_M", "Q8_0", "F16").
    /// </summary>
    public string QuantizationType { get; init; } = string.Empty;

    /// <summary>
    /// GGUF format version.
    /// </summary>
    public uint Version { get; init; }

    /// <summary>
    /// Number of tensors in the model.
    /// </summary>
    public ulong TensorCount { get; init; }

    /// <summary>
    /// File size in bytes.
    /// </summary>
    public long FileSizeBytes { get; init; }

    /// <summary>
    /// Error message if validation failed.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Reason why the architecture is not supported.
    /// </summary>
    public string? UnsupportedReason { get; init; }

    /// <summary>
    /// Formatted file size (e.g., "1.8 GB").
    /// </summary>
    public string FileSizeFormatted
    {
        get
        {
            // Uses binary units. 1,610,612,736 bytes gives "1.5 GB", and 524,288,000 bytes is
            // below 1 GB so it gives "500 MB".
            double gb = FileSizeBytes / (1024.0 * 1024.0 * 1024.0);
            if (gb >= 1.0) return $"{gb:F1} GB";
            double mb = FileSizeBytes / (1024.0 * 1024.0);
            return $"{mb:F0} MB";
        }
    }

    /// <summary>
    /// Besides the flags and message, the other fields keep their defaults: empty strings and zero
    /// counts.
    /// </summary>
    public static GgufValidationResult Error(string message) => new()
    {
        IsValid = false,
        IsSupported = false,
        ErrorMessage = message
    };
}
