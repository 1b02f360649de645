using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using valdetor.DatabaseRepository.Models;

namespace valdetor.SecretsVault
{
	/// <summary>
	/// The secrets of one database's tbl_secret_vault, loaded into a list and written through to
	/// the table. ValdetorSecrets and SqliteSecretsHelper share it. Plain ADO.NET, so that it builds
	/// in the common library for the desktop programs (net48) too.
	/// </summary>
	public class SecretStore
	{
		private const string Columns = "secret_name, secret_value, date_created, date_modified";

		private readonly object sync = new object();

		protected string ConnectionString { get; private set; }

		protected bool UseSqlite { get; private set; }

		/// <summary>The secrets as last loaded and written by this instance.</summary>
		public List<TblSecretVault> SecretList { get; private set; } = new List<TblSecretVault>();

		protected void Open(string connectionString, bool useSqlite)
		{
			ConnectionString = connectionString;
			UseSqlite = useSqlite;
		}

		private DbConnection CreateConnection()
		{
			if (string.IsNullOrEmpty(ConnectionString))
			{
				throw new InvalidOperationException("The secret vault has not been initialized with a database.");
			}

			DbConnection connection = UseSqlite ? new Microsoft.Data.Sqlite.SqliteConnection(ConnectionString) : CreateSqlServerConnection(ConnectionString);
			connection.Open();
			return connection;
		}

		// Its own method, so a program without the SQL Server client (the desktop's Mono build) only
		// needs it when the vault names SQL Server.
		private static DbConnection CreateSqlServerConnection(string connectionString)
		{
			return new Microsoft.Data.SqlClient.SqlConnection(connectionString);
		}

		private static DbCommand Command(DbConnection connection, string sql, params (string Name, object Value)[] parameters)
		{
			var command = connection.CreateCommand();
			command.CommandText = sql;
			foreach (var (name, value) in parameters)
			{
				var parameter = command.CreateParameter();
				parameter.ParameterName = name;
				parameter.Value = value ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
			return command;
		}

		private static TblSecretVault Read(DbDataReader reader)
		{
			return new TblSecretVault
			{
				SecretName = reader.GetString(0),
				SecretValue = reader.IsDBNull(1) ? null : reader.GetString(1),
				DateCreated = reader.GetDateTime(2),
				DateModified = reader.IsDBNull(3) ? (DateTime?)null : reader.GetDateTime(3),
			};
		}

		private static TblSecretVault Find(DbConnection connection, string name)
		{
			using var command = Command(connection, $"SELECT {Columns} FROM tbl_secret_vault WHERE secret_name = @name", ("@name", name));
			using var reader = command.ExecuteReader();
			return reader.Read() ? Read(reader) : null;
		}

		/// <summary>Reads every secret of the table into SecretList.</summary>
		public void LoadAll()
		{
			var secrets = new List<TblSecretVault>();
			using (var connection = CreateConnection())
			using (var command = Command(connection, $"SELECT {Columns} FROM tbl_secret_vault ORDER BY secret_name"))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					secrets.Add(Read(reader));
				}
			}
			lock (sync)
			{
				SecretList = secrets;
			}
		}

		/// <summary>The secret of that name (names match case-insensitively), or null.</summary>
		public TblSecretVault GetSecret(string name)
		{
			lock (sync)
			{
				return SecretList.FirstOrDefault(s => string.Equals(s.SecretName, name, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>The value of the secret of that name, or null when there is none.</summary>
		public string GetSecretValue(string name)
		{
			return GetSecret(name)?.SecretValue;
		}

		/// <summary>Adds a secret; throws when one of that name exists.</summary>
		public void AddSecret(string name, string value)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			using var connection = CreateConnection();
			if (Find(connection, name) != null)
			{
				throw new InvalidOperationException($"The secret '{name}' already exists.");
			}

			var secret = new TblSecretVault { SecretName = name, SecretValue = value, DateCreated = DateTime.UtcNow };
			using (var insert = Command(connection, "INSERT INTO tbl_secret_vault (secret_name, secret_value, date_created) VALUES (@name, @value, @created)",
				("@name", secret.SecretName), ("@value", secret.SecretValue), ("@created", secret.DateCreated)))
			{
				insert.ExecuteNonQuery();
			}
			lock (sync)
			{
				SecretList.Add(secret);
			}
		}

		/// <summary>Changes the value of a secret; throws when there is none of that name.</summary>
		public void UpdateSecret(string name, string value)
		{
			using var connection = CreateConnection();
			var secret = Find(connection, name)
				?? throw new KeyNotFoundException($"The secret '{name}' does not exist.");

			secret.SecretValue = value;
			secret.DateModified = DateTime.UtcNow;
			using (var update = Command(connection, "UPDATE tbl_secret_vault SET secret_value = @value, date_modified = @modified WHERE secret_name = @name",
				("@value", secret.SecretValue), ("@modified", secret.DateModified), ("@name", secret.SecretName)))
			{
				update.ExecuteNonQuery();
			}
			lock (sync)
			{
				SecretList.RemoveAll(s => string.Equals(s.SecretName, name, StringComparison.OrdinalIgnoreCase));
				SecretList.Add(secret);
			}
		}

		/// <summary>Deletes a secret; false when there was none of that name.</summary>
		public bool DeleteSecret(string name)
		{
			using var connection = CreateConnection();
			var secret = Find(connection, name);
			lock (sync)
			{
				SecretList.RemoveAll(s => string.Equals(s.SecretName, name, StringComparison.OrdinalIgnoreCase));
			}

			if (secret == null)
			{
				return false;
			}

			using (var delete = Command(connection, "DELETE FROM tbl_secret_vault WHERE secret_name = @name", ("@name", secret.SecretName)))
			{
				delete.ExecuteNonQuery();
			}
			return true;
		}
	}
}
