using System;
using Serilog;

namespace valdetor.SecretsVault
{
	/// <summary>
	/// The secret vault the programs read at start: its settings (see VaultSettingsHelper) name the
	/// database, whose tbl_secret_vault holds the secrets. In the Desktop mode that database is the
	/// SQLite file; otherwise SQL Server.
	/// </summary>
	public sealed class ValdetorSecrets : SecretStore
	{
		public static ValdetorSecrets Instance { get; } = new ValdetorSecrets();

		private ValdetorSecrets()
		{
		}

		/// <summary>The connection string of the database the programs use, null before Initialize.</summary>
		public string SqlConnectionString { get; private set; }

		/// <summary>True when the vault's database is SQLite (the Desktop mode).</summary>
		public bool IsSqlite { get; private set; }

		/// <summary>
		/// Opens the named vault and loads its secrets. A vault with no saved settings or no
		/// connection string is logged and stays empty.
		/// </summary>
		public void Initialize(string vaultName)
		{
			var settings = VaultSettingsHelper.LoadSettings(vaultName);
			if (settings == null)
			{
				Log.Error("ValdetorSecrets: no settings are saved for vault {VaultName}", vaultName);
				return;
			}

			IsSqlite = string.Equals(settings.DatabaseProvider, "Sqlite", StringComparison.OrdinalIgnoreCase);
			SqlConnectionString = IsSqlite ? settings.SqliteConnectionString : settings.SqlServerConnectionString;
			if (string.IsNullOrEmpty(SqlConnectionString))
			{
				Log.Error("ValdetorSecrets: vault {VaultName} has no connection string for {Provider}", vaultName, settings.DatabaseProvider ?? "SqlServer");
				return;
			}

			Open(SqlConnectionString, IsSqlite);
			LoadAll();
		}
	}
}
