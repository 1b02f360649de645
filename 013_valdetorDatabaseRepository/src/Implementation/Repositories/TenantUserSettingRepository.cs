/*
 * Stores settings for a user within a tenant, identified by UserId, TenantId and SettingName, in
 * TblTenantUserSettings. Save decides between Add and Update by first looking up that triple
 * through GetTenantUserSetting. Every write calls SaveChanges right away. FillUserSettings
 * replaces a user's loaded collection with that user's rows from every tenant.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using System;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class TenantUserSettingRepository : RepositoryPermissioned<TblTenantUserSetting>
    {
        public TenantUserSettingRepository(
            ValdetorContext context,
            PermissionProfile permissions)
            : base(context, permissions)
        {
        }

        /// <summary>
        /// Delegates to Add, so the row gets DateCreated and is saved at once. There is no
        /// existing-row check, so calling this twice for the same triple inserts two rows; Save is
        /// the lookup-first path.
        /// </summary>
        public TblTenantUserSetting AddUserSetting(
            Guid userId,
            Guid TenantId,
            string settingName,
            string settingValue,
            string category = null)
        {
            var userSetting = new TblTenantUserSetting
            {
                UserId = userId,
                TenantId = TenantId,
                SettingName = settingName,
                SettingValue = settingValue,
                Category = category
            };

            return Add(userSetting);
        }

        public TblTenantUserSetting Add(TblTenantUserSetting newTenantUserSetting)
        {
            newTenantUserSetting.DateCreated = DateTime.UtcNow;

            Context.TblTenantUserSettings.Add(newTenantUserSetting);
            Context.SaveChanges();

            return newTenantUserSetting;
        }

        /// <summary>
        /// Only SettingValue is copied onto the stored row; Category and other fields of the
        /// argument are not applied. The result is the argument itself, not the tracked row, or
        /// null when no row matches the triple.
        /// </summary>
        public TblTenantUserSetting Update(TblTenantUserSetting newTenantUserSetting)
        {
            TblTenantUserSetting userSetting = GetTenantUserSetting(newTenantUserSetting.UserId, newTenantUserSetting.TenantId, newTenantUserSetting.SettingName);
            if (userSetting != null)
            {
                userSetting.SettingValue = newTenantUserSetting.SettingValue;

                Context.TblTenantUserSettings.Update(userSetting);
                Context.SaveChanges();

                return newTenantUserSetting;
            }

            return null;
        }

        /// <summary>
        /// Unlike the entity overload, a missing triple makes this overload throw instead of
        /// returning null.
        /// </summary>
        public TblTenantUserSetting Update(Guid userId, Guid tenantId, string settingName, string value)
        {
            TblTenantUserSetting tenantUserSetting = GetTenantUserSetting(userId, tenantId, settingName);

            if (tenantUserSetting != null)
            {
                tenantUserSetting.DateCreated = DateTime.UtcNow;
                tenantUserSetting.SettingValue = value;

                Context.TblTenantUserSettings.Update(tenantUserSetting);
                Context.SaveChanges();
                return tenantUserSetting;
            }
            throw new Exception("Setting " + settingName + " not found");
        }

        /// <summary>
        /// Removes the first row matching the triple and returns true, or returns false when none
        /// exists.
        /// </summary>
        public bool Remove(Guid userId, Guid tenantId, string settingName)
        {
            TblTenantUserSetting tenantUserSetting = GetTenantUserSetting(userId, tenantId, settingName);

            if (tenantUserSetting != null)
            {
                Context.TblTenantUserSettings.Remove(tenantUserSetting);
                Context.SaveChanges();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The argument is returned in both branches. In the update branch it stays untracked, and
        /// only its SettingValue reaches the stored row.
        /// </summary>
        public TblTenantUserSetting Save(TblTenantUserSetting newTenantUserSetting)
        {
            if (GetTenantUserSetting(newTenantUserSetting.UserId, newTenantUserSetting.TenantId, newTenantUserSetting.SettingName) == null)
            {
                Add(newTenantUserSetting);
            }
            else
            {
                Update(newTenantUserSetting);
            }
            return newTenantUserSetting;
        }

        public TblTenantUserSetting GetTenantUserSetting(Guid userId, Guid tenantId, string settingName)
        {
            // Returns the first match, with no ordering applied, or null.
            var userSetting = Context.TblTenantUserSettings
                .Where(p => p.UserId == userId && p.TenantId == tenantId && p.SettingName == settingName )
                .FirstOrDefault();

            return userSetting;
        }

        /// <summary>
        /// This can return more than one row for the same triple, since Add does not prevent
        /// duplicates.
        /// </summary>
        public System.Collections.Generic.IEnumerable<TblTenantUserSetting> GetTenantUserSettings(Guid userId, Guid tenantId, string settingName)
        {
            var userSettings = Context.TblTenantUserSettings
                .Where(p => p.UserId == userId && p.TenantId == tenantId && p.SettingName == settingName).ToList();

            return userSettings;
        }

        /// <summary>
        /// The parameters come in the order tenantId, userId, the reverse of the other lookups
        /// here.
        /// </summary>
        public TblTenantUserSetting[] GetUserSettingsForTenant(Guid tenantId, Guid userId)
        {
            return Context.TblTenantUserSettings
                .Where(p => p.UserId == userId && p.TenantId == tenantId).ToArray();
        }

        /// <summary>
        /// Filters by user only, so rows from every tenant are returned.
        /// </summary>
        public TblTenantUserSetting[] GetAllTenantUserSettings(Guid userId)
        {
            return Context.TblTenantUserSettings
                .Where(p => p.UserId == userId).ToArray();
        }

        public void FillUserSettings(TblUser currentUser)
        {
            TblTenantUserSetting[] settings = GetAllTenantUserSettings(currentUser.UserId);
            // The collection is cleared first, so afterwards it holds exactly the user's stored
            // rows across all tenants; a null currentUser throws before anything is read.
            currentUser.TblTenantUserSettings.Clear();
            foreach (TblTenantUserSetting setting in settings)
            {
                currentUser.TblTenantUserSettings.Add(setting);
            }
        }
    }
}
