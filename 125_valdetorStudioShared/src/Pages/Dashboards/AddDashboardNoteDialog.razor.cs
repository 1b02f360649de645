/*
 * Renders a dialog in code that creates or edits a note panel on a dashboard. On initialization it
 * enters edit mode when InputPanel is supplied and copies that panel's title, text, note options
 * and colors into local state; otherwise it starts from default options. The body's inputs write
 * back into that state, and the footer's Create or Update button runs ValidateInputSettings, which
 * checks the title and then branches by mode. Creating publishes an add event on the session bus
 * and closes the dialog. Updating saves a rebuilt panel through DashboardPanelIO, swaps it into
 * the dashboard, publishes an update event and reports it through OnPanelUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Dashboard.Panels.Note;
using valdetor.Studio.Shared.Resources;
using valdetor.SolutionIO;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Services;
using System.Text.Json;

namespace valdetor.Studio.Shared.Pages.Dashboards
{
  /// <summary>
  /// Form state lives in plain properties that every render reads, so a handler only has to set
  /// them and let Blazor re-render.
  /// </summary>
  public class AddDashboardNoteDialog : ComponentBase
  {
    /// <summary>
    /// Supplies the current user's id and display name, which are stamped as creator on new panels
    /// and as modifier on updates.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required ILogger<AddDashboardNoteDialog> Log { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    /// <summary>
    /// Invoked with false by Cancel, by the dialog's own close and at the end of a create; the edit
    /// path does not raise it.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnCloseDialog { get; set; }

    /// <summary>
    /// Raised only on the edit path, with the newly built panel that replaced InputPanel.
    /// </summary>
    [Parameter]
    public EventCallback<DashboardPanelBase> OnPanelUpdated { get; set; }

    /// <summary>
    /// Its id goes on new panels and events, and in edit mode its panel list is searched for
    /// InputPanel so the updated panel can be swapped in.
    /// </summary>
    [Parameter]
    public required ValdetorDashboard Dashboard { get; set; }

    /// <summary>
    /// Null means create mode, and a non-null panel means edit mode and seeds the form. It is read
    /// only in OnInitialized, where EditMode is set.
    /// </summary>
    [Parameter]
    public DashboardPanelBase? InputPanel { get; set; } = null;

    /// <summary>
    /// Forwarded to SuperDialog as IsDialogShown on each render.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; } = false;

    public bool FirstRender { get; private set; } = false;
    public List<string> ValidationErrorMessages { get; private set; }

    /// <summary>
    /// Bound to the title input. Validation clears it when the title is disabled, so a note without
    /// a title is stored with an empty string.
    /// </summary>
    private string Title { get; set; }
    private string Description { get; set; }

    /// <summary>
    /// In create mode this holds an empty panel after initialization and is then replaced by the
    /// panel sent in the add event.
    /// </summary>
    public DashboardPanelDashboardNote? DashboardPanel { get; private set; } = null;
    /// <summary>
    /// Holds text size, text weight and the title toggle. OnInitialized assigns it on both paths
    /// before BuildBody reads it.
    /// </summary>
    public DashboardNoteOptions NoteOptions { get; set; } = null!;
    public bool EditMode { get; set; } = false;

    /// <summary>
    /// Created from the database service in OnInitialized; only the update path saves through it.
    /// </summary>
    private DashboardPanelIO DashboardPanelIO { get; set; } = null!;

    /// <summary>
    /// Runtime type name of InputPanel, written back into the options as DefaultPanelType on
    /// update.
    /// </summary>
    public string? PanelType { get; set; }
    /// <summary>
    /// Null or blank means the color is inherited from the theme. GetDefaultColor then supplies the
    /// theme color for display only, and the stored option stays null.
    /// </summary>
    public string? BackgroundColor { get; private set; } = null;
    public string? TextColor { get; private set; } = null;
    public string? TitleTextColor { get; private set; } = null;
    /// <summary>
    /// Shows the reset link and also makes ShouldSetAllColors demand all three colors.
    /// </summary>
    public bool ShowReset { get; private set; } = false;

    /// <summary>
    /// Runs once, when the component is first initialized, so a later change to InputPanel neither
    /// switches the mode nor reloads the form.
    /// </summary>
    protected override void OnInitialized()
    {
      try
      {
        this.FirstRender = true;

        this.ValidationErrorMessages = new List<string>();
        this.DashboardPanelIO = new DashboardPanelIO(this.DbService.Database);

        this.EditMode = this.InputPanel != null;

        if (this.EditMode)
        {
          this.LoadExistingPanel();
        }
        else
        {
          // Defaults are text size 14, weight 500 and the title shown. LoadExistingPanel uses the
          // same values when the panel has no options.
          this.NoteOptions = new DashboardNoteOptions()
          {
            PanelTextSize = 14,
            PanelDisableTitle = false,
            PanelTextWeight = 500
          };

          this.DashboardPanel = new DashboardPanelDashboardNote();
          this.Title = string.Empty;
          // Passes a value so SetOptionalTitle assigns the setting instead of toggling it.
          this.SetOptionalTitle(initialState: false);
        }

        // A panel loaded with any stored color opens with the reset link visible. In create mode
        // all three colors are still null here, so the link stays hidden.
        if (!string.IsNullOrWhiteSpace(BackgroundColor) || !string.IsNullOrWhiteSpace(TextColor) || !string.IsNullOrWhiteSpace(TitleTextColor))
        {
          ShowReset = true;
        }
      }
      catch (Exception e)
      {
        // A failure during setup is shown to the user through MessageService instead of
        // propagating.
        this.MessageService.ShowError(e);
      }
    }

    /// <summary>
    /// Copies the input panel into the form, turning a missing title or description into an empty
    /// string.
    /// </summary>
    private void LoadExistingPanel()
    {
      this.Title = this.InputPanel?.Title ?? string.Empty;
      this.Description = this.InputPanel?.Description ?? string.Empty;
      this.PanelType = this.InputPanel?.GetType().Name;

      // Converts the options dictionary to DashboardNoteOptions by serializing it to JSON and
      // deserializing the result, so keys that match the option property names fill those
      // properties and other keys, such as the colors, are ignored by this step.
      this.NoteOptions = this.InputPanel?.ExtraOptions == null ?
       new DashboardNoteOptions()
       {
         PanelTextSize = 14,
         PanelDisableTitle = false,
         PanelTextWeight = 500
       } :
        JsonSerializer.Deserialize<DashboardNoteOptions>(JsonSerializer.Serialize(this.InputPanel.ExtraOptions));

      // Colors are read separately as strings. A missing or null entry keeps the current value,
      // which is still null at this point.
      BackgroundColor = GetExtraOptionValue("PanelBackgroundColor") ?? BackgroundColor;
      TextColor = GetExtraOptionValue("PanelTextColor") ?? TextColor;
      TitleTextColor = GetExtraOptionValue("PanelTitleColor") ?? TitleTextColor;
    }

    /// <summary>
    /// Returns null when there are no options, the key is absent or its value is null; otherwise it
    /// returns the value's ToString text.
    /// </summary>
    private string? GetExtraOptionValue(string key)
    {
      if (this.InputPanel?.ExtraOptions == null || !this.InputPanel.ExtraOptions.TryGetValue(key, out var value))
      {
        return null;
      }

      return value?.ToString();
    }

    /// <summary>
    /// Entry point for both footer submit buttons. The title is required and capped only while it
    /// is enabled: 100 characters pass, while 101 show an error and stop before anything is
    /// published or saved.
    /// </summary>
    public async Task ValidateInputSettings()
    {
      ArgumentNullException.ThrowIfNull(this.NoteOptions, nameof(NoteOptions));

      if (!this.NoteOptions.PanelDisableTitle)
      {
        if (string.IsNullOrWhiteSpace(this.Title))
        {
          this.MessageService.ShowError("A valid title is required.");
          return;
        }
        else if (this.Title.Length > 100)
        {
          this.MessageService.ShowError("Ensure the title is less than 100 characters in length.");
          return;
        }
      }
      else
      {
        // With the title disabled, any typed title is dropped so the panel is stored without one.
        if (!string.IsNullOrWhiteSpace(this.Title))
        {
          this.Title = string.Empty;
        }
      }

      // Only edit mode goes on to the color check in HandleUpdatePanel; create mode stores
      // whatever colors are set.
      if (this.EditMode)
      {
        await this.HandleUpdatePanel();
      }
      else
      {
        await this.HandleCreatePanel();
      }
    }

    /// <summary>
    /// Shared by Cancel, the dialog's own close and the end of HandleCreatePanel.
    /// </summary>
    public async Task HandleOnCloseDialog()
    {
      await this.OnCloseDialog.InvokeAsync(false);
    }

    /// <summary>
    /// With a value it sets whether the title is disabled; with null it flips the current setting.
    /// NoteOptions must be assigned first.
    /// </summary>
    private void SetOptionalTitle(bool? initialState = null)
    {
      ArgumentNullException.ThrowIfNull(this.NoteOptions, nameof(NoteOptions));

      if (initialState.HasValue)
      {
        this.NoteOptions.PanelDisableTitle = initialState.Value;
        return;
      }
      else
      {
        this.NoteOptions.PanelDisableTitle = !this.NoteOptions.PanelDisableTitle;
      }
    }

    /// <summary>
    /// Builds a new 2 by 2 note panel with a fresh id and the current user as creator. Its options
    /// dictionary stores the note options and the three colors, any of which may be null. The
    /// method does not write to the database itself; it hands the panel to listeners through the
    /// session bus.
    /// </summary>
    public async Task HandleCreatePanel()
    {
      this.DashboardPanel = new DashboardPanelDashboardNote()
      {
        Id = Guid.NewGuid(),
        Title = this.Title,
        Description = this.Description,
        SizeX = 2,
        SizeY = 2,
        DashboardId = this.Dashboard.DashboardId,
        CreatedByUserDisplayName = this.ApplicationState.GetCurrentUserDisplayName(),
        CreatedByUserId = this.ApplicationState.GetCurrentUserId(),
        // Options
        ExtraOptions = new Dictionary<string, object>()
        {
          { "PanelTextSize", this.NoteOptions.PanelTextSize },
          { "PanelDisableTitle", this.NoteOptions.PanelDisableTitle },
          { "PanelTextWeight", this.NoteOptions.PanelTextWeight },
          { "PanelBackgroundColor", this.BackgroundColor },
          { "PanelTextColor", this.TextColor },
          { "PanelTitleColor", this.TitleTextColor }
        }
      };

      // The add event carries the dashboard id and the panel, and the dialog closes right after
      // publishing.
      this.SessionBus.Publish(
       new AddCustomDashboardPanelEvent()
       {
         DashboardId = this.Dashboard.DashboardId,
         DashboardPanel = this.DashboardPanel
       }
     );

      await this.HandleOnCloseDialog();
    }

    /// <summary>
    /// Decides whether the user must still pick the remaining colors. Without the reset link it is
    /// true when one or two colors are set: only a background gives noColorsSet false and
    /// allColorsSet false, so true, while none or all three give false. With the link shown it is
    /// true unless all three are set, so picking one color turns ShowReset on and the warning stays
    /// until the other two are chosen.
    /// </summary>
    private bool ShouldSetAllColors()
    {
      bool noColorsSet = string.IsNullOrWhiteSpace(this.BackgroundColor) && string.IsNullOrWhiteSpace(this.TitleTextColor) && string.IsNullOrWhiteSpace(this.TextColor);
      bool allColorsSet = !string.IsNullOrWhiteSpace(this.BackgroundColor) && !string.IsNullOrWhiteSpace(this.TitleTextColor) && !string.IsNullOrWhiteSpace(this.TextColor);

      if (this.ShowReset)
      {
        return !allColorsSet;
      }

      return !noColorsSet && !allColorsSet;
    }

    private bool HasBackgroundColorChanged()
    {
      if (this.InputPanel?.ExtraOptions == null)
      {
        return false;
      }

      string oldBackgroundColor = this.InputPanel.ExtraOptions["PanelBackgroundColor"] as string;

      return this.BackgroundColor == oldBackgroundColor;
    }

    private bool HasTitleColorChanged()
    {
      if (this.InputPanel?.ExtraOptions == null)
      {
        return false;
      }

      string titleColor = this.InputPanel.ExtraOptions["PanelTitleColor"] as string;

      return this.TitleTextColor == titleColor;
    }

    private bool HasTextColorChanged()
    {
      if (this.InputPanel?.ExtraOptions == null)
      {
        return false;
      }

      string textColor = this.InputPanel.ExtraOptions["PanelTextColor"] as string;

      return this.TextColor == textColor;
    }

    /// <summary>
    /// Handles the three hidden color inputs, storing the input's value as a string in the color
    /// that target selects. Any change turns the reset link on, and an unknown target only does
    /// that.
    /// </summary>
    private async Task HandleColorChanged(string target, ChangeEventArgs args)
    {
      this.ShowReset = true;

      switch (target)
      {
        case "background":
          this.BackgroundColor = $"{args.Value}";
          break;
        case "title":
          this.TitleTextColor = $"{args.Value}";
          break;
        case "text":
          this.TextColor = $"{args.Value}";
          break;
      }

      // Yields briefly, then requests a re-render through the renderer's dispatcher so the swatch,
      // caption and warnings show the new value.
      await Task.Delay(1);
      await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Returns all three colors to inherited (null) and hides the reset link, so saving afterwards
    /// stores null colors.
    /// </summary>
    private async Task ResetColors()
    {
      this.BackgroundColor = null;
      this.TitleTextColor = null;
      this.TextColor = null;
      this.ShowReset = false;

      await Task.Delay(1);
      await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Picks the color a picker displays: the stored value when it is non-blank, otherwise the
    /// named theme color for that target. An unknown target yields an empty string.
    /// </summary>
    private string GetDefaultColor(string target, string? currentValue = null)
    {
      switch (target)
      {
        case "background":
          if (!string.IsNullOrWhiteSpace(currentValue))
          {
            return currentValue;
          }

          return ApplicationTheme.GetHexColorFromName("background");
        case "title":
          if (!string.IsNullOrWhiteSpace(currentValue))
          {
            return currentValue;
          }
          return ApplicationTheme.GetHexColorFromName("headertext");
        case "text":
          if (!string.IsNullOrWhiteSpace(currentValue))
          {
            return currentValue;
          }
          return ApplicationTheme.GetHexColorFromName("bodytext");
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// Refuses to save while ShouldSetAllColors is true, so with the reset link hidden a saved
    /// panel has either no colors or all three, and with it shown it has all three. The rebuilt
    /// panel keeps its identity, position, size and creator from InputPanel, falling back to
    /// create-style defaults when that is null, and gets fresh modification stamps.
    /// </summary>
    private async Task HandleUpdatePanel()
    {
      try
      {
        ArgumentNullException.ThrowIfNull(this.DashboardPanelIO, nameof(DashboardPanelIO));

        if (ShouldSetAllColors())
        {
          MessageService.ShowInformation("Ensure panel background, title and text colors are all set.");
          return;
        }

        // Update properties that can be modified
        var updatedPanel = new DashboardPanelDashboardNote()
        {
          Id = InputPanel?.Id ?? Guid.NewGuid(),
          Title = Title,
          Description = Description,
          InputBlockId = InputPanel?.InputBlockId ?? Guid.Empty,
          Row = InputPanel?.Row ?? 0,
          Column = InputPanel?.Column ?? 0,
          DashboardId = InputPanel?.DashboardId ?? Dashboard.DashboardId,
          DateCreated = InputPanel?.DateCreated ?? DateTime.UtcNow,
          CreatedByUserId = InputPanel?.CreatedByUserId ?? ApplicationState.GetCurrentUserId(),
          CreatedByUserDisplayName = InputPanel?.CreatedByUserDisplayName ?? ApplicationState.GetCurrentUserDisplayName(),
          SizeX = InputPanel?.SizeX ?? 2,
          SizeY = InputPanel?.SizeY ?? 2,
          DateModified = DateTime.UtcNow,
          ModifiedByUserId = ApplicationState.GetCurrentUserId(),
          ModifiedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName(),
          ExtraOptions = InputPanel?.ExtraOptions ?? new Dictionary<string, object>()
        };

        // Colors and note options overwrite their keys in the options dictionary, and
        // DefaultPanelType records the loaded panel's type name.
        if (updatedPanel.ExtraOptions != null)
        {
          updatedPanel.ExtraOptions["DefaultPanelType"] = this.PanelType;
          updatedPanel.ExtraOptions["PanelBackgroundColor"] = this.BackgroundColor;
          updatedPanel.ExtraOptions["PanelTextColor"] = this.TextColor;
          updatedPanel.ExtraOptions["PanelTitleColor"] = this.TitleTextColor;

          if (this.NoteOptions != null)
          {
            updatedPanel.ExtraOptions["PanelTextSize"] = this.NoteOptions.PanelTextSize;
            updatedPanel.ExtraOptions["PanelDisableTitle"] = this.NoteOptions.PanelDisableTitle;
            updatedPanel.ExtraOptions["PanelTextWeight"] = this.NoteOptions.PanelTextWeight;
          }
        }

        // Save the updated panel to the database
        this.DashboardPanelIO.Save(updatedPanel, false);

        // Update the panel in the dashboard collection
        if (InputPanel != null)
        {
          // Finds InputPanel's position in the dashboard's panel list with IndexOf, which relies
          // on the panel type's equality, and puts the updated panel at that index.
          var panelIndex = Dashboard.DashboardPanels
            .ToList()
            .IndexOf(InputPanel);

          Dashboard.SetPanel(panelIndex, updatedPanel);
        }

        // Other session-bus listeners learn of the change here, and the parent is then told
        // through OnPanelUpdated. This path does not close the dialog itself.
        this.SessionBus.Publish(new UpdateDashboardPanelEvent()
        {
          DashboardId = updatedPanel.DashboardId,
          Panel = updatedPanel
        });

        // Notify parent that panel was updated
        await OnPanelUpdated.InvokeAsync(updatedPanel);
      }
      catch (Exception e)
      {
        // A failure before the last step is shown as an error, and OnPanelUpdated is not raised.
        MessageService.ShowError(e);
      }
    }

    /// <summary>
    /// Wraps the header, body and footer fragments in SuperDialog. Sequence numbers are fixed
    /// literals so Blazor can diff successive renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<SuperDialog>(0);
      builder.AddComponentParameter(1, "Width", "45%");
      builder.AddComponentParameter(2, "IsDialogShown", this.Visible);
      builder.AddComponentParameter(3, "HideCloseButton", true);
      builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, new Func<Task>(this.HandleOnCloseDialog)));
      builder.AddAttribute(5, "Header", (RenderFragment)this.BuildHeader);
      builder.AddAttribute(6, "Body", (RenderFragment)this.BuildBody);
      builder.AddAttribute(7, "Footer", (RenderFragment)this.BuildFooter);
      builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
      // The header shows the same localized note-panel text in both modes.
      builder.AddContent(2, this.L["Dashboard.NotePanel"].Value);
      builder.CloseElement();
    }

    /// <summary>
    /// Rebuilt from the current state on each render. Toggling the checkbox changes
    /// PanelDisableTitle, and the next render adds or removes the title input.
    /// </summary>
    private void BuildBody(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-space-y-3");

      if (!this.NoteOptions.PanelDisableTitle)
      {
        builder.OpenComponent<ValdetorSimpleInputText>(2);
        builder.AddComponentParameter(3, "LabelText", this.L["Label.Title"].Value);
        builder.AddComponentParameter(4, "disable", this.NoteOptions.PanelDisableTitle);
        builder.AddComponentParameter(5, "PlaceHolderText", this.L["Dashboard.EnterTitle"].Value);
        builder.AddComponentParameter(6, "Value", this.Title);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { this.Title = value; }));
        builder.CloseComponent();
      }

      builder.OpenComponent<ValdetorSimpleInputTextArea>(8);
      builder.AddComponentParameter(9, "Rows", (int?)8);
      builder.AddComponentParameter(10, "LabelText", this.L["Label.Note"].Value);
      builder.AddComponentParameter(11, "PlaceHolderText", this.L["Dashboard.EnterNoteText"].Value);
      builder.AddComponentParameter(12, "Value", this.Description);
      builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { this.Description = value; }));
      builder.CloseComponent();

      builder.OpenComponent<ValdetorSimpleInputCheckbox>(14);
      builder.AddComponentParameter(15, "LabelText", this.L["Dashboard.DisableTitle"].Value);
      builder.AddComponentParameter(16, "Value", this.NoteOptions.PanelDisableTitle);
      builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { this.NoteOptions.PanelDisableTitle = value; }));
      builder.CloseComponent();

      // Shows the same rule that blocks an update as an inline warning, before Update is pressed.
      // Create mode shows it too but does not enforce it.
      if (this.ShouldSetAllColors())
      {
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "tw-flex tw-space-x-2 tw-items-center");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "tw-text-sm tw-font-medium tw-text-warning");
        builder.AddContent(22, this.L["Dashboard.SetAllColors"].Value);
        builder.CloseElement();
        builder.CloseElement();
      }

      if (this.ShowReset)
      {
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "tw-flex tw-space-x-2 tw-items-center hover:tw-text-primary");
        // Clicking anywhere in this row clears all three colors.
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(this.ResetColors)));
        builder.AddMarkupContent(26, "<svg class=\"tw-h-3 tw-w-3 tw-fill-current tw-cursor-pointer \" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><title>Reset</title>\r\n                        <path d=\"m3.508 6.726c1.765-2.836 4.911-4.726 8.495-4.726 5.518 0 9.997 4.48 9.997 9.997 0 5.519-4.479 9.999-9.997 9.999-5.245 0-9.553-4.048-9.966-9.188-.024-.302.189-.811.749-.811.391 0 .715.3.747.69.351 4.369 4.012 7.809 8.47 7.809 4.69 0 8.497-3.808 8.497-8.499 0-4.689-3.807-8.497-8.497-8.497-3.037 0-5.704 1.597-7.206 3.995l1.991.005c.414 0 .75.336.75.75s-.336.75-.75.75h-4.033c-.414 0-.75-.336-.75-.75v-4.049c0-.414.336-.75.75-.75s.75.335.75.75z\" fill-rule=\"nonzero\"></path></svg>");
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "tw-text-sm tw-font-medium");
        builder.AddContent(29, this.L["Dashboard.ResetAllColors"].Value);
        builder.CloseElement();
        builder.CloseElement();
      }

      // Each picker gets its own outer sequence number. BuildColorPicker opens a region, so the
      // identical inner numbers of the three calls stay separate.
      this.BuildColorPicker(builder, 30, "background", "colorPicker-panelBackground", this.BackgroundColor, "Dashboard.BackgroundColor");
      this.BuildColorPicker(builder, 31, "title", "colorPicker-paneltitle", this.TitleTextColor, "Dashboard.TitleColor");
      this.BuildColorPicker(builder, 32, "text", "colorPicker-paneltext", this.TextColor, "Dashboard.TextColor");

      builder.CloseElement();
    }

    /// <summary>
    /// Renders a label that wraps a swatch and a caption, plus a visually hidden native color input
    /// linked by id, so clicking the label opens the picker. The swatch and the input both show
    /// GetDefaultColor's result, and the caption adds the Inherited text when no color is stored.
    /// </summary>
    private void BuildColorPicker(RenderTreeBuilder builder, int sequence, string target, string inputId, string? currentValue, string labelKey)
    {
      builder.OpenRegion(sequence);

      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-6");

      builder.OpenElement(2, "label");
      builder.AddAttribute(3, "for", inputId);
      builder.AddAttribute(4, "class", "tw-flex tw-items-center tw-space-x-6 tw-cursor-pointer");

      builder.OpenElement(5, "span");
      builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-w-8 tw-h-8 tw-border tw-rounded");
      builder.AddAttribute(7, "style", "background-color:" + this.GetDefaultColor(target, currentValue));
      builder.CloseElement();

      builder.OpenElement(8, "span");
      builder.AddAttribute(9, "class", "tw-text-xs tw-font-medium");
      builder.AddContent(10, string.IsNullOrWhiteSpace(currentValue) ? this.L["Dashboard.Inherited"].Value : string.Empty);
      builder.AddContent(11, " ");
      builder.AddContent(12, this.L[labelKey].Value);
      builder.CloseElement();

      builder.OpenElement(13, "input");
      builder.AddAttribute(14, "type", "color");
      builder.AddAttribute(15, "id", inputId);
      builder.AddAttribute(16, "value", this.GetDefaultColor(target, currentValue));
      // The lambda captures target, so each input updates only its own color.
      builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs args) => this.HandleColorChanged(target, args)));
      builder.AddAttribute(18, "class", "tw-sr-only");
      builder.CloseElement();

      builder.CloseElement();
      builder.CloseElement();

      builder.CloseRegion();
    }

    /// <summary>
    /// Cancel closes without saving. The second button reads Update or Create depending on the
    /// mode, and both call ValidateInputSettings. The two branches use different sequence numbers,
    /// so the diff treats them as different buttons.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");

      builder.OpenComponent<SuperButton>(2);
      builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(this.HandleOnCloseDialog)));
      builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Outline);
      builder.AddComponentParameter(5, "ButtonClassColor", "danger");
      builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
      {
        content.AddContent(0, this.L["Action.Cancel"].Value);
      }));
      builder.CloseComponent();

      if (this.EditMode)
      {
        builder.OpenComponent<SuperButton>(7);
        builder.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(this.ValidateInputSettings)));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
        {
          content.OpenElement(0, "span");
          content.AddContent(1, this.L["Action.Update"].Value);
          content.CloseElement();
        }));
        builder.CloseComponent();
      }
      else
      {
        builder.OpenComponent<SuperButton>(10);
        builder.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(this.ValidateInputSettings)));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
        {
          content.OpenElement(0, "span");
          content.AddContent(1, this.L["Action.Create"].Value);
          content.CloseElement();
        }));
        builder.CloseComponent();
      }

      builder.CloseElement();
    }
  }
}
