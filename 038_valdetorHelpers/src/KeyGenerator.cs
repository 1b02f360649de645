using System;
using System.Security.Cryptography;

namespace valdetor.Helpers
{
    public static class KeyGenerator
    {
        #region Constants

        /// <summary>
        /// Standard prefixes for valdetor API keys.
        /// </summary>
        public static class ApiKeyPrefix
        {
            /// <summary>
            /// Prefix for server-level API keys.
            /// </summary>
            public const string ServerKey = "mz_sk_";

            /// <summary>
            /// Prefix for tenant-level API keys.
            /// </summary>
            public const string TenantKey = "mz_tk_";
        }

        /// <summary>
        /// Alphanumeric character set for key generation.
        /// Uses only alphanumeric characters for maximum entropy with clean format.
        /// </summary>
        private const string AlphanumericChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// Generates a cryptographically secure API key with the specified prefix.
        /// </summary>
        /// <param name="prefix">The prefix for the key (e.g., "mz_sk_" or "mz_tk_").</param>
        /// <param name="randomLength">The length of the random portion (default 48, minimum 32, maximum 64).</param>
        /// <returns>A cryptographically secure API key in the format {prefix}{random chars}.</returns>
        /// <exception cref="ArgumentException">Thrown when prefix is null or empty.</exception>
        public static string GenerateApiKey(string prefix, int randomLength = 48)
        {
            ArgumentException.ThrowIfNullOrEmpty(prefix);

            // Enforce minimum length for security (32 chars = ~190 bits of entropy)
            if (randomLength < 32)
            {
                randomLength = 32;
            }

            // Enforce maximum length to prevent abuse
            if (randomLength > 64)
            {
                randomLength = 64;
            }

            // The prefix is taken as given and is not checked against ApiKeyPrefix, so any
            // non-empty prefix yields a key.
            var randomPart = GenerateSecureRandomString(randomLength);

            return prefix + randomPart;
        }

        /// <summary>
        /// Generates a cryptographically secure random string using only alphanumeric characters.
        /// Uses RandomNumberGenerator for high-quality entropy suitable for security applications.
        /// </summary>
        /// <param name="length">The length of the random string to generate.</param>
        /// <returns>A secure random string containing only A-Z, a-z, and 0-9 characters.</returns>
        private static string GenerateSecureRandomString(int length)
        {
            var bytes = new byte[length];
            RandomNumberGenerator.Fill(bytes);

            var chars = new char[length];
            for (var i = 0; i < length; i++)
            {
                // 256 byte values map onto 62 characters, so the first 8 characters (A to H) come
                // up 5 times in 256 instead of 4. Each character therefore carries a little under
                // log2(62), about 5.95 bits.
                chars[i] = AlphanumericChars[bytes[i] % AlphanumericChars.Length];
            }

            return new string(chars);
        }

        /// <summary>
        /// Determines the key type based on its prefix.
        /// </summary>
        /// <param name="key">The API key to check.</param>
        /// <returns>"server" for server keys, "tenant" for tenant keys, "unknown" for empty input, or "legacy" for old-style keys.</returns>
        public static string GetKeyType(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return "unknown";
            }

            // The server prefix is checked before the tenant prefix. The two prefixes differ at
            // the fourth character, so neither can shadow the other.
            if (key.StartsWith(ApiKeyPrefix.ServerKey))
            {
                return "server";
            }

            if (key.StartsWith(ApiKeyPrefix.TenantKey))
            {
                return "tenant";
            }

            // Any non-empty key without a known prefix counts as legacy, including malformed
            // input.
            return "legacy";
        }

        /// <summary>
        /// Validates that an API key has the correct format.
        /// </summary>
        /// <param name="key">The API key to validate.</param>
        /// <returns>True if the key has a valid format; false otherwise.</returns>
        public static bool IsValidKeyFormat(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // Check for valid valdetor prefixes
            if (key.StartsWith(ApiKeyPrefix.ServerKey) || key.StartsWith(ApiKeyPrefix.TenantKey))
            {
                // valdetor keys must have prefix + at least 32 random characters
                var prefixLength = key.StartsWith(ApiKeyPrefix.ServerKey)
                    ? ApiKeyPrefix.ServerKey.Length
                    : ApiKeyPrefix.TenantKey.Length;

                // A six-character prefix means a valid key is at least 38 characters long. This
                // matches the minimum that GenerateApiKey produces.
                return key.Length >= prefixLength + 32;
            }

            // Legacy keys just need minimum length
            return key.Length >= 12;
        }

        /// <summary>
        /// Generates a cryptographically secure random string for use as secrets.
        /// Uses alphanumeric characters only for clean, URL-safe output.
        /// </summary>
        /// <param name="length">The length of the secret to generate (default 32, minimum 16).</param>
        /// <returns>A cryptographically secure random string.</returns>
        public static string GenerateSecret(int length = 32)
        {
            // Enforce minimum length for security
            if (length < 16)
            {
                length = 16;
            }

            // Enforce maximum length to prevent abuse
            if (length > 64)
            {
                length = 64;
            }

            return GenerateSecureRandomString(length);
        }

        /// <summary>
        /// Legacy key generator. Generates hexadecimal keys separated by dashes.
        /// </summary>
        /// <param name="length">The desired length of the key.</param>
        /// <returns>A key string.</returns>
        /// <remarks>
        /// This method should NOT be used for new code.
        /// Use GenerateApiKey() for API keys or GenerateSecret() for other secrets.
        /// </remarks>
        [Obsolete("Use GenerateApiKey() for API keys or GenerateSecret() for other secrets.")]
        public static string Generate(int length = 12)
        {
            // Length is clamped to 12 to 48 characters.
            length = length < 12 ? 12 : length;
            length = length > 48 ? 48 : length;
            // Each chunk is uppercase hex with no leading zeros, so chunks vary from 1 to 8
            // characters. Dash positions and total entropy therefore vary from key to key.
            var str = RandomNumberGenerator.GetInt32(int.MaxValue).ToString("X");
            while (str.Length < length)
            {
                var str1 = RandomNumberGenerator.GetInt32(int.MaxValue).ToString("X");
                str = str + "-" + str1;
            }
            // Truncating to the length can leave a trailing dash or a partial chunk.
            return str.Substring(0, length);
        }

        #endregion Public Methods
    }
}
