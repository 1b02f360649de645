/*
 * Runs a hand-built Blazor dialog that edits a dashboard panel's title, description and panel
 * type. Each time parameters are set, the panel's values are copied into local properties, audit
 * tooltips are built, and the panel types valid for the panel's input block are looked up. The
 * inputs bind only to those local properties, so the panel itself is untouched until Update. On
 * Update, either the same panel is edited in place and passed to OnUpdate with null, or a new
 * panel of the chosen type is built and passed with the original panel.
 */
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Dashboards;

public class EditDashboardPanelDialogComponent : ComponentBase
{
    #region Constants

    /// <summary>
    /// HandleOnClickUpdate checks against this. For example, a 4001-character description blocks
    /// the update and shows an error with both numbers.
    /// </summary>
    private const int MaxDescriptionLength = 4000; // Reasonable limit for dashboard panel descriptions
    #endregion Constants

    #region Localizer
    [Inject]

    private IStringLocalizer<SharedResources> L { get; set; }
    #endregion Localizer

    #region Varaibles
    [Inject]

    private ILogger<EditDashboardPanelDialogComponent> Log { get; set; }

    [Inject]

    private MessageService MessageService { get; set; }
    #endregion Varaibles

    #region Parameters

    [Parameter]

    public DashboardPanelBase InputPanel { get; set; }
    [Parameter]

    public bool IsDialogVisible { get; set; }

    [Parameter]

    public string Id { get; set; }

    /// <summary>
    /// The first argument is the panel to save. The second is null when the type is unchanged, or
    /// else the original panel that the first one replaces.
    /// </summary>
    [Parameter]

    public Func<DashboardPanelBase, DashboardPanelBase, Task> OnUpdate { get; set; }

    [Parameter]

    public EventCallback OnCancel { get; set; }
    #endregion Parameters

    #region Cascading Params

    [CascadingParameter]

    private ValdetorApplicationState ApplicationState { get; set; }

    #endregion Cascading Params

    #region Features

    private string Title { get; set; }

    private string Description { get; set; }

    private string Tooltip { get; set; } = string.Empty;
    private string TooltipHtml { get; set; } = string.Empty;

    /// <summary>
    /// Holds one instance per allowed panel type, which fills the type selector. While it is null,
    /// the selector is not rendered.
    /// </summary>
    private DashboardPanelBase[] ValidPanels { get; set;}

    /// <summary>
    /// Holds the runtime type's short name, not its full name. HandleOnClickUpdate compares it to
    /// InputPanel's type name to choose between editing in place and replacing the panel.
    /// </summary>
    private string SelectedPanelType { get; set; }
    #endregion Features

    #region Methods

