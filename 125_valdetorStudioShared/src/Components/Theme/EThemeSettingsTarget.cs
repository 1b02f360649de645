/*
 * Three scopes theme settings can target: project, tenant or server.
 */
namespace valdetor.Studio.Shared.Components.Theme
{
    public enum EThemeSettingsTarget
    {
        Project,
        Tenant,
        Server
    }
}
