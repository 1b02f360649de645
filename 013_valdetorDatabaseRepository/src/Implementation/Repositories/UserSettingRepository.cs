/*
 * Stores per-user name/value settings through the context and saves each change as soon as it is
 * made. Save looks up an existing row by user and setting name, then either inserts the given
 * entity or copies its value and category onto the tracked row. None of these methods consult
 * Permissions.
 */
using valdetor.DatabaseRepository.Models;
using Serilog;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class UserSettingRepository : RepositoryPermissioned<TblUserSetting>
	{
		public UserSettingRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		public TblUserSetting AddUserSetting(System.Guid userId, string settingName, string settingValue, string category = null)
		{
			var newUserSettings = new TblUserSetting()
			{
				UserId = userId,
				SettingName = settingName,
				SettingValue = settingValue,
				Category = category
			};

			return Add(newUserSettings);
		}

		public TblUserSetting Add(TblUserSetting newUserSetting)
		{
			Context.TblUserSettings.Add(newUserSetting);
			Context.SaveChanges();
			return newUserSetting;
		}

		public TblUserSetting Update(TblUserSetting newUserSetting)
		{
			Context.TblUserSettings.Update(newUserSetting);
			Context.SaveChanges();
			return newUserSetting;
		}

		/// <summary>
		/// Deletes only the first row that matches user and name; returns false and saves nothing
		/// when there is no match.
		/// </summary>
		public bool Remove(System.Guid userId, string settingName)
		{
			var userSetting = GetUserSetting(userId, settingName);

			if (userSetting != null)
			{
				Context.TblUserSettings.Remove(userSetting);
				Context.SaveChanges();
				return true;
			}

			return false;
		}

		/// <summary>
		/// When a row already exists, the tracked existing row is returned, not the passed object,
		/// and the passed entity's other fields are ignored; callers should use the return value.
		/// </summary>
		public TblUserSetting Save(TblUserSetting newUserSetting)
		{
			var existingSetting = GetUserSetting(newUserSetting.UserId, newUserSetting.SettingName);
			if (existingSetting == null)
			{
				Add(newUserSetting);
			}
			else
			{
				existingSetting.SettingValue = newUserSetting.SettingValue;
				existingSetting.Category = newUserSetting.Category;
				return Update(existingSetting);
			}

			return newUserSetting;
		}

		public TblUserSetting GetUserSetting(System.Guid userId, string settingName)
		{
			var settings = Context.TblUserSettings.Where(p => p.UserId == userId && p.SettingName == settingName).FirstOrDefault();
			return settings;
		}

		/// <summary>
		/// Returns every row with this user and name, whereas GetUserSetting and Remove act on the
		/// first match only.
		/// </summary>
		public IEnumerable<TblUserSetting> GetUserSettings(System.Guid userId, string settingName)
		{
			var settings = Context.TblUserSettings.Where(p => p.UserId == userId && p.SettingName == settingName).ToList();
			return settings;
		}


		public TblUserSetting[] GetAllUserSettings(System.Guid userId)
		{
			var tblUserSettings = Context.TblUserSettings.Where(p => p.UserId == userId).ToArray();
			return tblUserSettings;
		}
	}
}
