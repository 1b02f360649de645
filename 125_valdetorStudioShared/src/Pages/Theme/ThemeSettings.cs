using valdetor.Studio.Shared.Services.SettingsService;
using valdetor.Studio.Shared.Components.Theme.ChartColor;
using valdetor.Studio.Shared.Components.Theme.ApplicationTimeout;
using valdetor.Studio.Shared.Components.Theme.Security;
using valdetor.Studio.Shared.Components.Theme.TeamsBot;
using valdetor.Studio.Shared.Components.Theme.CopilotService;
using valdetor.Studio.Shared.Components.Settings.EmailService;
using valdetor.Studio.Shared.Components.Theme.NumberFormat;
using valdetor.Studio.Shared.Components.Theme.Currency;
using valdetor.Studio.Shared.Components.Theme.DateFormat;
using valdetor.Studio.Shared.Components.Theme.Regional;
using valdetor.Studio.Shared.Components.Theme.TimeZone;
using valdetor.Studio.Shared.Components.Theme.ApplicationColors;
using valdetor.Studio.Shared.Components.Theme.ApplicationLogo;
using valdetor.Studio.Shared.Components.Theme.BackupSettings;
using valdetor.Studio.Shared.Components.Theme.GlobalApiKeys;
using valdetor.Studio.Shared.Components.Theme.AdvanceSettings;
using valdetor.Studio.Shared.Components.Theme.GeneralSettings;
using valdetor.Studio.Helpers;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.Shared.Components.Theme.Templates;
using System;

namespace valdetor.Studio.Shared.Pages.Theme
{
    /// <summary>
    /// Values are implicit and run from GeneralSettings = 0 to Templates = 17. Several names also
    /// appear in SettingItems at other numbers. For example, Regional is 6 here and 2 there, and
    /// Currency is 8 here and 4 there. Map between the two by name, never by cast.
    /// </summary>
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
