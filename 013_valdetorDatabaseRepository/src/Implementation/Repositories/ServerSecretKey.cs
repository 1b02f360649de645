using System;
using System.Security.Cryptography;
using valdetor.SecretsVault;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// The AES key and IV that encrypt the API keys of server-owned AI providers. They live in the
	/// server's secret vault; the first use on a vault without them makes a random pair and stores it.
	/// </summary>
	internal static class ServerSecretKey
	{
		private const string KeySecretName = "ServerAiProviderAesKey";

		private const string IvSecretName = "ServerAiProviderAesIv";

		private static readonly object Sync = new object();

		public static byte[] Key => Read(KeySecretName, 32);

		public static byte[] Iv => Read(IvSecretName, 16);

		private static byte[] Read(string secretName, int length)
		{
			lock (Sync)
			{
				var stored = ValdetorSecrets.Instance.GetSecretValue(secretName);
				if (!string.IsNullOrEmpty(stored))
				{
					return Convert.FromBase64String(stored);
				}

				var bytes = RandomNumberGenerator.GetBytes(length);
				ValdetorSecrets.Instance.AddSecret(secretName, Convert.ToBase64String(bytes));
				return bytes;
			}
		}
	}
}
