using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Resources;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
  public class NotebookBlockPanelCommandBar : ComponentBase
  {
    private const string ButtonClass = "tw-flex tw-items-center tw-space-x-1 tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer tw-group";
    private const string LabelClass = "tw-align-middle tw-text-sm tw-font-bold";

    private const string AddIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M12 2.25c-5.385 0-9.75 4.365-9.75 9.75s4.365 9.75 9.75 9.75 9.75-4.365 9.75-9.75S17.385 2.25 12 2.25zM12.75 9a.75.75 0 00-1.5 0v2.25H9a.75.75 0 000 1.5h2.25V15a.75.75 0 001.5 0v-2.25H15a.75.75 0 000-1.5h-2.25V9z\" clip-rule=\"evenodd\"></path></svg>";
    private const string PasteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-3.5 tw-h-3.5\"><path d=\"M16 10c3.469 0 2 4 2 4s4-1.594 4 2v6h-10v-12h4zm.827-2h-6.827v16h14v-8.842c0-2.392-4.011-7.158-7.173-7.158zm-8.827 12h-6v-16h4l2.102 2h3.898l2-2h4v2.145c.656.143 1.327.391 2 .754v-4.899h-3c-1.229 0-2.18-1.084-3-2h-8c-.82.916-1.771 2-3 2h-3v20h8v-2zm2-18c.553 0 1 .448 1 1s-.447 1-1 1-1-.448-1-1 .447-1 1-1zm4 18h6v-1h-6v1zm0-2h6v-1h-6v1zm0-2h6v-1h-6v1z\"></path></svg>";
    private const string ExpandIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M3.75 3.75v4.5m0-4.5h4.5m-4.5 0L9 9M3.75 20.25v-4.5m0 4.5h4.5m-4.5 0L9 15M20.25 3.75h-4.5m4.5 0v4.5m0-4.5L15 9m5.25 11.25h-4.5m4.5 0v-4.5m0 4.5L15 15\"></path></svg>";
    private const string CollapseIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M9 9V4.5M9 9H4.5M9 9L3.75 3.75M9 15v4.5M9 15H4.5M9 15l-5.25 5.25M15 9h4.5M15 9V4.5M15 9l5.25-5.25M15 15h4.5M15 15v4.5m0-4.5l5.25 5.25\"></path></svg>";

    [Inject]
    public required IStringLocalizer<SharedResources> L { set; get; }

    /// <summary>
    /// When true, shows only the Panels icon button (no text)
    /// </summary>
    [Parameter]
    public bool MiniMode { get; set; } = false;

    /// <summary>
    /// When true, hides the Filter button
    /// </summary>
    [Parameter]
    public bool DisableFilterButton { get; set; } = false;

    /// <summary>
    /// When true, hides the Calculator button
    /// </summary>
    [Parameter]
    public bool DisableCalculatorButton { get; set; } = false;

    /// <summary>
    /// When true, hides the Alert button
    /// </summary>
    [Parameter]
    public bool DisableAlertButton { get; set; } = false;

    /// <summary>
    /// When true, hides the Paste button
    /// </summary>
    [Parameter]
    public bool DisablePasteButton { get; set; } = false;

    /// <summary>
    /// When true, hides the Expand/Collapse buttons
    /// </summary>
    [Parameter]
    public bool DisableCollapseButtons { get; set; } = false;

    /// <summary>
    /// When true, hides the Show/Hide Panels button
    /// </summary>
    [Parameter]
    public bool HideDashboardPanels { get; set; } = false;

    /// <summary>
    /// Callback invoked when a command button is clicked
    /// </summary>
    [Parameter]
    public EventCallback<ENotebookCommand> OnCommandButtonClicked { get; set; }

    /// <summary>
    /// Tracks whether panels are hidden for change detection
    /// </summary>
    public bool HidePanels { get; private set; } = false;

    /// <summary>
    /// Called when the component is initialized
    /// </summary>
    protected override void OnInitialized()
    {
      HidePanels = HideDashboardPanels;
    }

    /// <summary>
    /// Called when parameters are set to detect changes
    /// </summary>
    protected override void OnParametersSet()
    {
      // Track changes to HideDashboardPanels parameter
      if (HideDashboardPanels != HidePanels)
      {
        // HidePanels is public, so readers see the parameter's value as of the latest parameter
        // set.
        HidePanels = HideDashboardPanels;
      }
    }

    /// <summary>
    /// Private method to invoke the command button clicked callback
    /// </summary>
    private async Task HandleCommandButtonClicked(ENotebookCommand command)
    {
      // If the host set no handler, the default EventCallback completes without doing anything.
      await OnCommandButtonClicked.InvokeAsync(command);
    }

    /// <summary>
    /// Renders the command bar with the buttons that are not disabled
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "tw-flex tw-font-Poppins tw-space-x-4 tw-w-full tw-items-center");
      // This empty flex-1 spacer takes the free width, so the buttons line up at the right end of
      // the bar.
      builder.AddMarkupContent(2, "<div class=\"tw-flex-1\"></div>");

      if (!DisableFilterButton)
      {
        // Sequence numbers 3 to 8 are fixed per call site, not counted from the visible buttons,
        // so hiding one button leaves the others matched to their own earlier output.
        AddCommandButton(builder, 3, ENotebookCommand.AddFilter, L["Notebook.AddNewFilter"], AddIcon, L["Notebook.AddFilter"]);
      }

      if (!DisableCalculatorButton)
      {
        AddCommandButton(builder, 4, ENotebookCommand.AddCalculator, L["Notebook.AddNewCalculator"], AddIcon, L["Notebook.AddCalculator"]);
      }

      if (!DisablePasteButton)
      {
        AddCommandButton(builder, 5, ENotebookCommand.PasteBlock, L["Notebook.PasteBlock"], PasteIcon, L["Notebook.PasteBlock"]);
      }

      if (!DisableCollapseButtons)
      {
        // The separator is drawn only together with the Expand and Collapse buttons.
        builder.AddMarkupContent(6, "<div class=\"tw-text-secondary\">|</div>");
        AddCommandButton(builder, 7, ENotebookCommand.ExpandAll, L["Notebook.ExpandAll"], ExpandIcon, L["Action.Expand"]);
        AddCommandButton(builder, 8, ENotebookCommand.CollapseAll, L["Notebook.CollapseAll"], CollapseIcon, L["Action.Collapse"]);
      }

      // This closes the outer div opened first. Every OpenElement call must be paired before
      // rendering ends.
      builder.CloseElement();
    }

    /// <summary>
    /// Renders a single clickable command button with an icon and a label
    /// </summary>
    private void AddCommandButton(RenderTreeBuilder builder, int sequence, ENotebookCommand command, string title, string iconMarkup, string label)
    {
      // The region gives each button its own sequence space, so the inner numbers 0 to 7 can
      // repeat across buttons without confusing the renderer's diff.
      builder.OpenRegion(sequence);
      builder.OpenElement(0, "div");
      // Passing this as the receiver makes the component re-render after the click is handled. The
      // lambda captures command, so each button reports its own command.
      builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleCommandButtonClicked(command)));
      builder.AddAttribute(2, "class", ButtonClass);
      // The title is the hover tooltip and the label is the visible text. Paste uses the same
      // resource key for both.
      builder.AddAttribute(3, "title", title);
      // Markup is inserted unescaped. Only the constant icon strings are passed here.
      builder.AddMarkupContent(4, iconMarkup);
      builder.OpenElement(5, "div");
      builder.AddAttribute(6, "class", LabelClass);
      // AddContent HTML-encodes the localized label, unlike the icon markup.
      builder.AddContent(7, label);
      builder.CloseElement();
      builder.CloseElement();
      builder.CloseRegion();
    }

  }
}
