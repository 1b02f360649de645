using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Class AppSettingsKey.
	/// </summary>
	public static class AppSettingsKey
    {
        /// <summary>
        /// The application shell colors
        /// </summary>
        public static string AppShellColors = "AppShellColors";
        /// <summary>
        /// The application user interface colors
        /// </summary>
        public static string AppUIColors = "AppUIColors";
        /// <summary>
        /// The application chart colors
        /// </summary>
        public static string AppChartColors = "AppChartColors";
        /// <summary>
        /// The application logo
        /// </summary>
        public static string AppLogo = "AppLogo";
        /// <summary>
        /// The system apps
        /// </summary>
        public static string Apps = "Apps";
    }

    /// <summary>
    /// Class AppSettingRepository.
    /// </summary>
    /// <seealso cref="RepositoryPermissioned{TblAppSetting}" />
    public class AppSettingRepository : RepositoryPermissioned<TblAppSetting>
    {
	    /// <summary>
	    /// Initializes a new instance of the <see cref="AppSettingRepository" /> class.
	    /// </summary>
	    /// <param name="context">The context.</param>
	    /// <param name="permissions">The permissions.</param>
	    public AppSettingRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {

        }

	    /// <summary>
	    /// Adds the setting.
	    /// </summary>
	    /// <param name="appSetting">The application setting.</param>
	    /// <returns>Task&lt;TblAppSetting&gt;.</returns>
	    public async Task<TblAppSetting> AddSettingAsync(TblAppSetting appSetting)
        {
            // This overload never sets CreatedBy, so a caller passing its own entity must fill it;
            // the keyed overload below does.
            appSetting.DateCreated = DateTime.UtcNow;
            Context.TblAppSettings.Add(appSetting);
            await Context.SaveChangesAsync();

            return appSetting;
        }

        /// <summary>
        /// Updates the setting.
        /// </summary>
        /// <param name="appSetting">The application setting.</param>
        /// <returns>Task&lt;TblAppSetting&gt;.</returns>
        public async Task<TblAppSetting> UpdateSettingAsync(TblAppSetting appSetting)
        {
            // Fails before any change is written when there is no permission profile or it has no
            // user id, so every update records who made it.
            ArgumentNullException.ThrowIfNull(Permissions?.UserId);
            appSetting.ModifiedBy = Permissions.UserId;
            appSetting.DateModified = DateTime.UtcNow;

            // Update marks every column modified, so the whole entity is written, not just the
            // value.
            Context.TblAppSettings.Update(appSetting);
            await Context.SaveChangesAsync();

            return appSetting;
        }

	    /// <summary>
	    /// Adds the setting.
	    /// </summary>
	    /// <param name="appId">The application identifier.</param>
	    /// <param name="settingKey">The setting key.</param>
	    /// <param name="settingName">Name of the setting.</param>
	    /// <param name="category">The category.</param>
	    /// <param name="settingDescription">The setting description.</param>
	    /// <param name="settingValue">The setting value.</param>
	    /// <param name="settingType">Type of the setting.</param>
	    /// <returns>Task&lt;TblAppSetting&gt;.</returns>
	    public async Task<TblAppSetting> AddSettingAsync(Guid appId, string settingKey, string settingName, string category, string settingDescription, string settingValue, string settingType)
        {
            ArgumentNullException.ThrowIfNull(Permissions?.UserId);

            var appSetting = new TblAppSetting()
            {
                AppId = appId,
                SettingKey = settingKey,
                SettingName = settingName,
                Category = category,
                SettingDescription = settingDescription,
                SettingValue = settingValue,
                SettingType = settingType,
                CreatedBy = Permissions.UserId,
                DateCreated = DateTime.UtcNow
            };

            // DateCreated is set again inside the called overload, so the value given here is
            // replaced.
            return await AddSettingAsync(appSetting);
        }

	    /// <summary>
	    /// Updates the setting.
	    /// </summary>
	    /// <param name="appId">The application identifier.</param>
	    /// <param name="settingKey">The setting key.</param>
	    /// <param name="settingValue">The setting value.</param>
	    /// <returns>Task&lt;TblAppSetting&gt;.</returns>
	    /// <exception cref="System.ArgumentException"></exception>
	    public async Task<TblAppSetting> UpdateSettingAsync(Guid appId, string settingKey, string settingValue)
        {
            ArgumentNullException.ThrowIfNull(Permissions?.UserId);

            // Lookup is by app and key with FirstOrDefault; if duplicate keys exist, only one of
            // them is changed.
            var appSetting = await GetSettingAsync(appId, settingKey);

            if (appSetting == null)
            {
                // A missing setting is an error here, unlike the getters, which return null or a
                // default.
                throw new ArgumentException($"Setting with key {settingKey} not found for app {appId}");
            }

            appSetting.SettingValue = settingValue;
            // These two fields are set again by the called overload; setting them here has no
            // further effect.
            appSetting.ModifiedBy = Permissions.UserId;
            appSetting.DateModified = DateTime.UtcNow;

            return await UpdateSettingAsync(appSetting);
        }

	    /// <summary>
	    /// Gets the setting.
	    /// </summary>
	    /// <param name="appId">The application identifier.</param>
	    /// <param name="settingKey">The setting key.</param>
	    /// <returns>Task&lt;TblAppSetting&gt;.</returns>
	    public async Task<TblAppSetting> GetSettingAsync(Guid appId, string settingKey)
        {
            var appSetting = await Context.TblAppSettings.FirstOrDefaultAsync(t => t.AppId == appId && t.SettingKey == settingKey);

            return appSetting;
        }

        /// <summary>
        /// Gets the setting.
        /// </summary>
        /// <param name="appId">The application id.</param>
        /// <param name="settingKey">The setting key.</param>
        /// <returns>TblAppSetting.</returns>
        public TblAppSetting GetSetting(Guid appId, string settingKey)
        {
            var appSetting = Context.TblAppSettings.FirstOrDefault(t => t.AppId == appId && t.SettingKey == settingKey);

            return appSetting;
        }

        /// <summary>
        /// Gets the setting value as string.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <param name="settingKey">The setting key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>String.</returns>
        public String GetSettingValueAsString(Guid appId, string settingKey, string defaultValue)
        {
            // A stored null value also yields the default, not only a missing row.
            return GetSetting(appId, settingKey)?.SettingValue ?? defaultValue;
        }

        /// <summary>
        /// Removes the settings.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <returns>Task.</returns>
        public async Task RemoveSettingsAsync(Guid appId)
        {
            var query = Context.TblAppSettings.Where(t => t.AppId == appId);

            // Skips SaveChanges when there is nothing to delete; the Any check runs one extra
            // query.
            if (query.Any())
            {
                Context.TblAppSettings.RemoveRange(query);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Deletes the setting.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <param name="settingKey">The setting key.</param>
        /// <returns>Task.</returns>
        public async Task DeleteSettingAsync(Guid appId, string settingKey)
        {
            var tblAppSetting = await Context.TblAppSettings.FirstOrDefaultAsync(t => t.AppId == appId && t.SettingKey == settingKey);

            // Deleting a key that does not exist is a silent no-op.
            if (tblAppSetting != null)
            {
                Context.TblAppSettings.Remove(tblAppSetting);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Gets the settings for app.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <returns>TblAppSetting[].</returns>
        public TblAppSetting[] GetSettingsForApp(Guid appId)
        {
            // Ordering is done in the database, so the order of Category and SettingName follows
            // the database collation.
            var query = Context.TblAppSettings.Where(t => t.AppId == appId).OrderBy(t => t.Category).ThenBy(t => t.SettingName);
            return query.ToArray();
        }
    }
}
