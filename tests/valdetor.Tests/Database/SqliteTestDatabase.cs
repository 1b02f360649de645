using Microsoft.Data.Sqlite;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.SecretsVault;

namespace valdetor.Tests.Database;

/// <summary>
/// A SQLite database file made the way the web site's Desktop start makes one: the shipped
/// schema, then SqliteDatabaseSeeder. Deleted on dispose.
/// </summary>
public sealed class SqliteTestDatabase : IDisposable
{
    private readonly string path = Path.Combine(Path.GetTempPath(), $"valdetor-test-{Guid.NewGuid():N}.db");

    public SqliteTestDatabase()
    {
        ConnectionString = new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Pooling = false,
        }.ToString();

        using (var connection = new SqliteConnection(ConnectionString))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = File.ReadAllText(SchemaFile());
            command.ExecuteNonQuery();
            // Write-ahead logging: a test's polling reads and the code's background writes do not lock each other out.
            command.CommandText = "PRAGMA journal_mode=WAL;";
            command.ExecuteNonQuery();
        }

        SqliteDatabaseSeeder.SeedData(ConnectionString);
    }

    public string ConnectionString { get; }

    /// <summary>The database as the API opens it: the global administrator's profile.</summary>
    public ValdetorDatabase AsSystem() => new ValdetorDatabase(ConnectionString);

    /// <summary>The database opened for one user, with that user's permissions.</summary>
    public ValdetorDatabase AsUser(Guid userId) => new ValdetorDatabase(userId, ConnectionString);

    private static string SchemaFile()
    {
        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
        {
            var candidate = Path.Combine(directory.FullName, "013_valdetorDatabaseRepository", "Schema.SQLite", "valdetor_sqlite_init.sql");
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        throw new FileNotFoundException("The shipped SQLite schema was not found above the test's folder.");
    }

    /// <summary>
    /// As the Desktop start does: the storage secrets into this database's vault, then the vault
    /// opened as the process's secrets.
    /// </summary>
    public void OpenAsDesktopVault(string vaultName, string storage)
    {
        var secrets = new SqliteSecretsHelper(ConnectionString);
        secrets.LoadAll();
        secrets.AddOrUpdateSecret("StorageLocationType", "FileStorage");
        secrets.AddOrUpdateSecret("LocalStorageDirectory", storage);
        VaultSettingsHelper.Save(new VaultSettingsData { DatabaseProvider = "Sqlite", SqliteConnectionString = ConnectionString }, vaultName);
        ValdetorSecrets.Instance.Initialize(vaultName);
    }

    public void Dispose()
    {
        foreach (var file in new[] { path, path + "-wal", path + "-shm" })
        {
            File.Delete(file);
        }
    }
}
