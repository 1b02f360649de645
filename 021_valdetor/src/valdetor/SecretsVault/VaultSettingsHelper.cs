using System;
using Microsoft.Win32;

namespace valdetor.SecretsVault
{
    /// <summary>
    /// The database settings of one installation (its "vault"), saved by the configuration programs
    /// and read by the web site, the service and the installer.
    /// </summary>
    public class VaultSettingsData
    {
        /// <summary>"SqlServer" or "Sqlite"; null when never chosen.</summary>
        public string? DatabaseProvider { get; set; }

        public string? SqlServerConnectionString { get; set; }

        public string? SqliteConnectionString { get; set; }
    }

    /// <summary>
    /// Loads and saves <see cref="VaultSettingsData"/> in the registry, one key per vault name under
    /// HKEY_LOCAL_MACHINE\SOFTWARE\valdetor\Vaults.
    /// </summary>
    public static class VaultSettingsHelper
    {
        public const string VaultsKeyPath = @"SOFTWARE\valdetor\Vaults";

        /// <summary>The saved settings of <paramref name="vaultName"/>, or null when none were saved.</summary>
        public static VaultSettingsData? LoadSettings(string vaultName)
        {
            if (string.IsNullOrEmpty(vaultName))
                throw new ArgumentException("Vault name cannot be null or empty", nameof(vaultName));

            using (var key = Registry.LocalMachine.OpenSubKey(VaultsKeyPath + "\\" + vaultName))
            {
                if (key == null)
                    return null;

                return new VaultSettingsData
                {
                    DatabaseProvider = key.GetValue(nameof(VaultSettingsData.DatabaseProvider)) as string,
                    SqlServerConnectionString = key.GetValue(nameof(VaultSettingsData.SqlServerConnectionString)) as string,
                    SqliteConnectionString = key.GetValue(nameof(VaultSettingsData.SqliteConnectionString)) as string
                };
            }
        }

        /// <summary>Saves <paramref name="settings"/> as the settings of <paramref name="vaultName"/>; a null value removes its entry.</summary>
        public static void Save(VaultSettingsData settings, string vaultName)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (string.IsNullOrEmpty(vaultName))
                throw new ArgumentException("Vault name cannot be null or empty", nameof(vaultName));

            using (var key = Registry.LocalMachine.CreateSubKey(VaultsKeyPath + "\\" + vaultName))
            {
                SetOrDelete(key, nameof(VaultSettingsData.DatabaseProvider), settings.DatabaseProvider);
                SetOrDelete(key, nameof(VaultSettingsData.SqlServerConnectionString), settings.SqlServerConnectionString);
                SetOrDelete(key, nameof(VaultSettingsData.SqliteConnectionString), settings.SqliteConnectionString);
            }
        }

        private static void SetOrDelete(RegistryKey key, string name, string? value)
        {
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value, RegistryValueKind.String);
        }
    }
}
