/*
 * Builds a slide-in panel for editing the current app's theme: shell colors, UI colors, chart
 * colors and the app logo. When ApplicationState raises its theme-flyout event,
 * OpenAppThemeEditorFlyout captures the current app and InitSettings loads each setting group from
 * the database, keeping a snapshot of each group's starting values. Color edits, resets and
 * imports are pushed straight into the shared ApplicationTheme and followed by
 * RefreshApplicationTheme, so the running app previews them before anything is stored. Save
 * compares each group with its snapshot, rewrites only the groups that differ, and then UpdateUI
 * makes the saved values the new snapshots and closes the panel.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Exceptions;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.ExportData;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Components.ColorPalette;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Toast;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Text.Json;
using valdetor.SolutionIO.MCL;
using valdetor.ComponentBus;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    /// <summary>
    /// Subscribes to the open event in OnInitialized and unsubscribes in Dispose. Every other
    /// handler assumes the flyout has been opened at least once, because the snapshots and arrays
    /// it reads are filled by InitSettings.
    /// </summary>
    public class AppThemeEditorFlyout : ComponentBase, IDisposable
    {
        /// <summary>
        /// Supplies the current app, the open event, the logo URLs, the theme refresh and the
        /// action log. It must be set before OnInitialized runs, because the subscription
        /// dereferences it straight away.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required ClipboardService Clipboard { get; set; }

        [Inject]
        public required ExportDataJsInterop ExportDataService { get; set; }

        /// <summary>
        /// Keeps the panel invisible until it is first opened. OpenAppThemeEditorFlyout sets it to
        /// "tw-visible" and nothing in this class sets it back, so after that only Opened decides
        /// between the xyz-in and xyz-out classes.
        /// </summary>
        public string InitialClass { get; set; } = "tw-invisible";

        /// <summary>
        /// Chooses "xyz-in" or "xyz-out" for the root element's class. It is set true at the end of
        /// opening and false by CloseFlyout.
        /// </summary>
        public bool Opened { get; private set; }

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Comma-joined extension list passed as the accept attribute of the logo file input. It
        /// stays null until SetAcceptableFileType runs on the first open, and it also stays null if
        /// the enum has no names.
        /// </summary>
        private string? AcceptableFileTypes { get; set; }
        /// <summary>
        /// Dot-prefixed extensions checked by UploadAppLogo. List.Contains compares ordinally, so
        /// an uploaded file's extension must match the casing of an enum name exactly.
        /// </summary>
        public List<string>? FileTypes { get; private set; }

        public required ColorSetting[] UIThemeSettings { get; set; }

        public required ColorSetting[] AppCustomThemeSettings { get; set; }

        /// <summary>
        /// Name-to-hex snapshot of the UI colors as loaded or last saved. It drives the per-color
        /// reset icons, the reset-all action and Save's decision to write the UI color setting, and
        /// it is null until the first open.
        /// </summary>
        private Dictionary<string, string>? OriginalUIThemeColors { get; set; }

        /// <summary>
        /// Same snapshot role as OriginalUIThemeColors, but for the shell (custom) colors stored
        /// under AppShellColors.
        /// </summary>
        private Dictionary<string, string>? OriginalAppThemeColors { get; set; }

        public bool SavingSettings { get; private set; }

        public bool PendingWarningsDialogVisible { get; private set; }

        /// <summary>
        /// Working chart palette shown as swatches and edited through the palette dialog. It is
        /// replaced on load, on import and by the dialog's submitted colors.
        /// </summary>
        public SuperColorPalette ChartColors { get; private set; } = new SuperColorPalette();

        /// <summary>
        /// Snapshot of the chart colors as loaded or saved. It holds separate SuperColor objects
        /// with new ids, so Save compares it with ChartColors by hex value only.
        /// </summary>
        public SuperColorPalette OriginalChartColors { get; private set; } = new SuperColorPalette();

        /// <summary>
        /// Set to a copy of ChartColors when the palette editor opens and cleared when it closes.
        /// </summary>
        public SuperColorPalette? PalleteToEdit { get; private set; }

        public bool ColorPaletteDialogVisible { get; private set; }

        /// <summary>
        /// Marks a logo removal that has not been saved yet. RemoveAppLogo sets it, while
        /// InitSettings and a successful upload clear it. While it is true, LoadLogo skips the
        /// app's stored logo, and Save deletes that setting.
        /// </summary>
        public bool RemoveLogo { get; private set; }

        /// <summary>
        /// Shows the reset-all icon beside the shell colors heading. HandleColorChanged sets it for
        /// the "custom" target and ResetToOriginalColors clears it.
        /// </summary>
        public bool HasCustomColorChanges { get; private set; }

        /// <summary>
        /// Same role as HasCustomColorChanges, for the UI colors heading and the "ui" target.
        /// </summary>
        public bool HasUIColorChanges { get; private set; }

        /// <summary>
        /// Captured from ApplicationState on each open. Every loader throws ArgumentNullException
        /// when it is null, which the null check in OpenAppThemeEditorFlyout prevents.
        /// </summary>
        public TblApp? CurrentApp { get; set; }

        /// <summary>
        /// Source of the logo preview. It may hold a stored URL, the app-state fallback, or the
        /// data URL of an upload that has not been saved. The renderer falls back to
        /// ApplicationState.LogoUrl when it is blank.
        /// </summary>
        public string AppLogoUrl { get; private set; } = null!;

        /// <summary>
        /// Data URL of an uploaded logo that has not been saved. Save writes it only when it is not
        /// blank. It is set to null when an upload fails, and the IsNullOrWhiteSpace checks treat
        /// that the same as empty.
        /// </summary>
        public string AppLogoBase64 { get; private set; } = string.Empty;

        /// <summary>
        /// The handler is attached only once, for the component's lifetime; each raised event
        /// reopens the panel and reloads every setting.
        /// </summary>
        protected override void OnInitialized()
        {
            ApplicationState.OnTriggerAppThemeFlyout += OpenAppThemeEditorFlyout;
        }

        /// <summary>
        /// Detaches the handler so that ApplicationState no longer calls into a disposed component.
        /// </summary>
        public void Dispose()
        {
            ApplicationState.OnTriggerAppThemeFlyout -= OpenAppThemeEditorFlyout;
        }


        /// <summary>
        /// Resets the pending logo state, then loads each group from the database in turn. Each
        /// loader throws if CurrentApp is null, so the caller must set it first. The
        /// one-millisecond delay yields before the render so the new values are shown.
        /// </summary>
        private async Task InitSettings()
        {
            // Load Data Here
            RemoveLogo = false;
            AppLogoBase64 = string.Empty;
            // Runs on every open, so FileTypes is rebuilt each time instead of growing.
            SetAcceptableFileType();
            LoadCustomColors();
            LoadUIColors();
            LoadChartColors();
            LoadAppLogo();
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Prefers the logo stored for this app. A missing or whitespace setting falls back to
        /// ApplicationState.AppLogoUrl.
        /// </summary>
        private void LoadAppLogo()
        {
            ArgumentNullException.ThrowIfNull(CurrentApp);
            var appLogoUrl = DbService.Database.AppSettings.GetSettingValueAsString(CurrentApp.AppId, AppSettingsKey.AppLogo, string.Empty);
            if (string.IsNullOrWhiteSpace(appLogoUrl))
            {
                AppLogoUrl = ApplicationState.AppLogoUrl;
            }
            else
            {
                AppLogoUrl = appLogoUrl;
            }
        }

        /// <summary>
        /// Reads the stored chart colors as a JSON array of hex strings. For example,
        /// ["#112233","#445566"] becomes two SuperColor entries, each with a new Guid. An empty
        /// setting or the JSON literal null falls back to the theme's chart colors, and malformed
        /// JSON throws a JsonException out of InitSettings.
        /// </summary>
        private void LoadChartColors()
        {
            ArgumentNullException.ThrowIfNull(CurrentApp, nameof(CurrentApp));

            var colorsList = DbService.Database.AppSettings.GetSettingValueAsString(CurrentApp.AppId, AppSettingsKey.AppChartColors, "");
            ChartColors = new SuperColorPalette
            {
                Name = "Colors",
            };

            // Whitespace-only values take the same theme fallback as an empty one, so Deserialize
            // never sees them.
            if (!string.IsNullOrWhiteSpace(colorsList))
            {
                var colorSettings = JsonSerializer.Deserialize<List<string>>(colorsList);
                if (colorSettings != null)
                {
                    ChartColors.Colors = colorSettings.Select(x => new SuperColor(Guid.NewGuid(), x)).ToList();
                }
                else
                {
                    // Deserialize returns null only for the JSON text null; that case uses the
                    // theme defaults, like a missing setting.
                    ChartColors.Colors = ApplicationThemeManager.ApplicationTheme.GetChartColors().Select(x => new SuperColor(Guid.NewGuid(), x)).ToList();
                }
            }
            else
            {
                ChartColors.Colors = ApplicationThemeManager.ApplicationTheme.GetChartColors().Select(x => new SuperColor(Guid.NewGuid(), x)).ToList();
            }

            // The snapshot is a new palette with its own list, so replacing or changing
            // ChartColors.Colors later does not alter it.
            OriginalChartColors = new SuperColorPalette
            {
                Name = "Colors",
                Colors = new(),
            };
            OriginalChartColors.Colors.AddRange(ChartColors.Colors.Select(x => new SuperColor(Guid.NewGuid(), x.HexValue)));
        }

        private void LoadUIColors()
        {
            ArgumentNullException.ThrowIfNull(CurrentApp);

            // GetColorSettingsFromStringSettings receives the stored AppUIColors string, which is
            // empty when nothing is stored. A null result makes the theme's current
            // ApplicationColors the list being edited.
            var settings = ApplicationThemeManager.ApplicationTheme.GetColorSettingsFromStringSettings(DbService.Database.AppSettings.GetSettingValueAsString(CurrentApp.AppId, AppSettingsKey.AppUIColors, ""));
            if (settings != null)
            {
                UIThemeSettings = settings;
            }
            else
            {
                UIThemeSettings = ApplicationThemeManager.ApplicationTheme.ApplicationColors;
            }

            // Store original colors for reset functionality  
            OriginalUIThemeColors = UIThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor());
        }

        /// <summary>
        /// Mirrors LoadUIColors for the shell colors stored under AppShellColors, falling back to
        /// the theme's CustomApplicationColors.
        /// </summary>
        private void LoadCustomColors()
        {
            ArgumentNullException.ThrowIfNull(CurrentApp);

            var settings = ApplicationThemeManager.ApplicationTheme.GetColorSettingsFromStringSettings(DbService.Database.AppSettings.GetSettingValueAsString(CurrentApp.AppId, AppSettingsKey.AppShellColors, ""));
            if (settings != null)
            {
                AppCustomThemeSettings = settings;
            }
            else
            {
                AppCustomThemeSettings = ApplicationThemeManager.ApplicationTheme.CustomApplicationColors;
            }

            // ToDictionary throws ArgumentException if two settings share a name, so setting names
            // must be unique within the list.
            OriginalAppThemeColors = AppCustomThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor());
        }

        /// <summary>
        /// Handler for ApplicationState's theme-flyout event. If no app is selected it shows a
        /// notice and leaves the panel as it was. Otherwise it loads the settings and renders once
        /// with the visible class while Opened is still false (class xyz-out), then renders again
        /// with Opened true (class xyz-in). The two renders give the root element a before and an
        /// after class.
        /// </summary>
        private async Task OpenAppThemeEditorFlyout()
        {
            // Copied on every open, so switching apps and reopening loads the new app's settings.
            CurrentApp = ApplicationState.CurrentApp;

            if (CurrentApp is null)
            {
                MessageService.ShowInformation("Please select an app.");
                return;
            }

            await InitSettings();

            InitialClass = "tw-visible";
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            Opened = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Looks the setting up by Name in the given array, so the caller's instance need not be
        /// the array's own. It updates that color, rebuilds the whole name-to-hex map and pushes it
        /// into the theme for the target. For example, choosing "#ff0000" for a UI setting sets its
        /// hex, sets HasUIColorChanges and calls UpdateApplicationColorList with the full map. A
        /// name with no match changes nothing. A target other than "custom" or "ui" still changes
        /// the setting and refreshes, but updates neither the flag nor the theme.
        /// </summary>
        private async Task HandleColorChanged(ColorSetting setting, string hexColor, ColorSetting[] colorSettings, string target)
        {
            var s = colorSettings.FirstOrDefault(x => x.Name == setting.Name);
            if (s != null)
            {
                s.SetNewColor(hexColor);

                // Built from every setting in the array, not only the changed one, so the theme
                // receives a complete color set each time.
                var dic = colorSettings.ToDictionary(v => v.Name, v => v.GetHexColor());
                switch (target)
                {
                    case "custom":
                        HasCustomColorChanges = true;
                        ApplicationThemeManager.ApplicationTheme.LoadCustomApplicationColors(dic);
                        break;
                    case "ui":
                        HasUIColorChanges = true;
                        ApplicationThemeManager.ApplicationTheme.UpdateApplicationColorList(dic);
                        break;
                }

                // Runs after the theme has been updated, so the refresh sees the new color.
                await ApplicationState.RefreshApplicationTheme();
            }
        }

        /// <summary>
        /// Points the UI color list back at the theme's current ApplicationColors and refreshes.
        /// The shell colors, chart colors, snapshots and change flags are left as they are.
        /// </summary>
        public async Task RefreshAllColors()
        {
            UIThemeSettings = ApplicationThemeManager.ApplicationTheme.ApplicationColors;
            await ApplicationState.RefreshApplicationTheme();
        }

        /// <summary>
        /// Reports whether a setting differs from its snapshot. The comparison is string equality,
        /// so "#FF0000" and "#ff0000" count as different. A null snapshot, a missing name or a
        /// blank stored value returns false, so those settings never show a reset icon.
        /// </summary>
        public bool IsColorChanged(ColorSetting setting, Dictionary<string, string>? originalColors)
        {
            var dbColor = originalColors?.GetValueOrDefault(setting.Name);
            if (!string.IsNullOrWhiteSpace(dbColor))
            {
                var currentColor = setting.GetHexColor();
                return !Equals(dbColor, currentColor);
            }
            return false;
        }

        /// <summary>
        /// Reapplies the snapshot value through HandleColorChanged, which also sets the group's
        /// change flag to true. A null snapshot, a missing name or a blank stored value does
        /// nothing.
        /// </summary>
        public async Task ResetColor(ColorSetting setting, Dictionary<string, string>? originalColors, ColorSetting[] currentSettings, string target)
        {
            if (originalColors is null) return;

            var dbColor = originalColors.GetValueOrDefault(setting.Name);
            if (!string.IsNullOrWhiteSpace(dbColor))
            {
                await HandleColorChanged(setting, dbColor, currentSettings, target);
            }
        }

        /// <summary>
        /// Reads the app from ApplicationState again instead of using the CurrentApp captured at
        /// open. It handles the logo first, then compares the shell, UI and chart groups with their
        /// snapshots and writes only the groups that differ. Each write deletes the old setting
        /// before adding the new one, so each key holds one row, and is logged. It relies on the
        /// snapshots that InitSettings fills, so the panel must have been opened first.
        /// </summary>
        public async Task Save()
        {
            try
            {
                var app = ApplicationState.CurrentApp;
                if (app is null)
                {
                    MessageService.ShowError("App is null", null);
                    return;
                }

                // Sets the saving flag and yields a render before the first database call.
                SavingSettings = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Removing the logo deletes the stored setting. LoadLogo then skips the app's logo
                // because RemoveLogo is true, so ApplicationState.AppLogoUrl becomes the tenant
                // logo or the default one.
                if (RemoveLogo)
                {
                    await DbService.Database.AppSettings.DeleteSettingAsync(app.AppId, AppSettingsKey.AppLogo);
                    ApplicationState.ActionLogScoped.LogSimpleAction("Delete",
                        "App Logo",
                        $"{app.AppId}");
                    ApplicationState.AppLogoUrl = LoadLogo();
                    // Clearing the pending upload here makes the upload branch below skip, so a
                    // removal wins over an earlier upload in the same session.
                    AppLogoBase64 = string.Empty;
                }

                // Stores the uploaded data URL under AppLogo, replacing any previous value. The
                // same string becomes ApplicationState.AppLogoUrl, so other views can show it
                // straight away.
                if (!string.IsNullOrWhiteSpace(AppLogoBase64))
                {
                    ApplicationState.ActionLogScoped.LogSimpleAction("Delete",
                        "App Logo",
                        $"{app.AppId}");
                    await DbService.Database.AppSettings.DeleteSettingAsync(app.AppId, AppSettingsKey.AppLogo);
                    await DbService.Database.AppSettings.AddSettingAsync(app.AppId,
                        AppSettingsKey.AppLogo,
                        AppSettingsKey.AppLogo,
                        AppSettingsKey.Apps,
                        "App Logo",
                        AppLogoBase64, "String");
                    ApplicationState.ActionLogScoped.LogSimpleAction("Save",
                        AppSettingsKey.AppLogo,
                        $"{app.AppId}");
                    ApplicationState.AppLogoUrl = AppLogoBase64;
                }

                // The null-forgiving operator relies on the snapshot from LoadCustomColors. Both
                // maps are sorted by key before SequenceEqual so insertion order does not matter.
                // Pairs are compared by key and value, so {A:#111,B:#222} against {B:#222,A:#333}
                // differs at A and is written.
                var customColorSettings = AppCustomThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor());
                if (!customColorSettings.OrderBy(x => x.Key).SequenceEqual(OriginalAppThemeColors!.OrderBy(x => x.Key)))
                {
                    // Serialized as a JSON object of name to hex under AppShellColors, the key
                    // that LoadCustomColors reads back.
                    var customColorsJson = JsonSerializer.Serialize(customColorSettings);
                    await DbService.Database.AppSettings.DeleteSettingAsync(app.AppId, AppSettingsKey.AppShellColors);
                    await DbService.Database.AppSettings.AddSettingAsync(app.AppId,
                        AppSettingsKey.AppShellColors,
                        AppSettingsKey.AppShellColors,
                        AppSettingsKey.Apps,
                        "App custom colors",
                        customColorsJson, "String");
                    ApplicationState.ActionLogScoped.LogSimpleAction("Save",
                        AppSettingsKey.AppShellColors,
                        $"{app.AppId}");
                }

                // Same comparison and write as the shell colors, for the UI colors under
                // AppUIColors.
                var applicationColorSettings = UIThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor());
                if (!applicationColorSettings.OrderBy(x => x.Key).SequenceEqual(OriginalUIThemeColors!.OrderBy(x => x.Key)))
                {
                    var customColorsJson = JsonSerializer.Serialize(applicationColorSettings);
                    await DbService.Database.AppSettings.DeleteSettingAsync(app.AppId, AppSettingsKey.AppUIColors);
                    await DbService.Database.AppSettings.AddSettingAsync(app.AppId,
                        AppSettingsKey.AppUIColors,
                        AppSettingsKey.AppUIColors,
                        AppSettingsKey.Apps,
                        "App UI colors",
                        customColorsJson, "String");
                    ApplicationState.ActionLogScoped.LogSimpleAction("Save",
                        AppSettingsKey.AppUIColors,
                        $"{app.AppId}");
                }

                // Only the hex strings are compared, because the snapshot's SuperColor ids differ
                // from the working palette's.
                var chartColorSettings = ChartColors.Colors.Select(x => x.HexValue).ToList();
                var originalChartColorSettings = OriginalChartColors.Colors.Select(x => x.HexValue).ToList();

                // Both lists are sorted before comparing, so a reordering alone is not written.
                // For example, [#a,#b] against [#b,#a] compares equal. A duplicated color still
                // changes the count and is written. When a write happens, the current order is
                // kept.
                if (!chartColorSettings.Order().SequenceEqual(originalChartColorSettings.Order()))
                {
                    // Written as a JSON array of strings, the shape LoadChartColors deserializes.
                    var customColorsJson = JsonSerializer.Serialize(chartColorSettings);
                    await DbService.Database.AppSettings.DeleteSettingAsync(app.AppId, AppSettingsKey.AppChartColors);
                    await DbService.Database.AppSettings.AddSettingAsync(app.AppId,
                        AppSettingsKey.AppChartColors,
                        AppSettingsKey.AppChartColors,
                        AppSettingsKey.Apps,
                        "App chart colors",
                        customColorsJson, "String");
                    ApplicationState.ActionLogScoped.LogSimpleAction("Save",
                        AppSettingsKey.AppChartColors,
                        $"{app.AppId}");
                }

                // Receives all three current groups, whether or not they were written, so the
                // theme and the snapshots match what the panel shows.
                await UpdateUI(applicationColorSettings, customColorSettings, chartColorSettings);
                SavingSettings = false;
            }
            catch (System.Exception ex)
            {
                MessageService.ShowError("Error saving settings.", ex);
            }
        }

        /// <summary>
        /// Pushes the saved values into the theme, makes them the new snapshots, refreshes, closes
        /// the panel and confirms. Its own catch reports any failure, so Save's catch does not see
        /// exceptions thrown here.
        /// </summary>
        private async Task UpdateUI(
            Dictionary<string, string> applicationColors,
            Dictionary<string, string> customColors,
            List<string> chartColors)
        {
            try
            {
                ApplicationTheme.UpdateApplicationColorList(applicationColors);

                var colors = chartColors;
                // Hands the theme a separate list, so later changes to Save's list do not reach
                // the theme.
                var colorsToSet = new List<string>(colors.Count);
                colorsToSet.AddRange(colors);
                ApplicationTheme.SetChartColors(colorsToSet);
                ApplicationTheme.LoadCustomApplicationColors(customColors);

                // The snapshots become the same dictionaries that Save compared. The next Save
                // then compares against what was just stored, and the per-color reset icons
                // disappear.
                OriginalUIThemeColors = applicationColors;
                OriginalAppThemeColors = customColors;
                // Rebuilt from what the theme now reports, not from the chartColors argument. The
                // Select is evaluated by the AddRange below, so every entry gets a new id.
                var oringalChartColors = ApplicationTheme.GetChartColors().Select(x => new SuperColor(Guid.NewGuid(), x));
                OriginalChartColors = new SuperColorPalette
                {
                    Name = "Colors",
                    Colors = new(),
                };
                OriginalChartColors.Colors.AddRange(oringalChartColors.Select(x => new SuperColor(Guid.NewGuid(), x.HexValue)));

                // Refreshes before closing, so the theme is current when the panel slides out.
                await ApplicationState.RefreshApplicationTheme();
                await CloseFlyout();
                MessageService.ShowSuccess("App settings saved!");
            }
            catch (System.Exception ex)
            {
                MessageService.ShowError("Error updating app settings. Please refresh and try again.", ex);
            }
        }

        /// <summary>
        /// Picks the logo URL in priority order: the app's stored logo, unless a removal is pending
        /// or no app is selected, then the tenant's logo, then the default. For example, with
        /// RemoveLogo true and a tenant logo set, the tenant logo is returned.
        /// </summary>
        private string LoadLogo()
        {
            if (!RemoveLogo && ApplicationState.CurrentApp != null)
            {
                var appLogoUrl = DbService.Database.AppSettings.GetSettingValueAsString(ApplicationState.CurrentApp.AppId, AppSettingsKey.AppLogo, string.Empty);
                if (!string.IsNullOrWhiteSpace(appLogoUrl))
                {
                    return appLogoUrl;
                }
            }

            if (ApplicationState.HasTenant())
            {
                var tenantLogo = ServerSettingsHelper.GetTenantLogo(ApplicationState.GetCurrentTenantName());
                if (!string.IsNullOrWhiteSpace(tenantLogo))
                {
                    return tenantLogo;
                }
            }

            return ApplicationState.DefaultAppLogoUrl;
        }

        /// <summary>
        /// Loads the snapshot map back into the theme for the target and takes the theme's
        /// resulting list as the edited array, clearing that group's flag. A null map does nothing.
        /// An unknown target only refreshes.
        /// </summary>
        private async Task ResetToOriginalColors(Dictionary<string, string>? colors, string target)
        {
            if (colors != null)
            {
                switch (target)
                {
                    case "custom":
                        HasCustomColorChanges = false;
                        ApplicationTheme.LoadCustomApplicationColors(colors);
                        // Taken from the theme after loading, so the rows show exactly what the
                        // theme now holds.
                        AppCustomThemeSettings = ApplicationThemeManager.ApplicationTheme.CustomApplicationColors;
                        break;
                    case "ui":
                        HasUIColorChanges = false;
                        ApplicationTheme.UpdateApplicationColorList(colors);
                        UIThemeSettings = ApplicationThemeManager.ApplicationTheme.ApplicationColors;
                        break;
                }

                await ApplicationState.RefreshApplicationTheme();
            }
        }

        /// <summary>
        /// Checks the file's extension against FileTypes and its size against the limit. It then
        /// reads the image and keeps it as a data URL for preview and for a later Save. A new
        /// upload also cancels a pending removal.
        /// </summary>
        private async Task UploadAppLogo(InputFileChangeEventArgs args)
        {
            try
            {
                // 5242880 bytes. ConvertBytesToMegabytes gives 5242880 / 1024 / 1024 = 5 for the
                // warning text.
                var overMaxFileSizelimit = 5242880;
                var file = args?.File;
                if (file != null)
                {
                    var fileType = Path.GetExtension(file.Name);
                    // If FileTypes is null, Contains yields null and "== false" is false, so the
                    // type check is passed over.
                    if (FileTypes?.Contains(fileType) == false)
                    {
                        MessageService?.ShowWarning("Unsupported file type. Please upload a logo of the following file type: " + string.Join(' ', FileTypes) + " ");
                    }
                    else if (file.Size > overMaxFileSizelimit)
                    {

                        MessageService?.ShowWarning($"Unsupported file size. Please upload a logo file no greater than {ConvertBytesToMegabytes(overMaxFileSizelimit)}MB.");
                    }
                    else
                    {
                        using var memoryStream = new MemoryStream();

                        // The browser scales a raster image to fit within 250×250, keeping its aspect
                        // ratio and its own content type; an SVG file is kept as uploaded.
                        var resizedImageFile = fileType == ".svg" ? file : await file.RequestImageFileAsync(file.ContentType, 250, 250);

                        // OpenReadStream accepts at most 512000 bytes. A larger stream throws, and
                        // the catch below clears AppLogoBase64 and shows the upload error.
                        using var readStream = resizedImageFile.OpenReadStream(512000);
                        await readStream.CopyToAsync(memoryStream);

                        memoryStream.Seek(0, SeekOrigin.Begin);

                        // The media type comes from the original file name. For example,
                        // "Logo.PNG" lowercases to ".png" and gives "image/png", even when the
                        // browser has resized the image.
                        AppLogoBase64 = ConvertImageBytesToBase64DataUrl(memoryStream.ToArray(), file.Name);
                        AppLogoUrl = AppLogoBase64;
                        RemoveLogo = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the pending value means a failed upload is never written by Save. The
                // preview keeps its earlier URL.
                AppLogoBase64 = null!;
                MessageService.ShowError("Unable to upload logo.", ex);
            }
        }
        /// <summary>
        /// Divides in float and widens the result to double. 5242880 gives exactly 5.
        /// </summary>
        private double ConvertBytesToMegabytes(long bytes)
        {
            return (bytes / 1024f) / 1024f;
        }

        /// <summary>
        /// Turns each enum name into a dot-prefixed extension, then joins them with commas for the
        /// accept attribute. For example, names png and svg give ".png,.svg".
        /// </summary>
        private void SetAcceptableFileType()
        {
            FileTypes = [];
            foreach (string name in Enum.GetNames<ELogoImageExtention>())
            {
                FileTypes.Add("." + name);
            }
            if (FileTypes.Any())
            {
                AcceptableFileTypes = string.Join(",", FileTypes);
            }
        }

        /// <summary>
        /// Maps the lowercased extension to a media type, and any extension not listed becomes
        /// application/octet-stream. The bytes are Base64-encoded into a data: URL; for example,
        /// three bytes become four Base64 characters.
        /// </summary>
        public static string ConvertImageBytesToBase64DataUrl(byte[] imageBytes, string fileName)
        {
            string mediaType = Path.GetExtension(fileName).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".svg" => "image/svg+xml",
                _ => "application/octet-stream",
            };

            string base64 = Convert.ToBase64String(imageBytes);
            return $"data:{mediaType};base64,{base64}";
        }

        /// <summary>
        /// Only marks the removal and switches the preview to the URL that LoadLogo now picks.
        /// Nothing is deleted until Save.
        /// </summary>
        private void RemoveAppLogo()
        {
            RemoveLogo = true;
            AppLogoUrl = LoadLogo();
            StateHasChanged();
        }

        /// <summary>
        /// Only clears Opened and renders. Settings and InitialClass are left untouched, so the
        /// element remains with the xyz-out class.
        /// </summary>
        private async Task CloseFlyout()
        {
            Opened = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The empty with-expression makes a shallow copy of ChartColors, so the copy shares the
        /// same Colors list.
        /// </summary>
        private async Task OpenChartColorsEditor()
        {
            PalleteToEdit = ChartColors with
            {
            };
            ColorPaletteDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears the copy and hides the dialog. Both the dialog's close and the submit handler end
        /// here.
        /// </summary>
        private async Task CloseChartColorsEditor()
        {
            PalleteToEdit = null;
            ColorPaletteDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Applies the edited palette to the theme and publishes RefreshValdetorChartsEvents, so
        /// charts repaint before anything is saved. The stored value changes only on Save, which
        /// compares against OriginalChartColors. A null palette just closes the dialog.
        /// </summary>
        private async Task HandleUpdateChartColorsFromEditor(SuperColorPalette palette)
        {
            if (palette != null)
            {
                // The submitted palette's list becomes the working list itself.
                ChartColors.Colors = palette.Colors;
                var colorSettings = ChartColors.Colors.Select(x => x.HexValue).ToList();
                ApplicationTheme.SetChartColors(colorSettings);

                // Send message to all components
                var refreshChartEvent = new RefreshValdetorChartsEvents
                {
                    ChartColors = colorSettings,
                };

                SessionBus.Publish(refreshChartEvent);
            }

            await CloseChartColorsEditor();
        }

        /// <summary>
        /// Copies the UI colors, not the shell colors, to the clipboard in the same MCL JSON form
        /// as the "ui" export. An empty result shows an error toast instead.
        /// </summary>
        private async Task CopyColors()
        {
            try
            {
                var json = MclProjectWriter.CreateColorsMclJson(UIThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor()));
                if (!string.IsNullOrEmpty(json))
                {
                    await this.Clipboard.WriteTextAsync(json);
                    this.MessageService.ShowToast(new ToastMessage() { Content = "Colors Copied!", Type = EToastType.Success, Timeout = 3000 });
                }
                else
                {
                    this.MessageService.ShowToast(new ToastMessage() { Content = $"Error copying Colors!", Type = EToastType.Error, Timeout = 3000 });
                }
            }
            catch (System.Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Accepts only names whose extension is exactly ".mcl" (case-sensitive, so "colors.MCL" is
        /// rejected). It parses the file into a name-to-hex map and loads it into the theme for the
        /// target, then takes the theme's list as the edited array. The snapshots and change flags
        /// are not changed, so per-color reset icons compare with the loaded values. A parse result
        /// of null shows an error; an unknown target applies nothing but still refreshes.
        /// </summary>
        private async Task ImportColors(InputFileChangeEventArgs e, string target)
        {
            try
            {
                var file = e.File;
                if (string.IsNullOrEmpty(file.Name))
                {
                    MessageService.ShowWarning("Unsupported filename.");
                    return;
                }

                if (Path.GetExtension(file.Name) != ".mcl")
                {
                    MessageService.ShowWarning("Unsupported file type.");
                    return;
                }

                // OpenReadStream caps the read at 512000 bytes; a larger file throws, and the
                // catch shows its message.
                var reader = new StreamReader(file.OpenReadStream(512000));
                var json = await reader.ReadToEndAsync();

                var dic = MclProjectReader.LoadColorsMclJson(json);
                if (dic == null)
                {
                    MessageService.ShowError("Error importing colors.", null);
                    return;
                }

                switch (target)
                {
                    case "custom":
                        ApplicationThemeManager.ApplicationTheme.LoadCustomApplicationColors(dic);
                        AppCustomThemeSettings = ApplicationThemeManager.ApplicationTheme.CustomApplicationColors;
                        break;
                    case "ui":
                        ApplicationThemeManager.ApplicationTheme.UpdateApplicationColorList(dic);
                        UIThemeSettings = ApplicationThemeManager.ApplicationTheme.ApplicationColors;
                        break;
                }

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                await ApplicationState.RefreshApplicationTheme();
            }
            catch (System.Exception ex)
            {
                MessageService.ShowError(ex.Message, null);
            }
        }

        /// <summary>
        /// Uses the same name and extension checks as ImportColors. The parsed list goes into the
        /// theme first, and ChartColors is rebuilt from what the theme then reports, each color
        /// with a new id. The chart snapshot is left alone, so Save still compares against the
        /// stored colors.
        /// </summary>
        private async Task ImportChartColors(InputFileChangeEventArgs e)
        {
            try
            {
                var file = e.File;
                if (string.IsNullOrEmpty(file.Name))
                {
                    MessageService.ShowWarning("Unsupported filename.");
                    return;
                }

                if (Path.GetExtension(file.Name) != ".mcl")
                {
                    MessageService.ShowWarning("Unsupported file type.");
                    return;
                }

                var reader = new StreamReader(file.OpenReadStream(512000));
                var json = await reader.ReadToEndAsync();

                var chartColors = MclProjectReader.LoadChartColorsMclJson(json);
                if (chartColors == null)
                {
                    MessageService.ShowError("Error importing chart colors.", null);
                    return;
                }

                ApplicationTheme.SetChartColors(chartColors);
                var colors = ApplicationTheme.GetChartColors().Select(x => new SuperColor(Guid.NewGuid(), x));
                ChartColors = new SuperColorPalette
                {
                    Name = "Colors",
                    Colors = colors.ToList(),
                };

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                await ApplicationState.RefreshApplicationTheme();
            }
            catch (System.Exception ex)
            {
                MessageService.ShowError(ex.Message, null);
            }
        }

        /// <summary>
        /// Builds the MCL JSON for the chosen group and downloads it under a fixed file name. An
        /// unknown target leaves both strings empty, so an empty byte array with an empty name is
        /// passed on.
        /// </summary>
        private async Task ExportColors(string target)
        {
            try
            {
                var json = string.Empty;
                var fileName = string.Empty;
                switch (target)
                {
                    case "custom":
                        json = MclProjectWriter.CreateAppColorsMclJson(AppCustomThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor()));
                        fileName = "ApplicationShellColors.mcl";
                        break;
                    case "ui":
                        json = MclProjectWriter.CreateColorsMclJson(UIThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor()));
                        fileName = "ApplicationColors.mcl";
                        break;
                }

                // ASCII encoding replaces any non-ASCII character with '?'; for example, a color
                // name containing "é" is written with "?".
                var data = System.Text.Encoding.ASCII.GetBytes(json);

                if (data != null)
                {
                    await ExportDataService.DownloadData(data, fileName);
                }
            }
            catch (System.Exception ex)
            {
                MessageService.ShowError(ex.Message, null);
            }
        }

        /// <summary>
        /// Same clipboard flow as CopyColors, using the chart color writer on the working palette's
        /// hex values in their current order.
        /// </summary>
        private async Task CopyChartColors()
        {
            try
            {
                var json = MclProjectWriter.CreateChartColorsMclJson(ChartColors.Colors.Select(x => x.HexValue).ToList());
                if (!string.IsNullOrEmpty(json))
                {
                    await this.Clipboard.WriteTextAsync(json);
                    this.MessageService.ShowToast(new ToastMessage() { Content = "Chart Colors Copied!", Type = EToastType.Success, Timeout = 3000 });
                }
                else
                {
                    this.MessageService.ShowToast(new ToastMessage() { Content = $"Error copying Chart Colors!", Type = EToastType.Error, Timeout = 3000 });
                }
            }
            catch (System.Exception ex)
            {
                this.MessageService.ShowError(ex.Message, null);
            }
        }

        /// <summary>
        /// Downloads the working chart colors as ChartColors.mcl, ASCII-encoded like ExportColors.
        /// Errors are wrapped in a ValdetorException before being shown.
        /// </summary>
        private async Task ExportChartColors()
        {
            try
            {
                var json = MclProjectWriter.CreateChartColorsMclJson(ChartColors.Colors.Select(x => x.HexValue).ToList());
                var data = System.Text.Encoding.ASCII.GetBytes(json);

                if (data != null)
                {
                    var fileName = "ChartColors.mcl";
                    await ExportDataService.DownloadData(data, fileName);
                }
            }
            catch (System.Exception ex)
            {
                this.MessageService.ShowError(new ValdetorException("Error saving chart colors", ex));
            }
        }

        /// <summary>
        /// A bare path element. Each reset icon's own svg element in the render tree supplies its
        /// size and viewBox, and this markup is added inside it.
        /// </summary>
        private const string ResetIconPath = "<path d=\"m3.508 6.726c1.765-2.836 4.911-4.726 8.495-4.726 5.518 0 9.997 4.48 9.997 9.997 0 5.519-4.479 9.999-9.997 9.999-5.245 0-9.553-4.048-9.966-9.188-.024-.302.189-.811.749-.811.391 0 .715.3.747.69.351 4.369 4.012 7.809 8.47 7.809 4.69 0 8.497-3.808 8.497-8.499 0-4.689-3.807-8.497-8.497-8.497-3.037 0-5.704 1.597-7.206 3.995l1.991.005c.414 0 .75.336.75.75s-.336.75-.75.75h-4.033c-.414 0-.75-.336-.75-.75v-4.049c0-.414.336-.75.75-.75s.75.335.75.75z\" fill-rule=\"nonzero\"></path>";

        private const string UploadIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M9 8h-4l7-8 7 8h-4v9h-6v-9zm12 11v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>";

        private const string DownloadIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M15 10h4l-7 8-7-8h4v-10h6v10zm6 9v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>";

        /// <summary>
        /// Shared by every action label, so the upload, export, edit and remove controls line up
        /// alike.
        /// </summary>
        private const string LabelClass = "tw-flex tw-items-center tw-justify-between tw-px-2 tw-py-2 tw-group hover:tw-text-gray-700";

        /// <summary>
        /// Written by hand against the render tree builder. Each sequence number is a constant for
        /// its call site and is reused on each pass of a loop, which lets the diff match frames
        /// between renders. Changing the nesting means keeping every Open call paired with its
        /// Close.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Stops click events from propagating out of the panel, so clicks inside it do not
            // reach handlers on enclosing elements.
            builder.AddEventStopPropagationAttribute(1, "onclick", true);
            // Combines the fixed layout classes with InitialClass and the xyz-in or xyz-out class
            // picked from Opened.
            builder.AddAttribute(2, "class", "tw-font-Poppins tw-text-black tw-shadow-md tw-h-screen tw-w-[30rem] tw-flex tw-flex-col tw-bg-white tw-p-6 tw-overflow-hidden tw-isolate tw-absolute tw-max-h-screen tw-h-screen tw-top-0 tw-right-0 " + InitialClass + " " + (Opened ? "xyz-in" : "xyz-out"));
            builder.AddAttribute(3, "xyz", "right-100% ease-in-out");
            builder.AddAttribute(4, "style", "z-index:10000000;");

            // Header with title, actions menu and close button
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-w-full tw-flex tw-items-center tw-justify-between");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-text-xl tw-font-bold tw-py-6 tw-flex-shrink-0");
            builder.AddContent(9, L["App.AppThemeSettings"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n        ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-w-full tw-flex tw-items-center tw-space-x-3 tw-justify-end");
            // The actions dropdown holds a single Save item. Its toggle is a three-dot icon.
            builder.OpenComponent<ValdetorDropdown>(13);
            builder.AddComponentParameter(14, "AutoElevate", (bool?)true);
            builder.AddAttribute(15, "DropdownToggleTemplate", (RenderFragment)(toggle =>
            {
                toggle.AddMarkupContent(16, "<div class=\"tw-cursor-pointer\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-6 tw-h-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6.75 12a.75.75 0 1 1-1.5 0 .75.75 0 0 1 1.5 0ZM12.75 12a.75.75 0 1 1-1.5 0 .75.75 0 0 1 1.5 0ZM18.75 12a.75.75 0 1 1-1.5 0 .75.75 0 0 1 1.5 0Z\"></path></svg></div>");
            }));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<ValdetorDropdownItemsContainer>(18);
                menu.AddComponentParameter(19, "class", "tw-absolute tw-bg-white tw-right-0 tw-top-8 tw-py-1 tw-w-max tw-rounded-lg tw-border tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-sm tw-text-black");
                menu.AddAttribute(20, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<ValdetorDropdownItem>(21);
                    items.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(23, "div");
                        item.AddAttribute(24, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-gray-700 tw-group");
                        // The dropdown item calls Save directly, with no confirmation step.
                        item.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                        item.AddMarkupContent(26, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M17 3H7a2 2 0 00-2 2v14a2 2 0 002 2h10a2 2 0 002-2V5a2 2 0 00-2-2zm-5 16a1.5 1.5 0 110-3 1.5 1.5 0 010 3zm3-10H8V6h7v3z\"></path></svg>\r\n\r\n                                ");
                        item.OpenElement(27, "div");
                        item.AddAttribute(28, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                        item.AddContent(29, L["Action.Save"].Value);
                        item.CloseElement();
                        item.CloseElement();
                    }));
                    items.CloseComponent();
                }));
                menu.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\r\n            ");
            builder.OpenElement(31, "svg");
            // The close icon hides the panel without saving; color edits already applied to the
            // theme are not undone by closing.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFlyout));
            builder.AddAttribute(33, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(34, "fill", "none");
            builder.AddAttribute(35, "viewBox", "0 0 24 24");
            builder.AddAttribute(36, "stroke-width", "1.5");
            builder.AddAttribute(37, "stroke", "currentColor");
            builder.AddAttribute(38, "class", "tw-h-6 tw-w-6 hover:tw-text-danger tw-cursor-pointer");
            builder.AddMarkupContent(39, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18 18 6M6 6l12 12\"></path>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n\r\n    ");

            // App logo actions
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-text-sm tw-font-semibold");
            builder.AddContent(49, L["App.AppLogo"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n\r\n            ");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tw-overflow-hidden");
            builder.AddAttribute(55, "title", L["App.UploadLogo"].Value);
            builder.OpenElement(56, "label");
            builder.AddAttribute(57, "class", LabelClass);
            // The label points at the hidden file input's id, so clicking the upload icon opens
            // the file picker.
            builder.AddAttribute(58, "for", "uploadAppLogo");
            builder.AddMarkupContent(59, UploadIcon + "\r\n                        ");
            builder.OpenComponent<InputFile>(60);
            builder.AddComponentParameter(61, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadAppLogo));
            builder.AddComponentParameter(62, "id", "uploadAppLogo");
            builder.AddComponentParameter(63, "class", "tw-sr-only");
            // Passes the extension list built on open; before the first open it is null.
            builder.AddComponentParameter(64, "accept", AcceptableFileTypes);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n                ");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "tw-overflow-hidden");
            builder.AddAttribute(68, "title", L["App.RemoveLogo"].Value);
            builder.OpenElement(69, "label");
            builder.AddAttribute(70, "class", LabelClass);
            builder.AddMarkupContent(71, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 0 1 3.878.512.75.75 0 1 1-.256 1.478l-.209-.035-1.005 13.07a3 3 0 0 1-2.991 2.77H8.084a3 3 0 0 1-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 0 1-.256-1.478A48.567 48.567 0 0 1 7.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 0 1 3.369 0c1.603.051 2.815 1.387 2.815 2.951Zm-6.136-1.452a51.196 51.196 0 0 1 3.273 0C14.39 3.05 15 3.684 15 4.478v.113a49.488 49.488 0 0 0-6 0v-.113c0-.794.609-1.428 1.364-1.452Zm-.355 5.945a.75.75 0 1 0-1.5.058l.347 9a.75.75 0 1 0 1.499-.058l-.346-9Zm5.48.058a.75.75 0 1 0-1.498-.058l-.347 9a.75.75 0 0 0 1.5.058l.345-9Z\" clip-rule=\"evenodd\"></path></svg>\r\n\r\n                        ");
            builder.OpenElement(72, "button");
            // The label has no for attribute, so under HTML label rules the hidden button inside
            // it is its labeled control. Clicking the trash icon therefore clicks the button and
            // runs RemoveAppLogo.
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAppLogo));
            builder.AddAttribute(74, "class", "tw-sr-only");
            builder.AddContent(75, L["App.RemoveLogo"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(76, "\r\n\r\n    ");

            // App logo preview
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "tw-h-28 tw-flex tw-flex-col tw-space-y-4 tw-py-6 tw-overflow-auto tw-font-Poppins");
            builder.OpenElement(79, "img");
            builder.AddAttribute(80, "class", "tw-h-full tw-object-contain");
            // Falls back to ApplicationState.LogoUrl when AppLogoUrl is blank, including before
            // the first open, when it is null.
            builder.AddAttribute(81, "src", string.IsNullOrWhiteSpace(AppLogoUrl) ? ApplicationState.LogoUrl : AppLogoUrl);
            builder.AddAttribute(82, "alt", "App Logo");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(83, "\r\n\r\n    ");

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-6 tw-overflow-hidden");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4 tw-py-6 tw-overflow-auto tw-font-Poppins");

            // Shell colors
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "tw-text-sm tw-font-semibold");
            builder.AddContent(94, L["App.AppShellColors"].Value);
            builder.CloseElement();
            // The reset-all icon is shown only after an edit to this group through
            // HandleColorChanged or ResetColor.
            if (HasCustomColorChanges)
            {
                builder.OpenElement(95, "svg");
                // The lambda reads OriginalAppThemeColors when clicked, so it uses the snapshot
                // current at that moment.
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResetToOriginalColors(OriginalAppThemeColors, "custom")));
                builder.AddAttribute(97, "class", "tw-h-3 tw-w-3 tw-fill-current tw-cursor-pointer hover:tw-text-opacity-75");
                builder.AddAttribute(98, "clip-rule", "evenodd");
                builder.AddAttribute(99, "fill-rule", "evenodd");
                builder.AddAttribute(100, "stroke-linejoin", "round");
                builder.AddAttribute(101, "stroke-miterlimit", "2");
                builder.AddAttribute(102, "viewBox", "0 0 24 24");
                builder.AddAttribute(103, "xmlns", "http://www.w3.org/2000/svg");
                builder.OpenElement(104, "title");
                builder.AddContent(105, L["App.ResetAllColors"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(106, "\r\n                            " + ResetIconPath);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(107, "\r\n                ");
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-1");
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "tw-overflow-hidden");
            builder.AddAttribute(112, "title", L["App.ImportColors"].Value);
            builder.OpenElement(113, "label");
            builder.AddAttribute(114, "class", LabelClass);
            builder.AddAttribute(115, "for", "importcustominputFile");
            builder.AddMarkupContent(116, UploadIcon + "\r\n                            ");
            builder.OpenComponent<InputFile>(117);
            // Binds the target in a lambda so that the one ImportColors handler serves both color
            // groups.
            builder.AddComponentParameter(118, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, x => ImportColors(x, "custom")));
            builder.AddComponentParameter(119, "id", "importcustominputFile");
            builder.AddComponentParameter(120, "class", "tw-sr-only");
            builder.AddComponentParameter(121, "accept", ".mcl");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(122, "\r\n                    ");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "tw-overflow-hidden");
            builder.AddAttribute(125, "title", L["App.ExportColors"].Value);
            builder.OpenElement(126, "label");
            builder.AddAttribute(127, "class", LabelClass);
            builder.AddMarkupContent(128, DownloadIcon + "\r\n                            ");
            builder.OpenElement(129, "button");
            builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportColors("custom")));
            builder.AddAttribute(131, "class", "tw-sr-only");
            builder.AddContent(132, L["Action.Export"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Guards the render before the first open, when the list has not been loaded yet.
            if (AppCustomThemeSettings != null)
            {
                foreach (var setting in AppCustomThemeSettings)
                {
                    builder.OpenElement(133, "div");
                    builder.AddAttribute(134, "class", "tw-flex tw-items-center tw-space-x-6");
                    builder.OpenElement(135, "label");
                    // The label and the hidden color input share an id built from the setting
                    // name, so clicking the swatch or name opens the color picker.
                    builder.AddAttribute(136, "for", "appcolorPicker-" + setting.Name);
                    builder.AddAttribute(137, "class", "tw-flex tw-items-center tw-space-x-6 tw-cursor-pointer");
                    builder.OpenElement(138, "span");
                    builder.AddAttribute(139, "class", "tw-flex tw-items-center tw-w-6 tw-h-6 tw-border tw-rounded");
                    builder.AddAttribute(140, "style", "background-color:" + setting.GetHexColor() + ";");
                    builder.CloseElement();
                    builder.AddMarkupContent(141, "\r\n                            ");
                    builder.OpenElement(142, "span");
                    builder.AddAttribute(143, "class", "tw-text-xs tw-font-medium");
                    builder.AddContent(144, setting.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(145, "\r\n                            ");
                    builder.OpenElement(146, "input");
                    builder.AddAttribute(147, "type", "color");
                    builder.AddAttribute(148, "id", "appcolorPicker-" + setting.Name);
                    builder.AddAttribute(149, "value", setting.GetHexColor());
                    // The picker's value is formatted into a string, so a null value becomes "".
                    // The lambda reads AppCustomThemeSettings when the event fires, so it uses the
                    // array current at that time.
                    builder.AddAttribute(150, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleColorChanged(setting, $"{x.Value}", AppCustomThemeSettings, "custom")));
                    builder.AddAttribute(151, "class", "tw-sr-only");
                    builder.CloseElement();
                    builder.CloseElement();
                    // The per-color reset icon appears only when IsColorChanged finds a stored
                    // value that differs from the current one.
                    if (IsColorChanged(setting, OriginalAppThemeColors))
                    {
                        builder.OpenElement(152, "svg");
                        builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResetColor(setting, OriginalAppThemeColors, AppCustomThemeSettings, "custom")));
                        builder.AddAttribute(154, "class", "tw-h-3 tw-w-3 tw-fill-current tw-cursor-pointer hover:tw-text-primary");
                        builder.AddAttribute(155, "clip-rule", "evenodd");
                        builder.AddAttribute(156, "fill-rule", "evenodd");
                        builder.AddAttribute(157, "stroke-linejoin", "round");
                        builder.AddAttribute(158, "stroke-miterlimit", "2");
                        builder.AddAttribute(159, "viewBox", "0 0 24 24");
                        builder.AddAttribute(160, "xmlns", "http://www.w3.org/2000/svg");
                        // Keys the reset icon by the setting's name plus its ToString text.
                        builder.SetKey($"{setting.Name}{setting}");
                        builder.OpenElement(161, "title");
                        builder.AddContent(162, L["App.ResetColor"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(163, "\r\n                                " + ResetIconPath);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }

            // UI colors
            builder.OpenElement(164, "div");
            builder.AddAttribute(165, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "tw-text-sm tw-font-semibold");
            builder.AddContent(170, L["App.AppUIColors"].Value);
            builder.CloseElement();
            if (HasUIColorChanges)
            {
                builder.OpenElement(171, "svg");
                // Same reset-all wiring as the shell group, against the UI snapshot and the "ui"
                // target.
                builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResetToOriginalColors(OriginalUIThemeColors, "ui")));
                builder.AddAttribute(173, "class", "tw-h-3 tw-w-3 tw-fill-current tw-cursor-pointer hover:tw-text-opacity-75");
                builder.AddAttribute(174, "clip-rule", "evenodd");
                builder.AddAttribute(175, "fill-rule", "evenodd");
                builder.AddAttribute(176, "stroke-linejoin", "round");
                builder.AddAttribute(177, "stroke-miterlimit", "2");
                builder.AddAttribute(178, "viewBox", "0 0 24 24");
                builder.AddAttribute(179, "xmlns", "http://www.w3.org/2000/svg");
                builder.OpenElement(180, "title");
                builder.AddContent(181, L["App.ResetAllColors"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(182, "\r\n                            " + ResetIconPath);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(183, "\r\n                ");
            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-1");
            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "tw-overflow-hidden");
            builder.AddAttribute(188, "title", L["App.ImportColors"].Value);
            builder.OpenElement(189, "label");
            builder.AddAttribute(190, "class", LabelClass);
            builder.AddAttribute(191, "for", "importuiinputFile");
            builder.AddMarkupContent(192, UploadIcon + "\r\n                            ");
            builder.OpenComponent<InputFile>(193);
            builder.AddComponentParameter(194, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, x => ImportColors(x, "ui")));
            builder.AddComponentParameter(195, "id", "importuiinputFile");
            builder.AddComponentParameter(196, "class", "tw-sr-only");
            builder.AddComponentParameter(197, "accept", ".mcl");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(198, "\r\n                    ");
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "tw-overflow-hidden");
            builder.AddAttribute(201, "title", L["App.ExportColors"].Value);
            builder.OpenElement(202, "label");
            builder.AddAttribute(203, "class", LabelClass);
            builder.AddMarkupContent(204, DownloadIcon + "\r\n                            ");
            builder.OpenElement(205, "button");
            builder.AddAttribute(206, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportColors("ui")));
            builder.AddAttribute(207, "class", "tw-sr-only");
            builder.AddContent(208, L["Action.Export"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Same row layout and wiring as the shell colors, using the uicolorPicker- id prefix
            // and the "ui" target.
            if (UIThemeSettings != null)
            {
                foreach (var setting in UIThemeSettings)
                {
                    builder.OpenElement(209, "div");
                    builder.AddAttribute(210, "class", "tw-flex tw-items-center tw-space-x-6");
                    builder.OpenElement(211, "label");
                    builder.AddAttribute(212, "for", "uicolorPicker-" + setting.Name);
                    builder.AddAttribute(213, "class", "tw-flex tw-items-center tw-space-x-6 tw-cursor-pointer");
                    builder.OpenElement(214, "span");
                    builder.AddAttribute(215, "class", "tw-flex tw-items-center tw-w-6 tw-h-6 tw-border tw-rounded");
                    builder.AddAttribute(216, "style", "background-color:" + setting.GetHexColor());
                    builder.CloseElement();
                    builder.AddMarkupContent(217, "\r\n                            ");
                    builder.OpenElement(218, "span");
                    builder.AddAttribute(219, "class", "tw-text-xs tw-font-medium");
                    builder.AddContent(220, setting.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(221, "\r\n                            ");
                    builder.OpenElement(222, "input");
                    builder.AddAttribute(223, "type", "color");
                    builder.AddAttribute(224, "id", "uicolorPicker-" + setting.Name);
                    builder.AddAttribute(225, "value", setting.GetHexColor());
                    // Passes UIThemeSettings as read when the event fires, so the change lands in
                    // the list shown at that time.
                    builder.AddAttribute(226, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleColorChanged(setting, $"{x.Value}", UIThemeSettings, "ui")));
                    builder.AddAttribute(227, "class", "tw-sr-only");
                    builder.CloseElement();
                    builder.CloseElement();
                    if (IsColorChanged(setting, OriginalUIThemeColors))
                    {
                        builder.OpenElement(228, "svg");
                        builder.AddAttribute(229, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResetColor(setting, OriginalUIThemeColors, UIThemeSettings, "ui")));
                        builder.AddAttribute(230, "class", "tw-h-3 tw-w-3 tw-fill-current tw-cursor-pointer hover:tw-text-primary");
                        builder.AddAttribute(231, "clip-rule", "evenodd");
                        builder.AddAttribute(232, "fill-rule", "evenodd");
                        builder.AddAttribute(233, "stroke-linejoin", "round");
                        builder.AddAttribute(234, "stroke-miterlimit", "2");
                        builder.AddAttribute(235, "viewBox", "0 0 24 24");
                        builder.AddAttribute(236, "xmlns", "http://www.w3.org/2000/svg");
                        builder.SetKey($"{setting.Name}{setting}");
                        builder.OpenElement(237, "title");
                        builder.AddContent(238, L["App.ResetColor"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(239, "\r\n                                " + ResetIconPath);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(240, "\r\n    ");

            // Chart colors actions
            builder.OpenElement(241, "div");
            builder.AddAttribute(242, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");
            builder.OpenElement(243, "div");
            builder.AddAttribute(244, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");
            builder.OpenElement(245, "div");
            builder.AddAttribute(246, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.OpenElement(247, "div");
            builder.AddAttribute(248, "class", "tw-text-sm tw-font-semibold");
            builder.AddContent(249, L["App.ChartColors"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(250, "\r\n\r\n\r\n\r\n            ");
            builder.OpenElement(251, "div");
            builder.AddAttribute(252, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.OpenElement(253, "div");
            builder.AddAttribute(254, "class", "tw-overflow-hidden");
            builder.AddAttribute(255, "title", L["Action.Edit"].Value);
            builder.OpenElement(256, "label");
            builder.AddAttribute(257, "class", LabelClass);
            builder.AddMarkupContent(258, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M3 21v-3.75l10.85-10.85c.2-.2.51-.2.71 0l2.29 2.29c.2.2.2.51 0 .71L6 20.25H3zm14.61-13.45l1.94-1.94a.996.996 0 000-1.41l-1.42-1.42a.996.996 0 00-1.41 0l-1.94 1.94 2.830 2.83z\"></path></svg>\r\n                        ".Replace("2.830 2.83z", "2.83 2.83z"));
            builder.OpenElement(259, "button");
            // Opens the palette dialog, which is shown only while ColorPaletteDialogVisible is
            // true.
            builder.AddAttribute(260, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenChartColorsEditor));
            builder.AddAttribute(261, "class", "tw-sr-only");
            builder.AddContent(262, L["Action.Edit"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(263, "\r\n                ");
            builder.OpenElement(264, "div");
            builder.AddAttribute(265, "class", "tw-overflow-hidden");
            builder.AddAttribute(266, "title", L["App.ImportColors"].Value);
            builder.OpenElement(267, "label");
            builder.AddAttribute(268, "class", LabelClass);
            builder.AddAttribute(269, "for", "importchartFile");
            builder.AddMarkupContent(270, UploadIcon + "\r\n                ");
            builder.OpenComponent<InputFile>(271);
            // The chart import has its own handler because it parses a list of colors, not a
            // name-to-hex map.
            builder.AddComponentParameter(272, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ImportChartColors));
            builder.AddComponentParameter(273, "id", "importchartFile");
            builder.AddComponentParameter(274, "class", "tw-sr-only");
            builder.AddComponentParameter(275, "accept", ".mcl");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(276, "\r\n                ");
            builder.OpenElement(277, "div");
            builder.AddAttribute(278, "class", "tw-overflow-hidden");
            builder.AddAttribute(279, "title", L["App.ExportColors"].Value);
            builder.OpenElement(280, "label");
            builder.AddAttribute(281, "class", LabelClass);
            builder.AddMarkupContent(282, DownloadIcon + "\r\n                ");
            builder.OpenElement(283, "button");
            builder.AddAttribute(284, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportChartColors));
            builder.AddAttribute(285, "class", "tw-sr-only");
            builder.AddContent(286, L["Action.Export"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(287, "\r\n\r\n    ");

            // Chart color swatches
            builder.OpenElement(288, "div");
            builder.AddAttribute(289, "class", "tw-h-1/4 tw-flex tw-flex-col tw-space-y-4 tw-py-6 tw-overflow-auto tw-font-Poppins");
            builder.OpenElement(290, "div");
            builder.AddAttribute(291, "class", "tw-flex tw-flex-col tw-space-y-3");
            builder.OpenElement(292, "div");
            builder.OpenElement(293, "div");
            builder.AddAttribute(294, "class", "tw-flex tw-flex-wrap tw-gap-4");
            // One swatch per working chart color, in list order, so edits and imports show here on
            // the next render.
            foreach (var color in ChartColors.Colors)
            {
                builder.OpenElement(295, "div");
                builder.AddAttribute(296, "class", "tw-w-6 tw-h-6 tw-border tw-rounded");
                builder.AddAttribute(297, "style", "background-color:" + color.HexValue);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The dialog is given the working ChartColors palette. Submitting calls
            // HandleUpdateChartColorsFromEditor, and closing calls CloseChartColorsEditor.
            if (ColorPaletteDialogVisible)
            {
                builder.OpenComponent<ColorPaletteDialog>(298);
                builder.AddComponentParameter(299, "ColorPalette", ChartColors);
                builder.AddComponentParameter(300, "OnClose", EventCallback.Factory.Create(this, CloseChartColorsEditor));
                builder.AddComponentParameter(301, "OnSubmit", EventCallback.Factory.Create<SuperColorPalette>(this, HandleUpdateChartColorsFromEditor));
                builder.CloseComponent();
            }
        }

    }
}
