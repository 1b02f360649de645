using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.SettingService.Settings
{
    /// <summary>
    /// Interface of a User Settings service
    /// </summary>
    public interface IUserSettingsService
    {
        /// <summary>
        /// Updates the user setting.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="settingValue">The setting value.</param>
        TblUserSetting UpdateUserSetting(Guid userId, string settingName, object settingValue);

        /// <summary>
        /// Gets the user setting.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="settingName">Name of the setting.</param>
        TblUserSetting GetUserSetting(Guid userId, string settingName);

        /// <summary>
        /// Adds the user setting.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="settingValue">The setting value.</param>
        TblUserSetting AddUserSetting(Guid userId, string settingName, object settingValue);

        /// <summary>
        /// Removes the user setting.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="settingName">Name of the setting.</param>
        void RemoveUserSetting(Guid userId, string settingName);
    }
}
