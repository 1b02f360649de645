/*
 * A Blazor dialog where the user types a block GUID, looks the block up through BlockSearchService
 * and sees details about it as read-only fields, each with a copy icon. The fields are the block's
 * analysis, title, authors, dates, investigation, tenant and a direct link. The render tree is
 * built by hand: BuildRenderTree wraps BuildBody and BuildFooter in a SuperDialog. The text input
 * writes BlockGuid on change, and the footer's search button passes BlockGuid to
 * OnBlockSearchBtnClick, which fills Block and Link so the next render shows the fields. Closing
 * the dialog, or a failed parse or lookup, starts OnClose toward the parent, and each copy icon
 * hands its text to CopyLinkToClipboard.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Toast;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Components;

public class BlockSearchComponent : ComponentBase
{
    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ClipboardService Clipboard { get; set; }

    [Inject]
    public required BlockSearchService BlockSearchService { get; set; }

    [Inject]
    public required NavigationManager Navigator { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    #region Parameters
    /// <summary>
    /// Raised through OnBlockSearchDialogClose, both when the dialog's own close fires and when a
    /// search fails.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }
    #endregion

    #region Variables
    /// <summary>
    /// Raw text from the GUID input, written by the onchange binder; null until the user edits the
    /// field.
    /// </summary>
    private string BlockGuid {  get; set; }

    /// <summary>
    /// Result of the last lookup; while null, BuildBody renders only the input.
    /// </summary>
    private TblBlock Block { get; set; }

    /// <summary>
    /// Direct URL to the block, built after a successful lookup and shown as the last copy field.
    /// </summary>
    private string Link {  get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; } = null!;

    /// <summary>
    /// Shared by the search input and every read-only copy field.
    /// </summary>
    private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

    #endregion

    #region Methods
    /// <summary>
    /// Parses the typed text, fetches the block and, when found, builds Link and re-renders so
    /// BuildBody shows the details.
    /// </summary>
    private void OnBlockSearchBtnClick(string guid)
    {
        Guid guidSearch = Guid.Empty;
        try
        {
            // Guid.Parse throws on malformed or null text, so an untouched input also ends in the
            // catch below.
            guidSearch = Guid.Parse(guid);
        }
        catch (Exception ex)
        {
            // On a parse failure the error is shown and the close callback is started, leaving
            // Block and Link as they were.
            MessageService.ShowError(ex);
            OnBlockSearchDialogClose();
            return;
        }

        // An all-zero GUID skips the lookup, so Block keeps whatever value it already had.
        if(guidSearch != Guid.Empty)
        {
            Block = this.BlockSearchService.SearchBlock(guidSearch);
        }

        // Not found: close the dialog, report the missing block, then publish a toggle event on
        // the session bus for other listeners.
        if(Block == null)
        {
            OnBlockSearchDialogClose();
            MessageService.ShowError(L["BlockSearch.BlockNotFound"]);
            SessionBus.Publish(new ToggleBlockSearchDialogEvent());
            return;
        }

        // NavigationManager's BaseUri ends with a slash, so NotebookId 7 and BlockId 42 give the
        // base followed by analysis/7#block-42.
        Link = $"{Navigator.BaseUri}analysis/{Block.NotebookId}#block-{Block.BlockId}";

        StateHasChanged();
    }

    private async Task OnBlockSearchDialogClose()
    {
        await OnClose.InvokeAsync();
    }

    #region Copy Methods
    /// <summary>
    /// Any exception from the clipboard write is swallowed and reported as a localized error.
    /// Success shows a toast that disappears after 3000 ms.
    /// </summary>
    private async Task CopyLinkToClipboard(string copyContent)
    {
        try
        {
            await Clipboard.WriteTextAsync(copyContent);
            MessageService.ShowToast(new ToastMessage
            {
                Content = L["BlockSearch.ContentCopied"],
                Type = EToastType.Success,
                Timeout = 3000
            });
        }
        catch
        {
            MessageService.ShowError(L["BlockSearch.CannotCopyToClipboard"]);
        }
    }

    #endregion

    #region Rendering
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "600px");
        // Always passed as true, so whether the dialog appears depends on whether this component
        // is rendered at all.
        builder.AddComponentParameter(2, "IsDialogShown", true);
        builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, OnBlockSearchDialogClose));
        builder.AddComponentParameter(4, "Header", (RenderFragment)(header => header.AddContent(0, L["BlockSearch.BlockSearch"].Value)));
        builder.AddComponentParameter(5, "Body", (RenderFragment)BuildBody);
        builder.AddComponentParameter(6, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-space-y-2");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "for", "BlockGuid");
        builder.AddContent(4, L["BlockSearch.EnterBlockGUID"].Value);
        builder.CloseElement();

        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "id", "BlockGuid");
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "class", InputClass);
        // Manual equivalent of @bind: the value is formatted for output, the binder writes
        // BlockGuid on change, and SetUpdatesAttributeName marks value as updated by that event.
        builder.AddAttribute(9, "value", BindConverter.FormatValue(BlockGuid));
        builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, value => BlockGuid = value, BlockGuid));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        // Details need a notebook; without one, only the direct link is shown.
        if (Block != null)
        {
            if (Block.Notebook != null)
            {
                // Each field gets its own outer sequence number from 11 to 19, and BuildCopyField
                // opens a region for it.
                BuildCopyField(builder, 11, "mt-2", "analysisName", "BlockSearch.AnalysisName", Block.Notebook.Name, Block.Notebook.Name);
                BuildCopyField(builder, 12, null, "blockTitle", "BlockSearch.BlockTitle", Block.BlockTitle, Block.BlockTitle);

                // A missing user or an empty display name becomes an empty string, so the field
                // renders blank.
                string createdBy = Block.CreatedByNavigation != null && !string.IsNullOrEmpty(Block.CreatedByNavigation.DisplayName)
                    ? Block.CreatedByNavigation.DisplayName
                    : string.Empty;
                BuildCopyField(builder, 13, null, "blockCreatedBy", "BlockSearch.BlockCreatedBy", createdBy, createdBy);

                string modifiedBy = Block.ModifiedByNavigation != null && !string.IsNullOrEmpty(Block.ModifiedByNavigation.DisplayName)
                    ? Block.ModifiedByNavigation.DisplayName
                    : string.Empty;
                BuildCopyField(builder, 14, null, "blockModifiedBy", "BlockSearch.BlockModifiedBy", modifiedBy, modifiedBy);

                // The date is passed as an object for display and as its default ToString text for
                // copying.
                BuildCopyField(builder, 15, null, "blockCreatedDate", "BlockSearch.BlockCreatedDate", Block.DateCreated, Block.DateCreated.ToString());
                BuildCopyField(builder, 16, null, "blockModifiedDate", "BlockSearch.BlockModifiedDate", Block.DateModified, Block.DateModified.ToString());

                if (Block.Notebook.Investigation != null)
                {
                    BuildCopyField(builder, 17, null, "investigationName", "BlockSearch.InvestigationName", Block.Notebook.Investigation.InvestigationName, Block.Notebook.Investigation.InvestigationName);

                    // The tenant appears only when both the project and its tenant are loaded.
                    if (Block.Notebook.Investigation.Project != null && Block.Notebook.Investigation.Project.Tenant != null)
                    {
                        BuildCopyField(builder, 18, null, "tenantName", "LiveConnection.Tenant", Block.Notebook.Investigation.Project.Tenant.Name, Block.Notebook.Investigation.Project.Tenant.Name);
                    }
                }
            }

            BuildCopyField(builder, 19, null, "link", "BlockSearch.DirectURL", Link, Link);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders a label, a read-only input and a copy icon. The region restarts sequence numbers at
    /// 0, so the same inner numbers can be reused for every field without clashing with BuildBody.
    /// </summary>
    private void BuildCopyField(RenderTreeBuilder builder, int sequence, string? containerClass, string fieldId, string labelKey, object value, string copyContent)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        if (containerClass != null)
        {
            builder.AddAttribute(1, "class", containerClass);
        }

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "for", fieldId);
        builder.AddContent(4, L[labelKey].Value);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-pb-1 tw-flex tw-space-x-2 tw-items-center");

        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "id", fieldId);
        builder.AddAttribute(9, "type", "text");
        // Added without a value, so it renders as the boolean readonly attribute.
        builder.AddAttribute(10, "readonly");
        builder.AddAttribute(11, "class", InputClass);
        builder.AddAttribute(12, "value", value);
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "-text bg-transparent");
        builder.OpenElement(15, "i");
        builder.AddAttribute(16, "class", "fas fa-copy");
        // The lambda captures this field's copyContent, so each icon copies its own text.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyLinkToClipboard(copyContent)));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperButton>(0);
        // Reads BlockGuid when clicked, so the search uses the text committed by the input's last
        // change event.
        builder.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBlockSearchBtnClick(BlockGuid)));
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Search"].Value)));
        builder.CloseComponent();
    }

    #endregion
    #endregion
}