    /// <summary>
    /// Runs on every parameter update from the parent, so any unsaved edits are overwritten with
    /// InputPanel's values. Exceptions are logged and shown to the user instead of being thrown, so
    /// rendering continues.
    /// </summary>
    protected override void OnParametersSet()
    {
        try
        {
            InitProps();
        }
        catch (Exception e)
        {
            Log.LogError(e, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");

            MessageService.ShowError(e);
        }
    }

    private void InitProps()
    {
        // With a null InputPanel, all fields keep whatever values they held before.
        if (InputPanel != null)
        {
            // Runs before the property copies, so an exception thrown here skips them.
            LoadValidPanelTypes();

            Title = InputPanel.Title;

            Description = InputPanel.Description;

            Tooltip = GetInputPanelTooltip();

            TooltipHtml = GetInputPanelTooltipHtml();

            SelectedPanelType = InputPanel.GetType().Name;
        }
    }

    /// <summary>
    /// Builds the same audit sequence as GetInputPanelTooltip but with bold labels. Only the user
    /// display names are HTML-encoded, because BuildBody renders this string as raw markup. A
    /// created-only panel with no user name yields just the date-created part. Each later part is
    /// appended only when its value is present.
    /// </summary>
    private string GetInputPanelTooltipHtml()
    {
        if (InputPanel != null)
        {
            string tooltip = $"<strong>Date Created:</strong> {InputPanel.DateCreated}";

            if (!string.IsNullOrEmpty(InputPanel.CreatedByUserDisplayName))
            {
                tooltip += $" <strong>| Created By:</strong> {WebUtility.HtmlEncode(InputPanel.CreatedByUserDisplayName)}";
            }

            if (InputPanel.DateModified.HasValue)
            {
                tooltip += $" <strong>| Date Modified:</strong> {InputPanel.DateModified}";
            }

            if (!string.IsNullOrEmpty(InputPanel.ModifiedByUserDisplayName))
            {
                tooltip += $" <strong>| Modified By:</strong> {WebUtility.HtmlEncode(InputPanel.ModifiedByUserDisplayName)}";
            }

            return tooltip;
        }

        return string.Empty;
    }

    /// <summary>
    /// Same sequence without markup or encoding. It is used as the title attribute of the audit
    /// line.
    /// </summary>
    private string GetInputPanelTooltip()
    {
        if (InputPanel != null)
        {
            string tooltip = $"Date Created: {InputPanel.DateCreated}";

            if (!string.IsNullOrEmpty(InputPanel.CreatedByUserDisplayName))
            {
                tooltip += $" | Created By: {InputPanel.CreatedByUserDisplayName}";
            }

            if (InputPanel.DateModified.HasValue)
            {
                tooltip += $" | Date Modified: {InputPanel.DateModified}";
            }

            if (!string.IsNullOrEmpty(InputPanel.ModifiedByUserDisplayName))
            {
                tooltip += $" | Modified By: {InputPanel.ModifiedByUserDisplayName}";
            }

            return tooltip;
        }

        return string.Empty;
    }

    private void LoadValidPanelTypes()
    {
        // Array.Find returns the first block whose BlockId matches, or null when none matches.
        var block = Array.Find(this.ApplicationState.ApplicationStateContainer.CurrentProject.GetDashboardBlocks(), (b => b.BlockId == InputPanel.InputBlockId));

        if (block != null)
        { 
            // Which types are valid depends on the block's output value. A block with no Output
            // passes null.
            this.ValidPanels = DashboardPanelFactory.Instance.GetValidPanels(block.Output?.OutputValue);
        }
        else 
        {
            // ValidPanels is left as it was, which is null on a first load, so the type selector
            // stays hidden.
            Log.LogError($"{this.GetType().Name}::{MethodBase.GetCurrentMethod()} -- Block with id {InputPanel.InputBlockId} not found");
        }
    }

    private void HandleOnClickUpdate()
    {
        // A null Description passes this check, because the lifted comparison with null is false.
        if (Description?.Length > MaxDescriptionLength)
        {
            MessageService.ShowError($"Description exceeds {MaxDescriptionLength} character limit (currently {Description.Length} characters)");
            return;
        }

        if (InputPanel.GetType().Name == SelectedPanelType)
        {
            InputPanel.Title = Title;

            InputPanel.Description = Description;

            // The returned task is discarded without being awaited, so this handler finishes
            // before the update does.
            _ = OnUpdate(InputPanel, null);
        }
        else 
        {
            // The factory creates the panel from the short type name taken from the select option.
            var panel = DashboardPanelFactory.Instance.CreateDashboardPanel(SelectedPanelType);

            panel.Id = InputPanel.Id;

            panel.Title = Title;

            panel.Description = Description;

            // Size is reset to the new type's defaults rather than copied. Identity, input block,
            // grid position, dashboard, audit fields and extra options are carried over below.
            panel.SizeX = panel.DefaultSizeX;

            panel.SizeY = panel.DefaultSizeY;

            panel.InputBlockId = InputPanel.InputBlockId;

            panel.Row = InputPanel.Row;

            panel.Column = InputPanel.Column;

            panel.DashboardId = InputPanel.DashboardId;

            panel.DateCreated = InputPanel.DateCreated;

            panel.CreatedByUserId = InputPanel.CreatedByUserId;

            panel.CreatedByUserDisplayName = InputPanel.CreatedByUserDisplayName;

            panel.DateModified = InputPanel.DateModified;

            panel.ModifiedByUserId = InputPanel.ModifiedByUserId;

            panel.ModifiedByUserDisplayName = InputPanel.ModifiedByUserDisplayName;

            // The same ExtraOptions reference is assigned, so both panels point to that value.
            panel.ExtraOptions = InputPanel.ExtraOptions;

            // Passing the original panel as the second argument lets the caller find and replace
            // it.
            _ = OnUpdate(panel, InputPanel);
        }
    }

    private void HandleOnClickCancel()
    {
        _ = OnCancel.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When hidden, nothing is emitted, so the dialog component is removed from the render
        // tree.
        if (!IsDialogVisible)
        {
            return;
        }

        // Sequence numbers are assigned by hand in ranges: the header uses 5–6, the body 8–53 and
        // the footer 55–60. New elements need fresh constant numbers that do not clash with these.
        builder.OpenComponent<SuperDialog>(0);

        builder.AddComponentParameter(1, "Width", "70%");

        builder.AddComponentParameter(2, "IsDialogShown", IsDialogVisible);

        // Closing the dialog from its own chrome forwards to the OnCancel parameter.
        builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnCancel.InvokeAsync(EventCallback.Empty)));

