using System;
using System.IO;
using Microsoft.Data.Sqlite;
using valdetor.SecretsVault;
using Serilog;

namespace galviZa.Configuration
{
	/// <summary>
	/// The Desktop mode's SQLite database, as SqlServerHelper is the Enterprise mode's SQL Server one:
	/// the connection string saved in the vault, the connection check, the schema version and creating
	/// the database from the schema file.
	/// </summary>
	public static class SqliteHelper
	{
		public static string ValdetorVaultName { get; set; }

		/// <summary>
		/// Throws when ValdetorVaultName is unset; returns null when the vault has no settings.
		/// </summary>
		public static string TryToGetDatabaseConnection()
		{
			if (ValdetorVaultName == null)
				throw new ArgumentNullException("TryToGetDatabaseConnection - ValdetorVaultName is null");

			return VaultSettingsHelper.LoadSettings(ValdetorVaultName)?.SqliteConnectionString;
		}

		/// <summary>The database file a connection string names, or null when it names none or does not parse.</summary>
		public static string GetDatabaseFilePath(string connectionString)
		{
			try
			{
				var dataSource = new SqliteConnectionStringBuilder(connectionString).DataSource;
				return string.IsNullOrWhiteSpace(dataSource) ? null : dataSource;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		public static string GenerateConnectionString(string databaseFilePath)
		{
			return new SqliteConnectionStringBuilder { DataSource = databaseFilePath }.ToString();
		}

		/// <summary>
		/// Opens the file without creating it. There is no server: the server check and the database
		/// check are both whether the file opens. DoTablesExist needs tbl_version and tbl_secret_vault.
		/// </summary>
		public static CheckConnectionResult CheckConnection(string connectionString)
		{
			var result = new CheckConnectionResult();
			try
			{
				using (var connection = OpenExisting(connectionString))
				{
					result.CheckServerSuccess = true;
					result.CheckDatabaseSuccess = true;
					result.DoTablesExist = TableExists(connection, "tbl_version") && TableExists(connection, "tbl_secret_vault");
				}
			}
			catch (Exception e)
			{
				Log.Warning("SQLite connection check failed: {Message}", e.Message);
			}

			return result;
		}

		/// <summary>
		/// The highest version in tbl_version; 0 when it has no row or cannot be read.
		/// </summary>
		public static int? GetVersion(string connectionString)
		{
			try
			{
				using (var connection = OpenExisting(connectionString))
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "SELECT MAX(version) FROM tbl_version";
					var value = command.ExecuteScalar();
					return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Wasn't able to read the SQLite schema version");
				return 0;
			}
		}

		/// <summary>The SQLite library's version, or null when the database cannot be opened.</summary>
		public static string GetSqliteVersion(string connectionString)
		{
			try
			{
				using (var connection = OpenExisting(connectionString))
				{
					return connection.ServerVersion;
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Wasn't able to get the SQLite version");
				return null;
			}
		}

		/// <summary>
		/// Creates the database file (and its folder) and runs the schema file on it, with foreign keys on.
		/// Each step is written to output when one is given.
		/// </summary>
		public static void CreateValdetorDatabase(string connectionString, string schemaPath, Action<string> output)
		{
			var sql = File.ReadAllText(schemaPath);
			var directory = Path.GetDirectoryName(GetDatabaseFilePath(connectionString) ?? string.Empty);
			if (!string.IsNullOrEmpty(directory))
				Directory.CreateDirectory(directory);

			using (var connection = new SqliteConnection(connectionString))
			{
				connection.Open();
				using (var pragma = connection.CreateCommand())
				{
					pragma.CommandText = "PRAGMA foreign_keys = ON";
					pragma.ExecuteNonQuery();
				}

				output?.Invoke($"Running {Path.GetFileName(schemaPath)}");
				using (var transaction = connection.BeginTransaction())
				using (var command = connection.CreateCommand())
				{
					command.Transaction = transaction;
					command.CommandText = sql;
					command.ExecuteNonQuery();
					transaction.Commit();
				}
			}

			output?.Invoke("Schema created");
			Log.Information("SQLite database created from {SchemaPath}", schemaPath);
		}

		private static SqliteConnection OpenExisting(string connectionString)
		{
			var builder = new SqliteConnectionStringBuilder(connectionString) { Mode = SqliteOpenMode.ReadWrite };
			var connection = new SqliteConnection(builder.ToString());
			try
			{
				connection.Open();
				return connection;
			}
			catch
			{
				connection.Dispose();
				throw;
			}
		}

		private static bool TableExists(SqliteConnection connection, string tableName)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = $name";
				command.Parameters.AddWithValue("$name", tableName);
				return command.ExecuteScalar() != null;
			}
		}
	}
}
