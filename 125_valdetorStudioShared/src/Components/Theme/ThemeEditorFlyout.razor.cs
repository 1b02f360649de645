/*
 * Provides a slide-in panel for editing the application's UI theme colors and chart colors, and
 * for saving them to a project, tenant or server target. OnInitialized copies the current colors
 * from ApplicationTheme into component state, keeps a name-to-hex baseline for per-color change
 * detection, and subscribes to the ApplicationState event that opens the panel. Picker changes,
 * resets, defaults and imports all write through ApplicationTheme or ColorSetting and then ask
 * ApplicationState to refresh the theme. Save serializes the edited state, routes it to the chosen
 * target, logs it, makes it the new baseline and closes the panel. The markup is built by hand in
 * BuildRenderTree, with each helper opening its own region so its sequence numbers restart at
 * zero.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Services;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Exceptions;
using valdetor.SolutionIO.MCL;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.ExportData;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Components.ColorPalette;
using Microsoft.AspNetCore.Components.Authorization;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using valdetor.Super.Components.Toast;

namespace valdetor.Studio.Shared.Components.Theme;

public class ThemeEditorFlyout : ComponentBase
{
    /// <summary>
    /// Shared utility class strings for dropdown rows, tool labels, tool text and the two scrolling
    /// color lists, so each helper renders the same look.
    /// </summary>
    private const string ItemClass = "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-gray-700 tw-group";
    private const string ToolLabelClass = "tw-flex tw-items-center tw-justify-between tw-px-2 tw-py-2 tw-group hover:tw-text-gray-700";
    private const string ToolTextClass = "tw-flex-1 tw-px-1 tw-text-tiny tw-font-bold";
    private const string ListClass = "tw-flex-1 tw-flex tw-flex-col tw-space-y-4 tw-py-6 tw-overflow-auto tw-font-Poppins";

    /// <summary>
    /// Raw SVG markup, emitted with AddMarkupContent so it renders as markup rather than escaped
    /// text.
    /// </summary>
    private const string DropdownToggleIcon = "<div class=\"tw-cursor-pointer\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-6 tw-h-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6.75 12a.75.75 0 1 1-1.5 0 .75.75 0 0 1 1.5 0ZM12.75 12a.75.75 0 1 1-1.5 0 .75.75 0 0 1 1.5 0ZM18.75 12a.75.75 0 1 1-1.5 0 .75.75 0 0 1 1.5 0Z\"></path></svg></div>";
    private const string SaveToProjectIcon = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M17 3H7a2 2 0 00-2 2v14a2 2 0 002 2h10a2 2 0 002-2V5a2 2 0 00-2-2zm-5 16a1.5 1.5 0 110-3 1.5 1.5 0 010 3zm3-10H8V6h7v3z\"></path></svg>";
    private const string SaveToTenantIcon = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path></svg>";
    private const string SaveToServerIcon = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M10 19h10v1h-10v-1zm14-13v18h-18v-6h-6v-18h18v6h6zm-18 0h10v-4h-14v14h4v-10zm16 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-3.93l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-2v14h14v-14zm-12 6h10v-1h-10v1zm0 3h10v-1h-10v1z\"></path></svg>";
    private const string CloseIconPath = "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18 18 6M6 6l12 12\"></path>";
    private const string ResetIconPath = "<path d=\"m3.508 6.726c1.765-2.836 4.911-4.726 8.495-4.726 5.518 0 9.997 4.48 9.997 9.997 0 5.519-4.479 9.999-9.997 9.999-5.245 0-9.553-4.048-9.966-9.188-.024-.302.189-.811.749-.811.391 0 .715.3.747.69.351 4.369 4.012 7.809 8.47 7.809 4.69 0 8.497-3.808 8.497-8.499 0-4.689-3.807-8.497-8.497-8.497-3.037 0-5.704 1.597-7.206 3.995l1.991.005c.414 0 .75.336.75.75s-.336.75-.75.75h-4.033c-.414 0-.75-.336-.75-.75v-4.049c0-.414.336-.75.75-.75s.75.335.75.75z\" fill-rule=\"nonzero\"></path>";
    private const string DefaultIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M12 8.5c-1.93 0-3.5 1.57-3.5 3.5s1.57 3.5 3.5 3.5 3.5-1.57 3.5-3.5-1.57-3.5-3.5-3.5zm8.94 2.5l-1.06-.27c-.12-.46-.27-.91-.46-1.35l.75-.75c.39-.39.39-1.02 0-1.41l-1.42-1.42c-.39-.39-1.02-.39-1.41 0l-.75.75c-.44-.19-.89-.34-1.35-.46L14.5 3.06c-.09-.52-.5-.91-1.06-.91h-2.88c-.56 0-.97.39-1.06.91L9.06 5.06c-.46.12-.91.27-1.35.46l-.75-.75c-.39-.39-1.02-.39-1.41 0L4.12 6.12c-.39.39-.39 1.02 0 1.41l.75.75c-.19.44-.34.89-.46 1.35L3.06 11c-.52.09-.91.5-.91 1.06v2.880c0 .56.39.97.91 1.06l1.06.27c.12.46.27.91.46 1.35l-.75.75c-.39.39-.39 1.02 0 1.41l1.42 1.42c.39.39 1.02.39 1.41 0l.75-.75c.44.19.89.34 1.35.46L9.5 20.94c.09.52.5.91 1.06.91h2.88c.56 0 .97-.39 1.06-.91l.27-1.06c.46-.12.91-.27 1.35-.46l.75.75c.39.39 1.02.39 1.41 0l1.42-1.42c.39-.39.39-1.02 0-1.41l-.75-.75c.19-.44.34-.89.46-1.35l1.06-.27c.52-.09.91-.5.91-1.06v-2.88c0-.56-.39-.97-.91-1.06zm-3.07 4.15c-.31.75-.76 1.410-1.33 1.98s-1.23 1.02-1.98 1.33c-.75.31-1.56.48-2.37.48s-1.62-.17-2.37-.48c-.75-.31-1.41-.76-1.98-1.33s-1.02-1.23-1.33-1.98c-.31-.75-.48-1.56-.48-2.37s.17-1.62.48-2.37c.31-.75.76-1.41 1.33-1.98s1.23-1.02 1.98-1.33c.75-.31 1.56-.48 2.37-.48s1.62.17 2.37.48c.75.31 1.41.76 1.98 1.33s1.02 1.23 1.33 1.98c.31.75.48 1.56.48 2.37s-.17 1.62-.48 2.37z\"></path></svg>";
    private const string ImportIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M9 8h-4l7-8 7 8h-4v9h-6v-9zm12 11v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>";
    private const string ExportIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M15 10h4l-7 8-7-8h4v-10h6v10zm6 9v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>";
    private const string EditIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M3 21v-3.75l10.85-10.85c.2-.2.51-.2.71 0l2.29 2.29c.2.2.2.51 0 .71L6 20.25H3zm14.61-13.45l1.94-1.94a.996.996 0 000-1.41l-1.42-1.42a.996.996 0 00-1.41 0l-1.94 1.94 2.83 2.83z\"></path></svg>";

    /// <summary>
    /// Both cascading values come from ancestor components; ApplicationState supplies the open
    /// trigger, the current ids, the action log and theme refreshes.
    /// </summary>
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
    [CascadingParameter] public required ApplicationThemeColorsComponent ApplicationColorsComponent { get; set; }

    [Inject] public required ClipboardService Clipboard { get; set; }
    [Inject] public required ExportDataJsInterop ExportDataService { get; set; }


    /// <summary>
    /// whether the theme editor flyout is opened
    /// </summary>
    public Boolean Opened { get; private set; } = false;

    [Inject] public required ServerSettingsHelper ServerSettingsHelper { get; set; }
    [Inject] public required MessageService MessageService { get; set; }
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
    [Inject] public required NavigationManager Navigator { get; set; }

    [Inject] public required ISessionBus SessionBus { get; set; }
    /// <summary>
    /// Marked required, but its value is assigned in OnInitialized and reassigned after defaults or
    /// an import so that it follows ApplicationTheme.ApplicationColors.
    /// </summary>
    public required ColorSetting[] UIThemeSettings { get; set; }
    /// <summary>
    /// Baseline of setting name to hex string, used by IsColorChanged, ResetColor and
    /// ResetToOriginalColors; it is replaced with the saved values after a successful Save.
    /// </summary>
    private Dictionary<string, string>? OriginalUIThemeColors { get; set; }

    public List<Guid> Subscriptions { get; private set; } = new List<Guid>();

    public Boolean SavingSettings { get; private set; }
    /// <summary>
    /// Starts as tw-invisible and becomes tw-visible on the first open; it is never set back, so
    /// after closing, only the Opened-based width and hidden classes collapse the panel.
    /// </summary>
    public string InitialClass { get; set; } = "tw-invisible";
    /// <summary>
    /// Set by any color change and cleared only by ResetToOriginalColors; while true, the UI
    /// toolbar shows the reset-all icon.
    /// </summary>
    public Boolean HasColorChanges { get; private set; } = false;
    public Boolean OverrideNavigation { get; private set; }
    public Boolean PendingWarningsDialogVisible { get; private set; }
    public string? NavigationTargetLocation { get; private set; }
    /// <summary>
    /// Holds a copy of ChartColors while the palette dialog is open and null otherwise.
    /// </summary>
    public SuperColorPalette PalleteToEdit { get; private set; } = null!;
    public SuperColorPalette ChartColors { get; private set; } = new SuperColorPalette();
    public SuperColorPalette OriginalChartColors { get; private set; } = new SuperColorPalette();
    public bool ColorPaletteDialogVisible { get; private set; }
    public Guid CurrentProjectId { get; private set; }
    public Guid CurrentUserId { get; private set; }
    public Guid CurrentTenantId { get; private set; }

    protected override void OnInitialized()
    {
        // Component state starts from whatever ApplicationTheme currently holds, so reopening the
        // panel shows the live theme.
        UIThemeSettings = ApplicationTheme.ApplicationColors;

        // Snapshot as strings, so later in-place SetNewColor calls on the settings cannot alter
        // the baseline; ToDictionary throws if two settings share a Name.
        OriginalUIThemeColors = ApplicationTheme.ApplicationColors
            .ToDictionary(v => v.Name, v => v.GetHexColor());

        // Each chart hex string is wrapped in a SuperColor with a fresh Guid, giving the palette
        // editor a distinct identity per entry even when two colors are equal.
        var chartColors = ApplicationTheme.GetChartColors()
            .Select(x => new SuperColor(Guid.NewGuid(), x))
            .ToList();
        this.ChartColors = new SuperColorPalette()
        {
            Name = "Colors",
            Colors = chartColors.ToList()
        };
        // A record copy taken with a with expression after the palette is built.
        this.OriginalChartColors = this.ChartColors with { };
        // Opening is event-driven: any code that raises OnTriggerThemeFlyout on the shared
        // ApplicationState runs OpenThemeEditorFlyout.
        this.ApplicationState.OnTriggerThemeFlyout += OpenThemeEditorFlyout;
    }

    private void ShowPendingChangesWarning()
    {
        // StateHasChanged is called directly, so this must run on the renderer's synchronization
        // context, as event handlers do.
        PendingWarningsDialogVisible = true;
        StateHasChanged();
    }

    private string GetHexValue(System.Drawing.Color color)
    {
        // For a color built from ARGB values this yields #RRGGBB; for example R=30, G=64, B=175
        // gives #1E40AF, the form that the swatch style and the color input value need.
        return System.Drawing.ColorTranslator.ToHtml(color);
    }


    private async Task HandleColorChanged(ColorSetting setting, string hexColor)
    {
        // Any picker change marks the form dirty, even when the new value equals the old one.
        HasColorChanges = true;
        // The lookup is by Name in the current UIThemeSettings rather than on the passed object,
        // so after defaults or an import it updates the entry shown now; an unknown name matches
        // nothing and the ?. skips the call.
        UIThemeSettings.FirstOrDefault(x => x.Name == setting.Name)?.SetNewColor(hexColor);

        // The changed setting only reaches the rest of the app through this refresh, so the
        // preview follows each pick before anything is saved.
        await this.ApplicationState.RefreshApplicationTheme();
    }

    public async Task RefreshAllColors()
    {
        // Re-reads the settings array from ApplicationTheme and then refreshes, so any changes
        // made to the theme elsewhere are picked up.
        UIThemeSettings = ApplicationTheme.ApplicationColors;
        await this.ApplicationState.RefreshApplicationTheme();
    }

    public bool IsColorChanged(ColorSetting setting)
    {
        // A missing baseline dictionary, a name absent from it, or a blank stored value all count
        // as unchanged and return false.
        var originalValue = OriginalUIThemeColors?.GetValueOrDefault(setting.Name);
        if (string.IsNullOrWhiteSpace(originalValue) == false)
        {
            var value = setting.GetHexColor();
            // Compares hex strings as plain strings: baseline #1E40AF against current #1E40AF
            // returns false, and after picking #ff0000 it returns true, so a reset icon is
            // rendered for that row.
            return !Equals(originalValue, value);
        }
        return false;
    }

    public async Task ResetColor(ColorSetting setting)
    {
        // Only names with a non-blank baseline can be reset; for others the call does nothing.
        var orginalValue = OriginalUIThemeColors?.GetValueOrDefault(setting.Name);
        if (string.IsNullOrWhiteSpace(orginalValue) == false)
        {
            // Goes through HandleColorChanged so the same name lookup, dirty flag and theme
            // refresh apply as for a manual pick.
            await HandleColorChanged(setting, orginalValue);
        }
    }

    private async Task SaveToTenant(Dictionary<string, string> applicationColors, List<string> chartColors)
    {
        // Application colors are written before chart colors; if the first call throws, the second
        // never runs and Save's catch shows the error.
        await TenantSettingsHelper.SaveApplicationColorsSettings(ApplicationState.GetCurrentTenantId(), applicationColors);
        await TenantSettingsHelper.SaveApplicationChartColorsSettings(this.ApplicationState.GetCurrentTenantId(), chartColors);
    }

    private void SaveToServer(Dictionary<string, string> applicationColors, List<string> chartColors)
    {
        // Runs synchronously, and Save calls it without awaiting.
        valdetor.Studio.Helpers.ServerSettingsHelper.SaveApplicationColorsSettings(applicationColors);
        ServerSettingsHelper.SaveApplicationChartColorsSettings(chartColors);
    }

    private async Task SaveToProject(Dictionary<string, string> applicationColors, List<string> chartColors)
    {
        // Project and user ids are read once, so both writes go to the same project under the same
        // user.
        var projectId = ApplicationState.GetCurrentProjectId();
        var userId = ApplicationState.GetCurrentUserId();
        await ProjectSettingsHelper.SaveApplicationColorsSettings(projectId, applicationColors, userId);
        await ProjectSettingsHelper.SaveApplicationChartColorsSettings(projectId, chartColors, userId);
    }

    public async Task Save(EThemeSettingsTarget saveTarget)
    {
        // Raised before the first await and cleared in finally.
        SavingSettings = true;
        try
        {
            // Yields once so that the render queued by InvokeAsync can show the saving state
            // before the slower writes begin.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Captures the values being saved: settings become a name-to-hex map, and chart colors
            // become a hex list in palette order; duplicate setting names make ToDictionary throw,
            // which the catch reports.
            var applicationColors = UIThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor());
            var chartColors = ChartColors.Colors.Select(x => x.HexValue).ToList();

            // A target outside these three cases writes nothing, but the code below still logs and
            // runs UpdateUI.
            switch (saveTarget)
            {
                case EThemeSettingsTarget.Project:
                    await SaveToProject(applicationColors, chartColors);
                    break;
                case EThemeSettingsTarget.Tenant:
                    await SaveToTenant(applicationColors, chartColors);
                    break;
                case EThemeSettingsTarget.Server:
                    SaveToServer(applicationColors, chartColors);
                    break;
            }

            // Each save logs two Save actions whose JSON payloads carry the saved values; for
            // Tenant the labels are TenantApplicationColors and TenantChartColors.
            ApplicationState.ActionLogScoped.LogSimpleAction(
                "Save",
                applicationColors != null
                    ? JsonSerializer.Serialize(applicationColors)
                    : string.Empty,
                $"{saveTarget}ApplicationColors");
            ApplicationState.ActionLogScoped.LogSimpleAction(
                "Save",
                chartColors != null
                    ? JsonSerializer.Serialize(chartColors)
                    : string.Empty,
                $"{saveTarget}ChartColors");
            // Passes the enum name as text; UpdateUI uses it both to decide on a theme reload and
            // in the success message.
            await UpdateUI(applicationColors, chartColors, $"{saveTarget}");
        }
        catch (Exception exc)
        {
            // Errors from any target or from UpdateUI end up here, so the panel stays open when a
            // save fails.
            MessageService.ShowError(exc);
        }
        finally
        {
            // This is reset whether or not any step above throws.
            SavingSettings = false;
        }
    }

    private async Task UpdateUI(Dictionary<string, string> applicationColors, List<string> chartColors, String saveTarget)
    {
        // Pushes the saved values into ApplicationTheme so that a later open or refresh reads
        // them.
        ApplicationTheme.UpdateApplicationColorList(applicationColors);
        ApplicationTheme.SetChartColors(chartColors.ToList());
        // Makes the saved map the new baseline, so IsColorChanged returns false for every row and
        // the per-row reset icons disappear on the next render.
        this.OriginalUIThemeColors = applicationColors;
        // Compares against the text form of the enum, so only a Project save skips
        // SetAndRefreshApplicationTheme; Tenant and Server saves run it before closing.
        if (saveTarget != $"{EThemeSettingsTarget.Project}")
        {
            await ApplicationState.SetAndRefreshApplicationTheme();
        }
        await CloseFlyout();
        // For example, a Tenant save shows "Tenant color settings saved!".
        MessageService.ShowSuccess(saveTarget + " color settings saved!");
    }

    private async Task ResetToOriginalColors()
    {
        // Only UI colors are restored; chart colors and UIThemeSettings are left as they are, and
        // the refresh carries the restored list to the app.
        if (this.OriginalUIThemeColors != null)
        {
            HasColorChanges = false;
            ApplicationTheme.UpdateApplicationColorList(OriginalUIThemeColors);
            await ApplicationState.RefreshApplicationTheme();
        }
    }

    private async Task OpenThemeEditorFlyout(OpenThemeEditorFlyoutEvent args)
    {
        // Two renders are needed: the first makes the element visible while Opened is still false
        // and the width is zero, and the second applies the open width.
        this.InitialClass = "tw-visible";
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
        this.Opened = true;
        await Task.Delay(1); // allow for a css transition animation
        await InvokeAsync(StateHasChanged);
    }

    private async Task CloseFlyout()
    {
        // Only Opened changes; InitialClass stays tw-visible, and the false flag switches the root
        // to the zero-width hidden classes.
        this.Opened = false;
        await Task.Delay(1); // allow for a css transition animation
        await InvokeAsync(StateHasChanged);
    }

    private async Task OpenChartColorsEditor()
    {
        // Record copy of the live palette taken as the dialog opens.
        this.PalleteToEdit = ChartColors with { };
        this.ColorPaletteDialogVisible = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }
    private async Task CloseChartColorsEditor()
    {
        // Clearing the dialog flag is what removes ColorPaletteDialog from the render tree in
        // BuildRenderTree.
        this.PalleteToEdit = null!;
        this.ColorPaletteDialogVisible = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleUpdateChartColorsFromEditor(SuperColorPalette? palette)
    {
        // A null palette updates nothing, but the dialog is still closed below.
        if (palette != null)
        {
            // The palette list replaces the live one, so the swatches and later saves, copies and
            // exports use the edited order and values.
            ChartColors.Colors = palette.Colors;

            var chartColors = ChartColors.Colors.Select(x => x.HexValue).ToList();

            // The theme and the bus event get the same hex list, so ApplicationTheme and the
            // charts agree.
            ApplicationTheme.SetChartColors(chartColors);

            var chartColorsEvent = new RefreshValdetorChartsEvents()
            {
                ChartColors = chartColors
            };
            // Published on the session bus so that chart components subscribed to this event can
            // redraw with the new colors without a theme refresh.
            SessionBus.Publish(chartColorsEvent);
        }
        await CloseChartColorsEditor();
    }

    private async Task CopyColors()
    {
        try
        {
            // Builds the same MCL JSON that ExportColors downloads, so copied text and exported
            // files share one format.
            var json = MclProjectWriter.CreateColorsMclJson(UIThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor()));
            // A null or empty result gets an error toast instead of writing to the clipboard; both
            // toasts use a Timeout of 3000.
            if (string.IsNullOrEmpty(json) == false)
            {
                await Clipboard.WriteTextAsync(json);

                MessageService.ShowToast(new ToastMessage()
                {
                    Content = "Colors Copied!",
                    Type = EToastType.Success,
                    Timeout = 3000,
                });

            }
            else
            {
                MessageService.ShowToast(new ToastMessage()
                {
                    Content = "Error copying Colors!",
                    Type = EToastType.Error,
                    Timeout = 3000,
                });
            }
        }
        catch (Exception exc)
        {
            // Here the exception object goes to ShowError, while most other handlers in this class
            // pass only its Message.
            MessageService.ShowError(exc);
        }
    }

    private async Task LoadDefaultColors()
    {
        try
        {
            //Load Default Colors
            ApplicationTheme.LoadDefaultChartColors();
            // Both defaults are loaded into ApplicationTheme first, and the component state below
            // is then rebuilt from it.
            ApplicationTheme.LoadDefaultApplicationColors();

            // OriginalUIThemeColors is left as it was, so every default that differs from the last
            // saved baseline shows a reset icon.
            UIThemeSettings = ApplicationTheme.ApplicationColors;

            // Rebuilt the same way as in OnInitialized, with new Guids for every chart entry.
            var chartColors = ApplicationTheme.GetChartColors()
                .Select(x => new SuperColor(Guid.NewGuid(), x))
                .ToList();
            this.ChartColors = new SuperColorPalette()
            {
                Name = "Colors",
                Colors = chartColors.ToList()
            };

            // Renders the new lists first and then refreshes the application theme.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            await this.ApplicationState.RefreshApplicationTheme();
        }
        catch (Exception exc)
        {
            MessageService.ShowError(exc.Message);
        }
    }

    private async Task ImportColors(InputFileChangeEventArgs e)
    {
        try
        {
            var inputFile = e.File;

            // Checks run in order: a non-empty name, then the extension, and only then is the file
            // read.
            if (string.IsNullOrEmpty(inputFile.Name))
            {
                MessageService.ShowWarning(L["Theme.UnsupportedFilename"]);
                return;
            }

            // Path.GetExtension includes the dot and the comparison is exact, so only a lower-case
            // .mcl extension passes; the accept filter on the input does not replace this check.
            if (Path.GetExtension(inputFile.Name) != ".mcl")
            {
                MessageService.ShowWarning(L["Theme.UnsupportedFileType"]);
                return;
            }

            // At most 512000 bytes are allowed; reading a larger file throws, and the catch shows
            // the message.
            var reader = new StreamReader(inputFile.OpenReadStream(maxAllowedSize: 512000));
            var content = await reader.ReadToEndAsync();

            // A null result means the content could not be read as a colors MCL; it is reported,
            // and no state changes.
            var fields = MclProjectReader.LoadColorsMclJson(content);

            if (fields == null)
            {
                MessageService.ShowError(L["Theme.ErrorImportingColors"]);
                return;
            }

            // Imported values go into ApplicationTheme first, and UIThemeSettings is then re-read
            // from it; the baseline is not changed, so imported differences show reset icons.
            ApplicationTheme.UpdateApplicationColorList(fields);
            UIThemeSettings = ApplicationTheme.ApplicationColors;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            await this.ApplicationState.RefreshApplicationTheme();
        }
        catch (Exception exc)
        {
            MessageService.ShowError(exc.Message);
        }
    }

    private async Task ImportChartColors(InputFileChangeEventArgs e)
    {
        try
        {
            var inputFile = e.File;

            if (string.IsNullOrEmpty(inputFile.Name))
            {
                MessageService.ShowWarning(L["Theme.UnsupportedFilename"]);
                return;
            }

            if (Path.GetExtension(inputFile.Name) != ".mcl")
            {
                MessageService.ShowWarning(L["Theme.UnsupportedFileType"]);
                return;
            }

            var reader = new StreamReader(inputFile.OpenReadStream(maxAllowedSize: 512000));
            var content = await reader.ReadToEndAsync();

            // Same checks and size limit as ImportColors, but the content is parsed as a chart
            // color list.
            var fields = MclProjectReader.LoadChartColorsMclJson(content);

            if (fields == null)
            {
                MessageService.ShowError(L["Theme.ErrorImportingChartColors"]);
                return;
            }

            // The theme holds the imported list, and ChartColors is then rebuilt from the theme
            // with new Guids.
            ApplicationTheme.SetChartColors(fields);

            var chartColors = ApplicationTheme.GetChartColors()
                .Select(x => new SuperColor(Guid.NewGuid(), x))
                .ToList();
            this.ChartColors = new SuperColorPalette()
            {
                Name = "Colors",
                Colors = chartColors.ToList()
            };

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            await this.ApplicationState.RefreshApplicationTheme();
        }
        catch (Exception exc)
        {
            MessageService.ShowError(exc.Message);
        }
    }

    private async Task ExportColors()
    {

        // The MCL JSON is built before the try block, so only the encoding and download are
        // covered by the catch.
        string mcl = MclProjectWriter.CreateColorsMclJson(UIThemeSettings.ToDictionary(v => v.Name, v => v.GetHexColor()));
        try
        {
            var data = System.Text.Encoding.ASCII.GetBytes(mcl);

            if (data != null)
            {
                // The download is always named Colors.mcl, the extension that ImportColors
                // accepts.
                var fileName = "Colors.mcl";
                await ExportDataService.DownloadData(data, fileName);
            }
        }
        catch (Exception exc)
        {
            MessageService.ShowError(exc.Message);
        }
    }

    private async Task CopyChartColors()
    {
        try
        {
            var json = MclProjectWriter.CreateChartColorsMclJson(ChartColors.Colors.Select(x => x.HexValue).ToList());
            if (string.IsNullOrEmpty(json) == false)
            {
                await Clipboard.WriteTextAsync(json);

                MessageService.ShowToast(new ToastMessage()
                {
                    Content = "Chart Colors Copied!",
                    Type = EToastType.Success,
                    Timeout = 3000,
                });

            }
            else
            {
                MessageService.ShowToast(new ToastMessage()
                {
                    Content = "Error copying Chart Colors!",
                    Type = EToastType.Error,
                    Timeout = 3000,
                });
            }
        }
        catch (Exception exc)
        {
            MessageService.ShowError(exc.Message);
        }
    }

    private async Task ExportChartColors()
    {
        try
        {
            // Chart colors go out in palette order under the file name ChartColors.mcl, matching
            // what ImportChartColors expects.
            string mcl = MclProjectWriter.CreateChartColorsMclJson(ChartColors.Colors.Select(x => x.HexValue).ToList());
            var data = System.Text.Encoding.ASCII.GetBytes(mcl);

            if (data != null)
            {
                var fileName = "ChartColors.mcl";
                await ExportDataService.DownloadData(data, fileName);
            }
        }
        catch (Exception exc)
        {
            // Errors are wrapped in a ValdetorException with a fixed message before being shown.
            MessageService.ShowError(new ValdetorException("Error saving chart colors", exc));
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Stops clicks inside the panel from bubbling to parent elements, so click handlers on
        // ancestors do not run for them.
        builder.AddEventStopPropagationAttribute(1, "onclick", true);
        // Class list example: on first render it ends in tw-invisible tw-w-0 tw-hidden; after
        // opening it ends in tw-visible tw-w-[30rem].
        builder.AddAttribute(2, "class", "tw-font-Poppins tw-text-black tw-shadow-md tw-h-screen tw-flex tw-flex-col tw-bg-white tw-p-6 tw-overflow-hidden tw-isolate tw-absolute tw-right-0 " + InitialClass + " " + (Opened ? "tw-w-[30rem]" : "tw-w-0 tw-hidden"));
        builder.AddAttribute(3, "style", "z-index:10000000;");

        // Each helper receives one sequence number and opens a region, so their internal numbers
        // cannot clash with those used here.
        RenderHeader(builder, 4);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-6 tw-overflow-hidden");
        RenderUIColorsToolbar(builder, 7);
        RenderUIColorSettings(builder, 8);
        RenderChartColorsToolbar(builder, 9);
        RenderChartColorSwatches(builder, 10);
        builder.CloseElement();

        builder.CloseElement();

        // The palette dialog is a sibling after the panel's root element, present only while
        // ColorPaletteDialogVisible is true.
        if (ColorPaletteDialogVisible)
        {
            builder.OpenComponent<ColorPaletteDialog>(11);
            builder.AddComponentParameter(12, "ColorPalette", ChartColors);
            // Closing the dialog only hides it; submitting applies the palette in
            // HandleUpdateChartColorsFromEditor, which then closes it.
            builder.AddComponentParameter(13, "OnClose", EventCallback.Factory.Create(this, CloseChartColorsEditor));
            builder.AddComponentParameter(14, "OnSubmit", EventCallback.Factory.Create<SuperColorPalette>(this, HandleUpdateChartColorsFromEditor));
            builder.CloseComponent();
        }
    }

    private void RenderHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-items-center tw-justify-between");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-text-xl tw-font-bold tw-py-6 tw-flex-shrink-0");
        builder.AddContent(4, L["Theme.ThemeColors"]);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-w-full tw-flex tw-items-center tw-space-x-3 tw-justify-end");

        // The dropdown's toggle is the three-dot markup, and its content is the save menu, so
        // saving starts here.
        builder.OpenComponent<ValdetorDropdown>(7);
        builder.AddComponentParameter(8, "AutoElevate", (bool?)true);
        builder.AddComponentParameter(9, "DropdownToggleTemplate", (RenderFragment)(toggle => toggle.AddMarkupContent(0, DropdownToggleIcon)));
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)RenderSaveMenu);
        builder.CloseComponent();

        builder.OpenElement(11, "svg");
        // Clicking the close icon only collapses the panel; edited colors stay applied to the
        // theme.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFlyout));
        builder.AddAttribute(13, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(14, "fill", "none");
        builder.AddAttribute(15, "viewBox", "0 0 24 24");
        builder.AddAttribute(16, "stroke-width", "1.5");
        builder.AddAttribute(17, "stroke", "currentColor");
        builder.AddAttribute(18, "class", "tw-h-6 tw-w-6 hover:tw-text-danger tw-cursor-pointer");
        builder.AddMarkupContent(19, CloseIconPath);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    private void RenderSaveMenu(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ValdetorDropdownItemsContainer>(0);
        builder.AddComponentParameter(1, "class", "tw-absolute tw-bg-white tw-right-0 tw-top-8 tw-py-1 tw-w-max tw-rounded-lg tw-border tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-sm tw-text-black");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderSaveMenuItems);
        builder.CloseComponent();
    }

    private void RenderSaveMenuItems(RenderTreeBuilder builder)
    {
        RenderSaveMenuItem(builder, 0, EThemeSettingsTarget.Project, SaveToProjectIcon, "Theme.SaveToProject");
        // On desktop only the project target is listed; elsewhere tenant and server items are
        // added, each wrapped in an authorization check.
        if (!CyraNexStaticInfo.IsDesktop)
        {
            RenderAuthorizedSaveMenuItem(builder, 1, "ThemeSaveToTenantPolicy", EThemeSettingsTarget.Tenant, SaveToTenantIcon, "Theme.SaveToTenant");
            RenderAuthorizedSaveMenuItem(builder, 2, "ThemeSaveToServerPolicy", EThemeSettingsTarget.Server, SaveToServerIcon, "Theme.SaveToServer");
        }
    }

    private void RenderAuthorizedSaveMenuItem(RenderTreeBuilder builder, int sequence, string policy, EThemeSettingsTarget target, string icon, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddComponentParameter(1, "Policy", policy);
        // AuthorizeView renders this content only for users who satisfy the named policy; the
        // authentication state is not used, and the item is the same as an unguarded one.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment<AuthenticationState>)(context => item => RenderSaveMenuItem(item, 0, target, icon, textKey)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderSaveMenuItem(RenderTreeBuilder builder, int sequence, EThemeSettingsTarget target, string icon, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ValdetorDropdownItem>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenElement(0, "div");
            item.AddAttribute(1, "class", ItemClass);
            // The lambda captures this item's target, so each menu row calls Save with its own
            // destination.
            item.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Save(target)));
            item.AddMarkupContent(3, icon);
            item.OpenElement(4, "div");
            item.AddAttribute(5, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
            item.AddContent(6, L[textKey]);
            item.CloseElement();
            item.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderUIColorsToolbar(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-4");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-text-sm tw-font-semibold");
        builder.AddContent(6, L["Theme.UIColors"]);
        builder.CloseElement();
        // The reset-all icon is shown only while HasColorChanges is true and has no key.
        if (HasColorChanges)
        {
            RenderResetIcon(builder, 7, "tw-h-3 tw-w-3 tw-fill-current tw-cursor-pointer hover:tw-text-opacity-75", "Theme.ResetAllColors", ResetToOriginalColors, null);
        }
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-space-x-4");
        RenderToolButton(builder, 10, DefaultIcon, "Theme.Default", "Default", LoadDefaultColors);
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-2");
        // The id ties the label's for attribute to this input; it must differ from the chart
        // import id or both labels would open the same picker.
        RenderImportButton(builder, 13, "import_bulk_users", ImportColors);
        RenderToolButton(builder, 14, ExportIcon, "Theme.ExportColors", "Export", ExportColors);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    private void RenderUIColorSettings(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ListClass);
        // One row per setting, in array order; with a null array the list container is rendered
        // empty.
        if (UIThemeSettings != null)
        {
            foreach (var setting in UIThemeSettings)
            {
                // The id comes from the setting name, so names must be unique for each label to
                // open its own picker.
                var pickerId = "colorPicker-" + setting.Name;

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-6");

                // The label wraps the swatch and name and points at the hidden color input, so
                // clicking either opens the native picker.
                builder.OpenElement(4, "label");
                builder.AddAttribute(5, "for", pickerId);
                builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-space-x-6 tw-cursor-pointer");

                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "tw-flex tw-items-center tw-w-6 tw-h-6 tw-border tw-rounded");
                builder.AddAttribute(9, "style", "background-color:" + GetHexValue(setting.ColorObject) + ";");
                builder.CloseElement();

                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "tw-text-xs tw-font-medium");
                builder.AddContent(12, setting.Name);
                builder.CloseElement();

                builder.OpenElement(13, "input");
                builder.AddAttribute(14, "type", "color");
                builder.AddAttribute(15, "id", pickerId);
                builder.AddAttribute(16, "value", GetHexValue(setting.ColorObject));
                // The color input reports its value as a #rrggbb string, which is passed straight
                // to HandleColorChanged.
                builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleColorChanged(setting, $"{x.Value}")));
                builder.AddAttribute(18, "class", "tw-sr-only");
                builder.CloseElement();

                builder.CloseElement();

                // The reset icon appears only for rows that differ from the baseline.
                if (IsColorChanged(setting))
                {
                    // A key is set for this icon so the renderer can tell each row's icon apart as
                    // rows gain or lose it.
                    RenderResetIcon(builder, 19, "tw-h-3 tw-w-3 tw-fill-current tw-cursor-pointer hover:tw-text-primary", "Theme.ResetColor", () => ResetColor(setting), $"{setting.Name}{setting}");
                }

                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseRegion();
    }

    private void RenderChartColorsToolbar(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-2");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-text-sm tw-font-semibold");
        builder.AddContent(8, L["Theme.ChartColors"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "tw-flex tw-items-center tw-space-x-4");
        RenderToolButton(builder, 11, EditIcon, "Action.Edit", "Edit", OpenChartColorsEditor);
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-space-x-2");
        RenderImportButton(builder, 14, "importchartFile", ImportChartColors);
        RenderToolButton(builder, 15, ExportIcon, "Theme.ExportColors", "Export", ExportChartColors);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    private void RenderChartColorSwatches(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ListClass);
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-space-y-3");
        builder.OpenElement(4, "div");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-flex tw-flex-wrap tw-gap-4");
        // One swatch per chart color, in palette order; swatches have no click handler, and
        // editing goes through the Edit tool.
        foreach (var color in ChartColors.Colors)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-w-6 tw-h-6 tw-border tw-rounded");
            builder.AddAttribute(9, "style", "background-color:" + color.HexValue);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    private void RenderToolButton(RenderTreeBuilder builder, int sequence, string icon, string textKey, string buttonText, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-overflow-hidden");
        // The hidden button is the first labelable element inside the label, so a click anywhere
        // on the icon or text activates it and runs onClick.
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", ToolLabelClass);
        builder.AddMarkupContent(4, icon);
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", ToolTextClass);
        builder.AddContent(7, L[textKey]);
        builder.CloseElement();
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(10, "class", "tw-sr-only");
        // buttonText is a fixed string for assistive technology; the visible text comes from the
        // localizer key.
        builder.AddContent(11, buttonText);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    private void RenderImportButton(RenderTreeBuilder builder, int sequence, string inputId, Func<InputFileChangeEventArgs, Task> onChange)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-overflow-hidden");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", ToolLabelClass);
        // The label's for attribute targets the InputFile id passed in, so clicking the icon or
        // text opens the file dialog of the hidden input.
        builder.AddAttribute(4, "for", inputId);
        builder.AddMarkupContent(5, ImportIcon);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", ToolTextClass);
        builder.AddContent(8, L["Theme.ImportColors"]);
        builder.CloseElement();
        builder.OpenComponent<InputFile>(9);
        builder.AddComponentParameter(10, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, onChange));
        builder.AddComponentParameter(11, "id", inputId);
        builder.AddComponentParameter(12, "class", "tw-sr-only");
        // Limits the picker to .mcl files; the import handlers still check the name themselves.
        builder.AddComponentParameter(13, "accept", ".mcl");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    private void RenderResetIcon(RenderTreeBuilder builder, int sequence, string cssClass, string titleKey, Func<Task> onClick, string? key)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "svg");
        // The key must be set right after OpenElement and before any attribute, because the
        // builder applies it to the frame just opened.
        if (key != null)
        {
            builder.SetKey(key);
        }
        builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "clip-rule", "evenodd");
        builder.AddAttribute(4, "fill-rule", "evenodd");
        builder.AddAttribute(5, "stroke-linejoin", "round");
        builder.AddAttribute(6, "stroke-miterlimit", "2");
        builder.AddAttribute(7, "viewBox", "0 0 24 24");
        builder.AddAttribute(8, "xmlns", "http://www.w3.org/2000/svg");
        // An SVG title child gives the icon its localized tooltip.
        builder.OpenElement(9, "title");
        builder.AddContent(10, L[titleKey]);
        builder.CloseElement();
        builder.AddMarkupContent(11, ResetIconPath);
        builder.CloseElement();

        builder.CloseRegion();
    }
}
