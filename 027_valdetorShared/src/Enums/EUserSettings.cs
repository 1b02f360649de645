/*
 * Identifies user settings and, in EUserTenantSettings, user-tenant settings; the Display
 * attributes give each user setting a readable name and, for two of them, a description.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Shared.Enums
{
    public enum EUserSettings
    {
        [Display(Name = "Hold the value of the last used user tenant for user")]
        LastUsedTenant,
        [Display(Name = "Default User Department", Description = "The name of the default user department")]
        DefaultUserDepartment,
        [Display(Name = "Last Used Global ProcessMap Settings", Description = "Last used settings for global process map")]
        LastUsedGlobalProcessMap
    }

    public enum EUserTenantSettings
    {
        DefaultDepartment,
        LastUsedDepartment
    }
}
