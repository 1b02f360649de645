using System.Security.Cryptography;

namespace valdetor.Engine.Parquet;

/// <summary>
/// Wire-format helpers for the .mzp encrypted Parquet envelope.
/// </summary>
public static class ValdetorParquetEnvelope
{
    /// <summary>Four magic bytes at the start of every .mzp file.</summary>
    public static readonly byte[] Magic = "MZP1"u8.ToArray();

    /// <summary>AES-256 key size in bytes.</summary>
    public const int KeySize = 32;

    /// <summary>AES-GCM nonce size in bytes — the .NET AesGcm default.</summary>
    public const int IvSize = 12;

    /// <summary>AES-GCM authentication tag size in bytes — the .NET AesGcm default.</summary>
    public const int TagSize = 16;

    /// <summary>
    /// Total size of the in-file header preamble (Magic + Version + IV + Tag).
    /// After this offset the ciphertext immediately starts.
    /// </summary>
    public const int HeaderSize = 4 + 4 + IvSize + TagSize; // 36

    /// <summary>True if the supplied buffer's first four bytes are the Magic marker.</summary>
    public static bool IsValdetorEnvelope(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length < Magic.Length) return false;
        for (int i = 0; i < Magic.Length; i++)
        {
            if (bytes[i] != Magic[i]) return false;
        }
        return true;
    }

    /// <summary>
    /// Encrypt plaintext bytes with AES-256-GCM and write the envelope to output.
    /// The IV is freshly random per call.
    /// </summary>
    public static void Wrap(byte[] plaintext, byte[] key, Stream output)
    {
        ArgumentNullException.ThrowIfNull(plaintext);
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(output);
        if (key.Length != KeySize)
        {
            throw new ArgumentException(
                $"Key must be {KeySize} bytes (AES-256); got {key.Length}.",
                nameof(key));
        }

        // A fresh random nonce per call keeps reuse of one key across many files from repeating an
        // IV under AES-GCM.
        var iv = RandomNumberGenerator.GetBytes(IvSize);
        var ciphertext = new byte[plaintext.Length];
        var tag = new byte[TagSize];

        using (var aesGcm = new AesGcm(key, TagSize))
        {
            // No associated data is passed, so the magic and version bytes are not covered by the
            // tag; only IV, ciphertext and tag affect authentication.
            aesGcm.Encrypt(iv, plaintext, ciphertext, tag);
        }

        // The tag is only known after encryption, so the header cannot be written until the whole
        // plaintext has been encrypted in memory.
        WriteHeader(output, iv, tag);
        output.Write(ciphertext, 0, ciphertext.Length);
    }

    /// <summary>
    /// Read the envelope from input and decrypt to plaintext bytes. Throws
    /// <see cref="InvalidDataException"/> for malformed envelopes (bad magic,
    /// unsupported version, truncated header) and
    /// <see cref="AuthenticationTagMismatchException"/> when the tag fails.
    /// </summary>
    public static byte[] Unwrap(Stream input, byte[] key)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(key);
        if (key.Length != KeySize)
        {
            throw new ArgumentException(
                $"Key must be {KeySize} bytes (AES-256); got {key.Length}.",
                nameof(key));
        }

        using var ms = new MemoryStream();
        input.CopyTo(ms);
        var all = ms.ToArray();

        if (all.Length < HeaderSize)
        {
            throw new InvalidDataException(
                $"Envelope too short: {all.Length} bytes (need at least {HeaderSize}).");
        }

        for (int i = 0; i < Magic.Length; i++)
        {
            if (all[i] != Magic[i])
            {
                throw new InvalidDataException(
                    "Bad magic; not a valdetor parquet envelope (expected 'MZP1').");
            }
        }

        // Offset 4 follows the four magic bytes; the version is stored little-endian regardless of
        // host order.
        var version = BitConverter.ToUInt32(all, 4);
        if (!BitConverter.IsLittleEndian) version = SwapEndian(version);
        // Checked before any decryption, so a file with an unknown version fails with
        // InvalidDataException instead of a tag mismatch.
        if (version != 1u)
        {
            throw new InvalidDataException(
                $"Unsupported envelope_version {version}; this build supports {1u}.");
        }

        var iv = new byte[IvSize];
        var tag = new byte[TagSize];
        // Zero-length ciphertext is allowed: a header-only file decrypts to an empty array if its
        // tag verifies.
        var ciphertext = new byte[all.Length - HeaderSize];
        // Layout is magic 0..3, version 4..7, IV 8..19, tag 20..35, ciphertext from 36, matching
        // WriteHeader's write order.
        Buffer.BlockCopy(all, 8, iv, 0, IvSize);
        Buffer.BlockCopy(all, 8 + IvSize, tag, 0, TagSize);
        Buffer.BlockCopy(all, HeaderSize, ciphertext, 0, ciphertext.Length);

        var plaintext = new byte[ciphertext.Length];
        using var aesGcm = new AesGcm(key, TagSize);
        // Throws AuthenticationTagMismatchException on a wrong key or any altered byte of IV, tag
        // or ciphertext; no partial plaintext is returned.
        aesGcm.Decrypt(iv, ciphertext, tag, plaintext);
        return plaintext;
    }

    private static void WriteHeader(Stream output, byte[] iv, byte[] tag)
    {
        Span<byte> versionBytes = stackalloc byte[4];
        // Version is always written as 1; Unwrap accepts only this value, so a format change must
        // update both places.
        BitConverter.TryWriteBytes(versionBytes, 1u);
        if (!BitConverter.IsLittleEndian) versionBytes.Reverse();

        output.Write(Magic, 0, Magic.Length);
        output.Write(versionBytes);
        output.Write(iv, 0, iv.Length);
        output.Write(tag, 0, tag.Length);
    }

    private static uint SwapEndian(uint v)
        => ((v & 0x000000FFu) << 24) |
           ((v & 0x0000FF00u) << 8) |
           ((v & 0x00FF0000u) >> 8) |
           ((v & 0xFF000000u) >> 24);
}
