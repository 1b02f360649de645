/*
 * Reads secrets from an Azure Key Vault, usually through a shared instance created on first
 * access. The constructor creates the credential, one of the two initialize methods builds a
 * SecretClient from a vault URL, and GetSecret reads through that client. Until an initialize
 * method runs, GetSecret returns an empty string.
 */
using System;
using Azure.Core;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;

namespace valdetor.Engine.AzureHelpers
{
	[Obsolete ("Deprecated and should no longer be used")]
	public class KeyVaultHelperOld
	{
		private static KeyVaultHelperOld _instance = null;

		public string KeyVaultUrl { get; set; }

		private TokenCredential AzureCredentials { get; set; }

		private SecretClient _secretClient = null;

		public KeyVaultHelperOld ()
		{
			// The full name is needed because the empty local DefaultAzureCredential in this
			// namespace would otherwise be chosen.
			AzureCredentials = new Azure.Identity.DefaultAzureCredential (false);
		}

		public static KeyVaultHelperOld Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new KeyVaultHelperOld ();
				}
				return _instance;
			}
		}

		public void InitializeKeyVaultUsingUrl (string keyVaultUrl)
		{
			KeyVaultUrl = keyVaultUrl;

			_secretClient = new SecretClient (new Uri (KeyVaultUrl), AzureCredentials);
		}

		public bool InitializeKeyVaultFromEnvironmentVariable (string variableName)
		{
			KeyVaultUrl = Environment.GetEnvironmentVariable (variableName);

			_secretClient = new SecretClient (new Uri (KeyVaultUrl), AzureCredentials);
			return true;
		}

		public string GetSecret (string name)
		{
			if (_secretClient is null)
			{
				return string.Empty;
			}

			// The first Value unwraps the response and the second is the secret's text.
			return _secretClient.GetSecret (name).Value.Value;
		}
	}
}
