/*
 * Maps server settings between the database row type TblServerSetting and the ServerSetting type
 * the settings helpers work with, in both directions. Reading copies every field unchanged, while
 * writing requires the mandatory fields to be set and stamps the modification time.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.SettingService.Settings;

namespace valdetor.Studio.Helpers.Translators
{
	/// <summary>
	/// Class that handles translation between two data types within the valdetor Studio application
	/// </summary>
	public static class ServerSettingTranslator
	{
		/// <summary>
		/// Translate an internal TblServerSetting class to a public ServerSetting class
		/// </summary>
		/// <param name="ss"></param>
		/// <returns></returns>
		public static ServerSetting Translate(TblServerSetting ss)
		{
			// Copies fields verbatim with no null checks; an encrypted row keeps its ciphertext,
			// since no decryption happens here.
			ServerSetting setting = new ServerSetting
			{
				Category = ss.Category,
				DateCreated = ss.DateCreated,
				DateModified = ss.DateModified,
				ModifiedBy = ss.ModifiedBy,
				SettingDescription = ss.SettingDescription,
				SettingSelectedItem = ss.SettingSelectedItem,
				SettingKey = ss.SettingKey,
				SettingName = ss.SettingName,
				SettingType = ss.SettingType,
				SettingValue = ss.SettingValue,
				IsEncrypted = ss.IsEncrypted
			};
			return setting;
		}

		/// <summary>
		/// Translate a public ServerSetting to the internal TblServerSetting Model
		/// </summary>
		/// <param name="serverSetting"></param>
		/// <returns></returns>
		public static TblServerSetting Translate(ServerSetting serverSetting)
		{
			// Category, SettingKey, SettingName, SettingType and SettingValue must be non-null;
			// the first null one raises ArgumentNullException carrying that property's name.
			ArgumentNullException.ThrowIfNull(serverSetting.Category, nameof(serverSetting.Category));
			ArgumentNullException.ThrowIfNull(serverSetting.SettingKey, nameof(serverSetting.SettingKey));
			ArgumentNullException.ThrowIfNull(serverSetting.SettingName, nameof(serverSetting.SettingName));
			ArgumentNullException.ThrowIfNull(serverSetting.SettingType, nameof(serverSetting.SettingType));
			ArgumentNullException.ThrowIfNull(serverSetting.SettingValue, nameof(serverSetting.SettingValue));

			// DateModified is always overwritten with the current UTC time, so any value the
			// caller set is discarded; DateCreated is copied as given.
			var tblSetting = new TblServerSetting
			{
				Category = serverSetting.Category,
				DateCreated = serverSetting.DateCreated,
				DateModified = DateTime.UtcNow,
				ModifiedBy = serverSetting.ModifiedBy,
				SettingDescription = serverSetting.SettingDescription,
				SettingKey = serverSetting.SettingKey,
				SettingSelectedItem = serverSetting.SettingSelectedItem,
				SettingName = serverSetting.SettingName,
				SettingType = serverSetting.SettingType,
				SettingValue = serverSetting.SettingValue,
				IsEncrypted = serverSetting.IsEncrypted
			};
			return tblSetting;
		}
	}
}
