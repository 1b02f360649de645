namespace valdetor.SecretsVault
{
	/// <summary>
	/// Writes the Desktop mode's own secrets into its SQLite database's secret vault.
	/// </summary>
	public class SqliteSecretsHelper : SecretStore
	{
		public SqliteSecretsHelper(string connectionString)
		{
			Open(connectionString, useSqlite: true);
		}

		/// <summary>
		/// Sets the secret to the value exactly as given (placeholders included), adding it when
		/// missing.
		/// </summary>
		public void AddOrUpdateRawSecret(string name, string value)
		{
			if (GetSecret(name) == null)
			{
				AddSecret(name, value);
			}
			else
			{
				UpdateSecret(name, value);
			}
		}

		/// <summary>
		/// Sets the secret, adding it when missing; an unchanged value is not written again.
		/// </summary>
		public void AddOrUpdateSecret(string name, string value)
		{
			var existing = GetSecret(name);
			if (existing == null)
			{
				AddSecret(name, value);
			}
			else if (existing.SecretValue != value)
			{
				UpdateSecret(name, value);
			}
		}

		/// <summary>Adds the secret only when there is none of that name; an existing value stays.</summary>
		public void AddSecretIfNotExists(string name, string value)
		{
			if (GetSecret(name) == null)
			{
				AddSecret(name, value);
			}
		}
	}
}
