using System;
using System.IO;
using System.Text.Json;

namespace valdetor.SecretsVault
{
	/// <summary>
	/// Keeps each named vault's settings in a JSON file of its own under the user's local
	/// application data (valdetor/vaults/NAME.json).
	/// </summary>
	public static class VaultSettingsHelper
	{
		private static string PathOf(string vaultName)
		{
			if (string.IsNullOrWhiteSpace(vaultName))
			{
				throw new ArgumentNullException(nameof(vaultName));
			}

			foreach (var invalid in Path.GetInvalidFileNameChars())
			{
				if (vaultName.IndexOf(invalid) >= 0)
				{
					throw new ArgumentException($"'{vaultName}' is not a valid vault name.", nameof(vaultName));
				}
			}

			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "valdetor", "vaults");
			return Path.Combine(folder, vaultName + ".json");
		}

		/// <summary>The vault's settings, or null when none were saved under that name.</summary>
		public static VaultSettingsData LoadSettings(string vaultName)
		{
			var path = PathOf(vaultName);
			if (!File.Exists(path))
			{
				return null;
			}

			return JsonSerializer.Deserialize<VaultSettingsData>(File.ReadAllText(path));
		}

		/// <summary>Writes the vault's settings, replacing any saved before.</summary>
		public static void Save(VaultSettingsData settings, string vaultName)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			var path = PathOf(vaultName);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true }));
		}
	}
}
