/*
 * Renders a single-line chat prompt box that sends the typed question, together with the current
 * case data, to the chat-bot API service. A successful result is passed to the parent through
 * OnAddChatBlock. Textarea events keep PromptText free of line breaks, and Enter or the submit
 * icon runs SubmitChatPrompt. SubmitChatPrompt validates the text, sets Loading so the render tree
 * shows a spinner overlay, and awaits the API. It then either reports a problem through
 * ErrorMessage or clears the prompt and raises the callback. BuildRenderTree reads these
 * properties on every render, and the error row lets users passing the tenant-management policy
 * open a dialog about the last result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.Engine.Model.Super;
using valdetor.Shared;
using valdetor.Shared.Extensions;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services.ChatBot;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.ChatBot;

/// <summary>
/// Markup is built by hand in BuildRenderTree rather than from a template, so any visual change
/// means editing the frame calls and their sequence numbers below.
/// </summary>
public class ChatBotPromptBox : ComponentBase
{
    /// <summary>
    /// Holds only the inner path element, because it is inserted into two different svg wrappers:
    /// an element built frame by frame and a literal markup string.
    /// </summary>
    private const string WarningIconPath = "<path d=\"m2.095 19.886 9.248-16.5c.133-.237.384-.384.657-.384.272 0 .524.147.656.384l9.248 16.5c.064.115.096.241.096.367 0 .385-.309.749-.752.749h-18.496c-.44 0-.752-.36-.752-.749 0-.126.031-.252.095-.367zm1.935-.384h15.939l-7.97-14.219zm7.972-6.497c-.414 0-.75.336-.75.75v3.5c0 .414.336.75.75.75s.75-.336.75-.75v-3.5c0-.414-.336-.75-.75-.75zm-.002-3c.552 0 1 .448 1 1s-.448 1-1 1-1-.448-1-1 .448-1 1-1z\" fill-rule=\"nonzero\"></path>";

    /// <summary>
    /// When no state is cascaded, tenant and user id reach ExecutePrompt as null.
    /// </summary>
    [CascadingParameter] public ValdetorApplicationState? ApplicationState { get; set; }

    /// <summary>
    /// Raised once per successful submission; the result's PromptText has already been set to the
    /// cleaned prompt.
    /// </summary>
    [Parameter] public EventCallback<ValdetorChatBotBlockResults> OnAddChatBlock { get; set; }

    [Parameter] public EventCallback<bool> OnCollapseBlock { get; set; }

    /// <summary>
    /// Must be non-null and hold at least one row, otherwise SubmitChatPrompt sets an error and
    /// stops before calling the API.
    /// </summary>
    [Parameter] public SuperCaseView? CaseView { get; set; }

    /// <summary>
    /// Compared with the cleaned prompt using exact, case-sensitive equality, unlike the
    /// case-insensitive repeat check against PreviousPromptText.
    /// </summary>
    [Parameter] public List<string>? ExistingTitles { get; set; }

    [Inject] public ValdetorDbService DBService { get; set; } = default!;

    [Inject] public MessageService MessageService { get; set; } = default!;

    /// <summary>
    /// When null, SubmitChatPrompt returns without showing any message.
    /// </summary>
    [Inject] public ValdetorChatBotAPIService? ChatBotAPIService { get; set; }

    [Inject] public ILogger<ChatBotPromptBox>? Log { get; set; }

    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Shown above the input whenever non-blank. Keydown, clear and UpdatePromptText reset it, so a
    /// message disappears on the next key press.
    /// </summary>
    public string? ErrorMessage { get; set; }

    // Given user prompt...
    public string? PromptText { get; private set; }

    /// <summary>
    /// Cleared after a successful result and by UpdatePromptText, but kept after a failed or
    /// throwing call, so the same text cannot simply be resent.
    /// </summary>
    public string? PreviousPromptText { get; private set; }

    /// <summary>
    /// True from the moment validation passes until the API returns or throws; disables the
    /// textarea and shows the overlay.
    /// </summary>
    public bool Loading { get; private set; }

    public HttpClient? Client { get; private set; }

    public bool ShowErrorDialog { get; private set; }

    /// <summary>
    /// Copied from the result after every call, so it becomes null when the API returns nothing.
    /// </summary>
    public int? CurrentPromptId { get; private set; }

    /// <summary>
    /// Kept after failures too, so the error dialog can receive the last result.
    /// </summary>
    public ValdetorChatBotBlockResults? CurrentExecuteResult { get; private set; }

    /// <summary>
    /// The error is always cleared, but the text only when not loading, because the overlay quotes
    /// PromptText during a request.
    /// </summary>
    public async Task ClearChatPrompt()
    {
        ErrorMessage = null;

        if (!Loading)
        {
            PromptText = null;
            // Awaiting a 1 ms delay yields, so Blazor's render after an event handler's first
            // incomplete await can run. InvokeAsync then requests another render on the
            // component's dispatcher, which also keeps the call valid when a parent invokes this
            // public method outside a UI event.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Bound only to the icon in the authorized branch of the error row; setting the flag makes
    /// BuildRenderTree append the dialog.
    /// </summary>
    private async Task HandleShowErrorDialog()
    {
        ShowErrorDialog = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs on every keydown, so any key clears the error. Code names the physical key, so both the
    /// main and keypad Enter submit; while loading, keys do nothing else.
    /// </summary>
    private async Task QueryResult(KeyboardEventArgs args)
    {
        ErrorMessage = null;

        if (!Loading)
            if (args.Code == "Enter" || args.Code == "NumpadEnter")
                await SubmitChatPrompt();
    }

    /// <summary>
    /// Strips LF and CR but does not trim. On paste, PromptText still holds the value from the last
    /// input event; the pasted text itself is cleaned when oninput fires.
    /// </summary>
    private void CleanText()
    {
        PromptText = PromptText?.Replace("\n", "").Replace("\r", "");
    }

    /// <summary>
    /// Reached from both the Enter key and the submit icon. The first three guards return silently,
    /// while the later checks set a localized ErrorMessage, so validation order decides which
    /// message the user sees.
    /// </summary>
    internal async Task SubmitChatPrompt()
    {
        try
        {
            if (Loading)
                return;

            if (ChatBotAPIService == null) // Really shouldn't happen, but...
                return;

            if (string.IsNullOrWhiteSpace(PromptText)) // Obviously...
                return;

            if (CaseView == null)
            {
                ErrorMessage = L["ChatBot.PromptBox.ErrorDataNull"];
                return;
            }

            if (CaseView.Rows.Count == 0)
            {
                ErrorMessage = L["ChatBot.PromptBox.ErrorAllDataFiltered"];
                return;
            }

            // Clean up and reformat the prompt
            PromptText = PromptText.Replace("\n", "").Replace("\r", "").Trim();

            // User tried to regenerate the same prompt again OR they clicked on Submit after pressing Enter?
            if (PreviousPromptText != null && PreviousPromptText.Equals(PromptText, StringComparison.OrdinalIgnoreCase)) // Ignore case cos we don't care
            {
                // Example: after sending "Show totals", typing "show TOTALS " trims to a
                // case-insensitive match, so this message appears and no API call is made.
                ErrorMessage = L["ChatBot.PromptBox.ErrorModifyQuestion"];
                return;
            }

            // Recorded before the title check, so a prompt rejected as an existing title is
            // remembered too; resubmitting it unchanged then gives the modify-question message
            // instead.
            PreviousPromptText = PromptText;

            // Don't allow user create same block more than once (could happen in Edit mode)
            if (ExistingTitles != null && ExistingTitles.Any(x => x.Equals(PromptText))) // Match title of block = prompt text
            {
                ErrorMessage = L["ChatBot.PromptBox.ErrorBlockExists"];
                return;
            }

            // Loading is set and rendered before the API is awaited, so the textarea is disabled
            // and the overlay visible for the whole request.
            Loading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // API knows if user has authoring role, org or tenant
            var apiResults = await ChatBotAPIService.ExecutePrompt(PromptText, ApplicationState?.GetCurrentTenant(), ApplicationState?.GetCurrentUserId(), CaseView);

            CurrentExecuteResult = apiResults;
            Loading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Read before the null check, so a null result also resets the id to null.
            CurrentPromptId = CurrentExecuteResult?.ChatPromptId; // For optional saving of results

            if (CurrentExecuteResult == null)
            {
                ErrorMessage = L["ChatBot.PromptBox.ErrorNoResponse"];
                Log?.LogError(new ArgumentNullException(nameof(CurrentExecuteResult), "SubmitChatPrompt: API results are null."), "No response available.");
                return;
            }

            // Rethrowing sends an exception carried in the result to the catch block, treating it
            // like one raised inside ExecutePrompt: general message plus logged exception.
            if (CurrentExecuteResult.Exception != null)
                throw CurrentExecuteResult.Exception;

            if (!CurrentExecuteResult.Success)
            {
                // The status's display name becomes the user-facing text, while the result's own
                // ErrorMessage goes only to the log.
                ErrorMessage = CurrentExecuteResult.Status.GetDisplayName(); // Get the Display text from the Enum
                Log?.LogError(CurrentExecuteResult.ErrorMessage);
                return;
            }

            CurrentExecuteResult.PromptText = PromptText; // Save the original user prompt

            // Both are cleared before the callback so the box empties and the same question may be
            // asked again later.
            PreviousPromptText = null;
            PromptText = null;
            await OnAddChatBlock.InvokeAsync(CurrentExecuteResult); // Single callback to save time
        }
        catch (Exception ex)
        {
            // Covers exceptions thrown while the API call was pending, when Loading was still
            // true; the render after the event handler completes then removes the overlay.
            Loading = false;
            ErrorMessage = L["ChatBot.PromptBox.ErrorGeneral"];
            Log?.LogError(ex, "Looks like we're unable to generate your request. Please try again or contact support@vendor.example");
        }
    }

    /// <summary>
    /// Resetting PreviousPromptText lets the supplied text be submitted even if it equals the last
    /// prompt sent.
    /// </summary>
    public async Task UpdatePromptText(string prompt)
    {
        ErrorMessage = null;
        PreviousPromptText = null;
        PromptText = prompt;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to source positions, as Blazor's diffing expects.
    /// Numbers inside conditional blocks stay reserved even when the block is skipped, so each
    /// number must keep pointing at one position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-font-Poppins");

        if (!string.IsNullOrWhiteSpace(ErrorMessage))
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-center tw-space-x-3 tw-py-0.5");

            // AuthorizeView checks "ManageTenantsPolicy"; both branches draw the same icon, but
            // only the authorized one wires a click that opens the error dialog.
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddComponentParameter(5, "Policy", "ManageTenantsPolicy");
            builder.AddComponentParameter(6, "Authorized", (RenderFragment<AuthenticationState>)(context => childBuilder =>
            {
                childBuilder.OpenElement(7, "svg");
                childBuilder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowErrorDialog));
                childBuilder.AddAttribute(9, "class", "tw-h-4 tw-w-4 tw-text-warning hover:tw-text-danger tw-fill-current");
                childBuilder.AddAttribute(10, "clip-rule", "evenodd");
                childBuilder.AddAttribute(11, "fill-rule", "evenodd");
                childBuilder.AddAttribute(12, "stroke-linejoin", "round");
                childBuilder.AddAttribute(13, "stroke-miterlimit", "2");
                childBuilder.AddAttribute(14, "viewBox", "0 0 24 24");
                childBuilder.AddAttribute(15, "xmlns", "http://www.w3.org/2000/svg");
                childBuilder.AddMarkupContent(16, WarningIconPath);
                childBuilder.CloseElement();
            }));
            builder.AddComponentParameter(17, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => childBuilder =>
            {
                // Static markup with no handler, so unauthorized users see the icon but cannot
                // open the dialog.
                childBuilder.AddMarkupContent(18, "<svg class=\"tw-h-4 tw-w-4 tw-text-warning tw-fill-current\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\">" + WarningIconPath + "</svg>");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(19, "\r\n\r\n            ");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-text-sm tw-font-semibold tw-text-secondary");
            builder.AddContent(22, ErrorMessage);
            builder.CloseElement();

            builder.CloseElement();
        }

        // Input row: submit icon, textarea with its loading overlay, and a column holding the
        // clear icon.
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "tw-flex tw-w-full tw-h-full tw-rounded-lg tw-flex-1 tw-space-x-2 tw-bg-background tw-rounded-lg focus-within:tw-border-black  tw-p-2 tw-items-start");

        // Submit (search) icon
        builder.OpenElement(25, "svg");
        // Clicking runs the same method as Enter; its Loading guard stops a second request while
        // one is pending.
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitChatPrompt));
        builder.AddAttribute(27, "class", "tw-h-4 tw-w-4 tw-cursor-pointer tw-mt-0.5 tw-text-headertext hover:tw-text-headertext-hover");
        builder.AddAttribute(28, "clip-rule", "evenodd");
        builder.AddAttribute(29, "fill-rule", "evenodd");
        builder.AddAttribute(30, "stroke-linejoin", "round");
        builder.AddAttribute(31, "stroke-miterlimit", "2");
        builder.AddAttribute(32, "viewBox", "0 0 24 24");
        builder.AddAttribute(33, "fill", "currentColor");
        builder.AddAttribute(34, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddMarkupContent(35, "<path d=\"m15.97 17.031c-1.479 1.238-3.384 1.985-5.461 1.985-4.697 0-8.509-3.812-8.509-8.508s3.812-8.508 8.509-8.508c4.695 0 8.508 3.812 8.508 8.508 0 2.078-.747 3.984-1.985 5.461l4.749 4.75c.146.146.219.338.219.531 0 .587-.537.75-.75.75-.192 0-.384-.073-.531-.22zm-5.461-13.53c-3.868 0-7.007 3.14-7.007 7.007s3.139 7.007 7.007 7.007c3.866 0 7.007-3.14 7.007-7.007s-3.141-7.007-7.007-7.007z\" fill-rule=\"nonzero\"></path>");
        builder.CloseElement();

        builder.AddMarkupContent(36, "\r\n\r\n        ");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "tw-relative tw-flex-1 tw-w-full tw-h-full");

        builder.OpenElement(39, "textarea");
        builder.AddAttribute(40, "class", "tw-absolute placeholder:tw-italic placeholder:tw-text-bodytext/50 tw-resize-none tw-h-full tw-flex-1 tw-p-0 tw-w-full focus:tw-border-0 focus:tw-outline-none tw-border-0 focus:tw-ring-0 tw-appearance-none tw-outline-none focus-visible:tw-outline-none tw-text-sm tw-font-medium");
        builder.AddAttribute(41, "type", "text");
        builder.AddAttribute(42, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, QueryResult));
        builder.AddAttribute(43, "onpaste", EventCallback.Factory.Create<ClipboardEventArgs>(this, CleanText));
        builder.AddAttribute(44, "placeholder", (string)L["ChatBot.PromptBox.Placeholder"]);
        builder.AddAttribute(45, "rows", "3");
        builder.AddAttribute(46, "disabled", Loading);
        // Together with the oninput handler and SetUpdatesAttributeName, this forms a manual
        // two-way binding, telling the renderer that the browser updates value itself.
        builder.AddAttribute(47, "value", PromptText);
        builder.AddAttribute(48, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Converting and stripping here means a newline typed by Enter or pasted never stays
            // in PromptText.
            PromptText = e.Value?.ToString();
            CleanText();
        }));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        // The overlay is absolutely positioned over the textarea and quotes the trimmed prompt
        // being processed.
        if (Loading)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-absolute tw-bg-background tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-2 tw-flex-1");
            builder.AddMarkupContent(51, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-animate-spin tw-text-secondary\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path></svg>\r\n                    ");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-text-sm tw-font-medium tw-text-secondary");
            builder.AddContent(54, (string)L["ChatBot.PromptBox.Loading"]);
            builder.CloseElement();

            builder.AddMarkupContent(55, "\r\n                    ");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "tw-text-sm tw-font-medium tw-text-gray-400 tw-italic tw-text-center");
            builder.AddContent(58, "\"");
            builder.AddContent(59, PromptText?.Trim());
            builder.AddContent(60, "\"");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(61, "\r\n\r\n        ");
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "tw-flex tw-flex-col tw-space-y-2 tw-items-center tw-justify-between tw-h-full");

        // Clear icon
        builder.OpenElement(64, "svg");
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearChatPrompt));
        builder.AddAttribute(66, "clip-rule", "evenodd");
        builder.AddAttribute(67, "fill-rule", "evenodd");
        builder.AddAttribute(68, "stroke-linejoin", "round");
        builder.AddAttribute(69, "stroke-miterlimit", "2");
        builder.AddAttribute(70, "class", "tw-h-4 tw-w-4 tw-cursor-pointer tw-mt-0.5 tw-text-headertext hover:tw-text-headertext-hover");
        builder.AddAttribute(71, "viewBox", "0 0 24 24");
        builder.AddAttribute(72, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddMarkupContent(73, "<path d=\"m12 10.93 5.719-5.72c.146-.146.339-.219.531-.219.404 0 .75.324.75.749 0 .193-.073.385-.219.532l-5.72 5.719 5.719 5.719c.147.147.22.339.22.531 0 .427-.349.75-.75.75-.192 0-.385-.073-.531-.219l-5.719-5.719-5.719 5.719c-.146.146-.339.219-.531.219-.401 0-.75-.323-.75-.75 0-.192.073-.384.22-.531l5.719-5.719-5.72-5.719c-.146-.147-.219-.339-.219-.532 0-.425.346-.749.75-.749.192 0 .385.073.531.219z\"></path>");
        builder.CloseElement();

        // Closes the clear-icon column, then the input row, then the outer container; the dialog
        // below is therefore rendered after the outer div, not inside it.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The dialog receives the id and result of the last call; both are null if no call has
        // returned a result yet.
        if (ShowErrorDialog)
        {
            builder.OpenComponent<ChatBotPromptErrorDialog>(74);
            builder.AddComponentParameter(75, "ChatBotPromptId", CurrentPromptId);
            builder.AddComponentParameter(76, "QueryResult", CurrentExecuteResult);
            // The bool argument is ignored. Creating the callback with this as receiver re-renders
            // this component, so the dialog disappears once the flag is cleared.
            builder.AddComponentParameter(77, "OnClose", EventCallback.Factory.Create<bool>(this, () =>
            {
                ShowErrorDialog = false;
            }));
            builder.CloseComponent();
        }
    }
}
