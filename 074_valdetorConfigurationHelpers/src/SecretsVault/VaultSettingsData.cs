namespace valdetor.SecretsVault
{
	/// <summary>
	/// What a vault needs to open its store: which database provider holds the secrets and the
	/// connection string of each.
	/// </summary>
	public class VaultSettingsData
	{
		/// <summary>"Sqlite" for the Desktop mode; anything else (or null) means SQL Server.</summary>
		public string DatabaseProvider { get; set; }

		public string SqlServerConnectionString { get; set; }

		public string SqliteConnectionString { get; set; }
	}
}
