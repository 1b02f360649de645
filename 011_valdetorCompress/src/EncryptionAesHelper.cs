/*
 * Handles AES encryption and decryption of byte arrays, strings and files, plus string/Base64
 * conversions and SHA-512 hashing. The string methods encode text as UTF-16 before encrypting and
 * Base64-encode the ciphertext, and the matching decrypt methods undo those steps in reverse
 * order, so a value round-trips only when the same key and IV are used on both sides. The array
 * methods use the Aes defaults from Aes.Create, which are CBC mode with PKCS7 padding; EncryptFile
 * sets CBC explicitly and prefixes the IV to its output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace valdetor.Compress
{
    public static class EncryptionAesHelper
    {
        public static byte[] DecryptBytes(byte[] byteArray, byte[] key, byte[] iv)
        {
            ArgumentNullException.ThrowIfNull(key);
            ArgumentNullException.ThrowIfNull(iv);
            ArgumentNullException.ThrowIfNull(byteArray);

            byte[] decryptedByteArray = null;

            using (var aesAlgorithm = Aes.Create())
            {
                // Unlike the encrypt path, size checking is left to CreateDecryptor, which throws
                // CryptographicException for a key or IV of unsupported length.
                var decryptor = aesAlgorithm.CreateDecryptor(key, rgbIV: iv);

                using (var msDecrypt = new MemoryStream())
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                {
                    csDecrypt.Write(byteArray, 0, byteArray.Length);
                    // FlushFinalBlock decrypts the last block and strips the PKCS7 padding, so 32
                    // bytes of ciphertext from a 20-byte plaintext yield 20 bytes; a wrong key, IV
                    // or truncated input usually surfaces here as a CryptographicException.
                    csDecrypt.FlushFinalBlock();
                    // The position is rewound so the read below starts at the first plaintext
                    // byte.
                    msDecrypt.Position = 0;
                    decryptedByteArray = new byte[msDecrypt.Length];
                    msDecrypt.Read(decryptedByteArray, 0, msDecrypt.ToArray().Length);
                    csDecrypt.Close();
                }
            }

            return decryptedByteArray;
        }

        public static byte[] EncryptBytes(byte[] byteArray, byte[] key, byte[] iv)
        {
            ArgumentNullException.ThrowIfNull(key);
            ArgumentNullException.ThrowIfNull(iv);
            ArgumentNullException.ThrowIfNull(byteArray);

            using (var msEncrypt = new MemoryStream())
            using (var aesAlgorithm = Aes.Create())
            {
                // Rejects key lengths that Aes does not list before CreateEncryptor runs, giving
                // an ArgumentException that names the key parameter.
                CheckKeySize(aesAlgorithm, key);
                var encryptor = aesAlgorithm.CreateEncryptor(key, iv);

                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    csEncrypt.Write(byteArray, 0, byteArray.Length);
                    // PKCS7 padding rounds the output up to the next multiple of 16 and adds a
                    // full block when the input is already aligned: 20 bytes give 32, and 16 bytes
                    // also give 32.
                    csEncrypt.FlushFinalBlock();
                    return msEncrypt.ToArray();
                }
            }
        }

        public static async Task<byte[]> EncryptBytesAsync(byte[] byteArray, byte[] key, byte[] iv)
        {
            ArgumentNullException.ThrowIfNull(key);
            ArgumentNullException.ThrowIfNull(iv);
            ArgumentNullException.ThrowIfNull(byteArray);

            await using (var msEncrypt = new MemoryStream())
            using (var aesAlgorithm = Aes.Create())
            {
                CheckKeySize(aesAlgorithm, key);
                var encryptor = aesAlgorithm.CreateEncryptor(key, iv);

                await using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    await csEncrypt.WriteAsync(byteArray, 0, byteArray.Length);
                    await csEncrypt.FlushFinalBlockAsync();
                    return msEncrypt.ToArray();
                }
            }
        }

        internal static void EncryptFile(string inputFile, string outputFile, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            {
                // Assigning Key afterwards resets KeySize to the key's actual length, so the 256
                // set here holds only for a 32-byte key.
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;

                using (var destination = new FileStream(outputFile, FileMode.Create))
                using (var cryptoStream = new CryptoStream(destination, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (var source = new FileStream(inputFile, FileMode.Open))
                {
                    // The IV is written in clear ahead of the ciphertext, directly to the file
                    // rather than through cryptoStream, so the first 16 bytes of the output are
                    // the IV.
                    destination.Write(iv, 0, iv.Length);
                    var buffer = new byte[1048576]; // Bufferize 1Mb
                    int read;

                    // Copies in 1 MiB chunks until Read returns 0; the final padded block is
                    // written when cryptoStream is disposed, which the using order places before
                    // destination is disposed.
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cryptoStream.Write(buffer, 0, read);
                    }
                }
            }
        }

        public static string DecryptToString(byte[] data, byte[] key, byte[] iv)
        {
            var destinationString = ConvertByteArrayToString(DecryptBytes(data, key, iv));
            // TrimEnd removes trailing NUL characters from the decoded text, so a plaintext that
            // itself ends in NUL characters loses them.
            return destinationString.TrimEnd('\0');
        }

        public static string ConvertByteArrayToString(byte[] sourceArray)
        {
            UnicodeEncoding unicodeEncoding = new();
            // Decodes as UTF-16 little-endian, the inverse of ConvertStringToByteArray.
            return unicodeEncoding.GetString(sourceArray);
        }

        public static byte[] EncryptString(string sourceText, byte[] key, byte[] iv)
        {
            var byteArray = ConvertStringToByteArray(sourceText);
            return EncryptBytes(byteArray, key, iv);
        }

        public static string EncryptStringToString(string sourceText, byte[] key, byte[] iv)
        {
            var byteArray = ConvertStringToByteArray(sourceText);
            var encryptedArray = EncryptBytes(byteArray, key, iv);
            // The result is the Base64 text of the padded ciphertext: 16 bytes become 24
            // characters.
            return ConvertByteArrayToBase64String(encryptedArray);
        }

        public static string DecryptStringToString(string encryptedText, byte[] key, byte[] iv)
        {
            var encryptedArray = ConvertBase64StringToByteArray(encryptedText);
            return DecryptToString(encryptedArray, key, iv);
        }

        public static byte[] ConvertStringToByteArray(string sourceString)
        {
            UnicodeEncoding unicodeEncoding = new();
            // Encodes as UTF-16 little-endian without a byte-order mark: "abc" becomes 6 bytes,
            // which EncryptBytes then pads to 16.
            return unicodeEncoding.GetBytes(sourceString);
        }

        public static byte[] ConvertStringToByteArrayOneBytePerChar(string sourceString)
        {
            UTF8Encoding utf8Encoding = new();
            // UTF-8 gives one byte only to ASCII characters; other characters take two to four
            // bytes.
            return utf8Encoding.GetBytes(sourceString);
        }

        public static string ConvertByteArrayToBase64String(byte[] sourceArray)
        {
            return Convert.ToBase64String(sourceArray);
        }

        public static byte[] ConvertBase64StringToByteArray(string sourceString)
        {
            return Convert.FromBase64String(sourceString);
        }

        private static void CheckKeySize(Aes aes, byte[] key)
        {
            // LegalKeySizes is walked from MinSize to MaxSize in SkipSize steps; for AES that is
            // 128, 192 and 256 bits, so only 16-, 24- or 32-byte keys pass.
            var keySizeBits = key.Length * 8;
            foreach (var size in aes.LegalKeySizes)
            {
                for (var bits = size.MinSize; bits <= size.MaxSize; bits += size.SkipSize)
                {
                    if (keySizeBits == bits)
                    {
                        return;
                    }
                }
            }

            throw new ArgumentException("Not a valid key size", nameof(key));
        }

        /// <summary>
        /// Converts a string into a SHA512 cryptographic hash string
        /// </summary>
        public static string ConvertStringToCryptographicHash(string sourceString)
        {
            using SHA512 mySHA512 = SHA512.Create();
            // This hashes the UTF-16 bytes, so the result differs from a SHA-512 over UTF-8 text;
            // the 64-byte digest becomes an 88-character Base64 string.
            var byteArray = ConvertStringToByteArray(sourceString);
            var returnString = ConvertByteArrayToBase64String(mySHA512.ComputeHash(byteArray));
            return returnString;
        }

        /// <summary>
        /// Converts a byte array into a SHA512 cryptographic hash string
        /// </summary>
        public static string ConvertByteArrayToCryptographicHash(byte[] sourceArray)
        {
            using SHA512 mySHA512 = SHA512.Create();
            // The same 64-byte digest to 88-character Base64 encoding as the string overload,
            // applied to the raw bytes.
            var returnString = ConvertByteArrayToBase64String(mySHA512.ComputeHash(sourceArray));
            return returnString;
        }
    }
}
