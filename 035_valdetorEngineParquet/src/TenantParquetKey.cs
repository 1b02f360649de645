using System;

namespace valdetor.Engine.Parquet
{
    /// <summary>
    /// AES-256-GCM requires a 32-byte key, generated per tenant via
    /// <c>CRYPT_GEN_RANDOM(32)</c> and stored in <c>tbl_tenant.aes_encryption_key</c>.
    /// This helper wraps null/missing or wrong-length keys with an actionable exception so
    /// broken or unprovisioned tenants fail with a clear message instead of a
    /// NullReferenceException downstream.
    /// </summary>
    public static class TenantParquetKey
    {
        /// <summary>
        /// Returns the same array instance, not a copy, so callers must not mutate it. An empty
        /// array fails the length check below, not the null check.
        /// </summary>
        public static byte[] FromBytes(byte[] rawKey, string tenantContext = null)
        {
            // An empty context is treated like null, giving a message such as "tenant has no AES
            // encryption key".
            var description = string.IsNullOrEmpty(tenantContext) ? "tenant" : $"tenant '{tenantContext}'";

            if (rawKey == null)
            {
                throw new InvalidOperationException(
                    $"{description} has no AES encryption key (tbl_tenant.aes_encryption_key is null). " +
                    "Tenant rows must be created with CRYPT_GEN_RANDOM(32) for this column. " +
                    "See Initial Database Settings.sql for the reference INSERT.");
            }

            // Wrong-length keys are rejected rather than truncated or padded; a 16-byte key
            // reports "key is 16 bytes".
            if (rawKey.Length != 32)
            {
                throw new InvalidOperationException(
                    $"{description} encryption key is {rawKey.Length} bytes; " +
                    $"AES-256-GCM requires exactly {32}. " +
                    "Older tenants may have a non-standard key length; fix the row (CRYPT_GEN_RANDOM(32)) " +
                    "rather than truncating or padding.");
            }

            return rawKey;
        }
    }
}
