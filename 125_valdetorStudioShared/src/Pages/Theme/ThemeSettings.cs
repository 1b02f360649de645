/*
 * Eighteen theme settings sections, from general and advanced groups through branding, regional
 * formats, services and security to chart palettes and templates. They are numbered 0 to 17 in
 * order.
 */
using valdetor.Studio.Helpers;
using valdetor.Engine.EnrichmentAPI;
using System;

namespace valdetor.Studio.Shared.Pages.Theme
{
    public enum ThemeSettings
    {
        GeneralSettings,
        AdvanceSettings,
        GlobalApiKeys,
        BackupSettings,
        ApplicationLogo,
        ApplicationColors,
        Regional,
        TimeZone,
        Currency,
        NumberFormat,
        DateFormat,
        EmailService,
        CopilotService,
        TeamsBot,
        SecuritySettings,
        ApplicationTimeout,
        ChartColorPalettes,
        Templates
    }
}
