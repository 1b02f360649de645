using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository for managing server settings.
    /// </summary>
    public class ServerSettingRepository : RepositoryPermissioned<TblServerSetting>
    {
        public ServerSettingRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        /// <summary>
        /// Adds a new server setting to the database.
        /// </summary>
        /// <param name="serverSetting">The server setting entity to add</param>
        public async Task AddServerSettingAsync(TblServerSetting serverSetting)
        {
            // DateCreated is always overwritten with the current UTC time, replacing any value the
            // caller set.
            serverSetting.DateCreated = DateTime.UtcNow;
            Context.TblServerSettings.Add(serverSetting);
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Adds a new server setting to the database.
        /// </summary>
        /// <param name="serverSetting">The server setting entity to add</param>
        public void AddServerSetting(TblServerSetting serverSetting)
        {
            serverSetting.DateCreated = DateTime.UtcNow;
            Context.TblServerSettings.Add(serverSetting);
            Context.SaveChanges();
        }

        /// <summary>
        /// Updates an existing server setting in the database.
        /// </summary>
        /// <param name="serverSetting">The server setting entity to update</param>
        public async Task UpdateServerSettingAsync(TblServerSetting serverSetting)
        {
            // A default DateCreated means the caller did not carry it over; filling it avoids
            // writing the default value back over the row.
            if (serverSetting.DateCreated == default(DateTime))
            {
                serverSetting.DateCreated = DateTime.UtcNow;
            }
            serverSetting.DateModified = DateTime.UtcNow;
            // Update marks every column as modified, so all fields on the passed object are
            // written, not just changed ones.
            Context.TblServerSettings.Update(serverSetting);
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Updates an existing server setting in the database.
        /// </summary>
        /// <param name="serverSetting">The server setting entity to update</param>
        public void UpdateServerSetting(TblServerSetting serverSetting)
        {
            if (serverSetting.DateCreated == default(DateTime))
            {
                serverSetting.DateCreated = DateTime.UtcNow;
            }
            serverSetting.DateModified = DateTime.UtcNow;
            Context.TblServerSettings.Update(serverSetting);
            Context.SaveChanges();
        }

        /// <summary>
        /// Retrieves a server setting by its key.
        /// </summary>
        /// <param name="settingKey">The unique key identifying the setting</param>
        /// <returns>The server setting entity if found, null otherwise</returns>
        public async Task<TblServerSetting?> GetServerSettingAsync(string settingKey)
        {
            // Returns a tracked entity, so changes to it are persisted by the next SaveChanges on
            // this context.
            return await Context.TblServerSettings
                .FirstOrDefaultAsync(s => s.SettingKey == settingKey);
        }

        /// <summary>
        /// Retrieves a server setting by its key.
        /// </summary>
        /// <param name="settingKey">The unique key identifying the setting</param>
        /// <returns>The server setting entity if found, null otherwise</returns>
        public TblServerSetting? GetServerSetting(string settingKey)
        {
            return Context.TblServerSettings
                .FirstOrDefault(s => s.SettingKey == settingKey);
        }

        /// <summary>
        /// Gets the value as a string, or the default value if the setting does not exist.
        /// </summary>
        public string? GetServerSettingValueAsString(string settingKey, string? defaultValue)
        {
            TblServerSetting? settingValue = Context.TblServerSettings
                .FirstOrDefault(s => s.SettingKey == settingKey);

            if (settingValue == null)
            {
                // The default is returned only when no row exists; a row whose value is null
                // returns null, not the default.
                return defaultValue;
            }

            return settingValue.SettingValue;
        }

        /// <summary>
        /// Retrieves all server settings from the database.
        /// </summary>
        /// <returns>A list of all server setting entities</returns>
        public async Task<List<TblServerSetting>> GetAllServerSettingsAsync()
        {
            return await Context.TblServerSettings.ToListAsync();
        }

        /// <summary>
        /// Retrieves all server settings from the database.
        /// </summary>
        /// <returns>A list of all server setting entities</returns>
        public List<TblServerSetting> GetAllServerSettings()
        {
            return Context.TblServerSettings.ToList();
        }

        /// <summary>
        /// Deletes a server setting by its key.
        /// </summary>
        /// <param name="settingKey">The unique key identifying the setting to delete</param>
        public async Task DeleteSettingAsync(string settingKey)
        {
            // ExecuteDeleteAsync runs straight against the database, bypassing the change tracker,
            // and does nothing when no row matches.
            await Context.TblServerSettings
                .Where(s => s.SettingKey == settingKey)
                .ExecuteDeleteAsync();
        }

        /// <summary>
        /// Atomically deletes the row only when its value matches. Returns true if a row was removed;
        /// false otherwise. Uses SQL DELETE WHERE SettingValue = X, which is atomic at the database layer.
        /// </summary>
        /// <param name="settingKey">The unique key identifying the setting to delete.</param>
        /// <param name="expectedValue">The value the row must hold to be deleted.</param>
        /// <returns>True if the row was deleted; false otherwise.</returns>
        public bool DeleteSettingWithValue(string settingKey, string expectedValue)
        {
            // Both key and value are in one DELETE statement, so the row is removed only if it
            // still holds the expected value when the statement runs; a changed value yields zero
            // rows.
            var rowsAffected = Context.TblServerSettings
                .Where(s => s.SettingKey == settingKey && s.SettingValue == expectedValue)
                .ExecuteDelete();

            return rowsAffected > 0;
        }

        /// <summary>
        /// Deletes a server setting by its key.
        /// </summary>
        /// <param name="settingKey">The unique key identifying the setting to delete</param>
        public void DeleteSetting(string settingKey)
        {
            // Loads the entity first and removes it through the change tracker, unlike the async
            // version, which deletes directly in SQL.
            var serverSetting = Context.TblServerSettings
                .FirstOrDefault(s => s.SettingKey == settingKey);

            if (serverSetting != null)
            {
                Context.TblServerSettings.Remove(serverSetting);
                Context.SaveChanges();
            }
        }
    }
}
