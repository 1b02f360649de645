/*
 * Lets the user edit a stored data source in a dialog. When the dialog opens, the stored
 * connection string is decrypted into one of two forms: a database file choice for the SQLite
 * type, or a raw connection string for any other type. On save, the chosen value is rebuilt,
 * encrypted with the tenant AES key and IV, and written back through the datasource repository.
 * OnParametersSet loads state only when the dialog goes from closed to open, so edits survive
 * re-renders while it stays open. Save raises OnSaved and then OnClose, and any exception is shown
 * as the error message instead.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Models;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs
{
    /// <summary>
    /// Edit dialog for data sources.
    /// SQLite sources show a database picker; other types show connection string textarea.
    /// </summary>
    public partial class MddEditDataSourceDialog : ComponentBase
    {
        [Parameter]
        public bool IsOpen { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public TblEtlDatasource DataSource { get; set; }

        [Parameter]
        public EventCallback OnSaved { get; set; }

        [Inject]
        private MddProjectState ProjectState { get; set; }

        /// <summary>
        /// These are working copies of the edited fields, filled from DataSource when the dialog
        /// opens and sent to storage only by Save.
        /// </summary>
        private string _type = "SQLSERVER";
        private string _description;
        private string _connectionString = string.Empty;
        private string _selectedDatabase = string.Empty;
        private string[] _connectorTypes = Array.Empty<string>();
        private string[] _availableDatabases = Array.Empty<string>();
        private string _errorMessage;
        /// <summary>
        /// Holds IsOpen from the previous parameter pass so the closed-to-open transition can be
        /// detected.
        /// </summary>
        private bool _wasOpen;

        private const string SqliteType = "SQLITE";

        /// <summary>
        /// The comparison ignores case, so a stored type of "sqlite" also gets the database picker.
        /// </summary>
        private bool _isSqlite => string.Equals(_type, SqliteType, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A SQLite source needs a picked database file, and every other type needs a connection
        /// string that is not blank.
        /// </summary>
        private bool CanSave
        {
            get
            {
                if (_isSqlite)
                    return !string.IsNullOrWhiteSpace(_selectedDatabase);

                return !string.IsNullOrWhiteSpace(_connectionString);
            }
        }

        protected override void OnParametersSet()
        {
            // Loads only on the pass where IsOpen turns true with a data source present, so later
            // parameter updates while open do not overwrite the user's edits.
            if (IsOpen && !_wasOpen && DataSource != null)
            {
                _type = DataSource.DatasourceType;
                _description = DataSource.Description;
                _errorMessage = null;

                _connectorTypes = valdetor.Engine.TranformData.ValdetorTransformConnectorFactory.GetAllConnectorNames();
                _availableDatabases = LoadAvailableDatabases();

                // Decrypt connection string
                try
                {
                    var decrypted = valdetor.Compress.EncryptionAesHelper.DecryptStringToString(
                        DataSource.ConnectionString,
                        TenantStorageHelper.AesEncryptionKey,
                        TenantStorageHelper.AesEncryptionIv);

                    // _type was just set from DataSource, so this branch follows the stored type.
                    if (_isSqlite)
                    {
                        // Parse DataSource={path} to extract just the file name
                        _selectedDatabase = ExtractDatabaseFileName(decrypted);
                        _connectionString = string.Empty;
                    }
                    else
                    {
                        _connectionString = decrypted;
                        _selectedDatabase = string.Empty;
                    }
                }
                catch (FormatException)
                {
                    _connectionString = string.Empty;
                    _selectedDatabase = string.Empty;
                    _errorMessage = "Could not decrypt the stored connection string.";
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    _connectionString = string.Empty;
                    _selectedDatabase = string.Empty;
                    _errorMessage = "Could not decrypt the stored connection string.";
                }
            }

            // This is updated on every pass, including while closed, so reopening the dialog
            // reloads from the data source.
            _wasOpen = IsOpen;
        }

        /// <summary>
        /// Scans the tenant's databases directory for .db files and returns their file names.
        /// </summary>
        private string[] LoadAvailableDatabases()
        {
            var dir = ProjectState.DatabasesDirectoryPath;
            if (!Directory.Exists(dir))
                return Array.Empty<string>();

            var dbDir = new DirectoryInfo(dir);
            // Only the top directory is searched, and only the file names are kept and sorted.
            // BuildSqliteConnectionString adds the directory back on save.
            return dbDir.GetFiles("*.db")
                .Select(f => f.Name)
                .OrderBy(n => n)
                .ToArray();
        }

        /// <summary>
        /// Extracts the database file name from a connection string like "DataSource=/Users/.../db/foo.db"
        /// </summary>
        private static string ExtractDatabaseFileName(string connectionString)
        {
            const string prefix = "DataSource=";
            // For example, "DataSource=/data/db/foo.db" yields "foo.db". Any other prefix, such as
            // "Data Source=" with a space, yields an empty name, which keeps CanSave false until a
            // database is picked.
            if (connectionString.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                var path = connectionString.Substring(prefix.Length);
                return Path.GetFileName(path);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a full connection string from just the database file name.
        /// </summary>
        private string BuildSqliteConnectionString(string databaseFileName)
        {
            // With DatabasesDirectoryPath "/data/db" and "foo.db", this returns
            // "DataSource=/data/db/foo.db", the form that ExtractDatabaseFileName reads back.
            var fullPath = Path.Combine(ProjectState.DatabasesDirectoryPath, databaseFileName);
            return $"DataSource={fullPath}";
        }

        private async Task Save()
        {
            if (!CanSave || DataSource == null)
                return;

            try
            {
                // With no tenant selected there is no database to write to, so the dialog stays
                // open and shows no message.
                if (!ProjectState.IsTenantSelected)
                    return;

                var tenantDbPath = ProjectState.TenantDatabasePath;
                var repo = new EtlDatasourceRepository(
                    new Common.Database.ValdetorDataDesignerDatabase(tenantDbPath));

                string connectionStringToStore;
                if (_isSqlite)
                {
                    connectionStringToStore = BuildSqliteConnectionString(_selectedDatabase);
                }
                else
                {
                    connectionStringToStore = _connectionString;
                }

                var encryptedConnectionString = valdetor.Compress.EncryptionAesHelper.EncryptStringToString(
                    connectionStringToStore,
                    TenantStorageHelper.AesEncryptionKey,
                    TenantStorageHelper.AesEncryptionIv);

                // DataSource.DatasourceName selects the record to update, and this dialog does not
                // change the name.
                repo.Update(DataSource.DatasourceName, _type, encryptedConnectionString, _description);

                // OnSaved is raised first, then OnClose. If either one throws, the catch shows its
                // message and the dialog stays open.
                await OnSaved.InvokeAsync();
                await OnClose.InvokeAsync();
            }
            catch (Exception ex)
            {
                _errorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Closes without saving, and the working fields are reloaded the next time the dialog
        /// opens.
        /// </summary>
        private async Task Cancel()
        {
            await OnClose.InvokeAsync();
        }
    }
}