        builder.AddAttribute(4, "Header", (RenderFragment)BuildHeader);

        builder.AddAttribute(7, "Body", (RenderFragment)BuildBody);

        builder.AddAttribute(54, "Footer", (RenderFragment)BuildFooter);

        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "span");
        builder.AddContent(6, L["Dashboard.EditPanel"].Value);
        builder.CloseElement();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        const string inputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        builder.OpenElement(8, "div");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mb-4");
        builder.AddAttribute(11, "title", Tooltip);
        builder.AddAttribute(12, "style", "font-size: 14px");
        // Inserted as raw HTML, which is why GetInputPanelTooltipHtml encodes the user names.
        builder.AddContent(13, (MarkupString)TooltipHtml);
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n\r\n                ");

        builder.OpenElement(15, "div");
        builder.OpenElement(16, "label");
        builder.AddAttribute(17, "for", "title");
        builder.AddContent(18, L["Label.Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n                    ");
        builder.OpenElement(20, "input");
        builder.AddAttribute(21, "type", "text");
        builder.AddAttribute(22, "class", inputClass);
        builder.AddAttribute(23, "id", "title");
        builder.AddAttribute(24, "placeholder", L["Dashboard.EnterPanelTitle"].Value);
        builder.AddAttribute(25, "value", BindConverter.FormatValue(Title));
        // The binder writes Title on the change event, not on each keystroke.
        // SetUpdatesAttributeName tells the renderer that this handler updates "value", so it can
        // keep the element's value in sync.
        builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => Title = value, Title));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(27, "\r\n\r\n                ");

        builder.OpenElement(28, "div");
        builder.OpenElement(29, "label");
        builder.AddAttribute(30, "for", "description");
        builder.AddContent(31, L["Label.Description"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n                    ");
        builder.OpenElement(33, "textarea");
        builder.AddAttribute(34, "type", "text");
        builder.AddAttribute(35, "class", inputClass);
        builder.AddAttribute(36, "id", "description");
        builder.AddAttribute(37, "placeholder", L["Dashboard.EnterPanelDescription"].Value);
        builder.AddAttribute(38, "rows", "6");
        builder.AddAttribute(39, "value", BindConverter.FormatValue(Description));
        // Description binds the same way. Its length is checked only when Update is clicked, not
        // as the user types.
        builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, value => Description = value, Description));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // The selector appears only after LoadValidPanelTypes has found the input block.
        if (ValidPanels != null)
        {
            builder.OpenElement(41, "div");
            builder.OpenElement(42, "label");
            builder.AddAttribute(43, "for", "panelType");
            builder.AddContent(44, L["Dashboard.PanelType"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n                        ");
            builder.OpenElement(46, "select");
            builder.AddAttribute(47, "id", "panelType");
            builder.AddAttribute(48, "class", inputClass);
            builder.AddAttribute(49, "value", BindConverter.FormatValue(SelectedPanelType));
            builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, value => SelectedPanelType = value, SelectedPanelType));
            builder.SetUpdatesAttributeName("value");

            foreach (var validPanel in ValidPanels)
            {
                builder.OpenElement(51, "option");
                // Option values are short type names, so the selected value matches the format
                // that InitProps stores.
                builder.AddAttribute(52, "value", validPanel.GetType().Name);
                builder.AddContent(53, validPanel.GetPanelTypeDisplayName());
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "tw-flex tw-items-center tw-justify-end");
        builder.OpenComponent<SuperButton>(57);
        // The footer holds only an Update button, which calls HandleOnClickUpdate.
        builder.AddComponentParameter(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClickUpdate));
        builder.AddAttribute(59, "ChildContent", (RenderFragment)(content => content.AddContent(60, L["Action.Update"].Value)));
        builder.CloseComponent();
        builder.CloseElement();
    }
    #endregion Methods
}
