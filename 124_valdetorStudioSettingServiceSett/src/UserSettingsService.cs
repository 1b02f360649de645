using System.Text.Json;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.SettingService.Settings
{
    /// <summary>
    /// Stores per-user preferences as JSON text, one record per user and setting name.
    /// </summary>
    public class UserSettingsService : IUserSettingsService
    {
        private readonly ValdetorDbService valdetorDbService;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSettingsService"/> class.
        /// </summary>
        /// <param name="valdetorDbService">The valdetor database service.</param>
        public UserSettingsService(ValdetorDbService valdetorDbService)
        {
            this.valdetorDbService = valdetorDbService;
        }

        /// <summary>
        /// Adds the user setting.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="settingValue">The setting value.</param>
        public TblUserSetting AddUserSetting(Guid userId, string settingName, object settingValue)
        {
            // The value is JSON-serialized, so a string "dark" is stored as "\"dark\"" and callers
            // must deserialize on read.
            return valdetorDbService.Database.UserSettings.AddUserSetting(userId, settingName, JsonSerializer.Serialize(settingValue), null);
        }

        /// <summary>
        /// Gets the user setting.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="settingName">Name of the setting.</param>
        public TblUserSetting GetUserSetting(Guid userId, string settingName)
        {
            return valdetorDbService.Database.UserSettings.GetUserSetting(userId, settingName);
        }

        /// <summary>
        /// Removes the user setting.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="settingName">Name of the setting.</param>
        public void RemoveUserSetting(Guid userId, string settingName)
        {
            valdetorDbService.Database.UserSettings.Remove(userId, settingName);
        }

        /// <summary>
        /// Updates the user setting.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="settingValue">The setting value.</param>
        public TblUserSetting UpdateUserSetting(Guid userId, string settingName, object settingValue)
        {
            // Reading before writing makes this an upsert: update if present, insert otherwise.
            var tblUserSetting = GetUserSetting(userId, settingName);

            if (tblUserSetting != null)
            {
                // Only the value changes; the record keeps its id and name.
                tblUserSetting.SettingValue = JsonSerializer.Serialize(settingValue);

                return valdetorDbService.Database.UserSettings.Update(tblUserSetting);
            }

            // Two concurrent calls can both miss the lookup and both insert.
            return AddUserSetting(userId, settingName, settingValue);
        }
    }
}
