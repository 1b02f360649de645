/*
 * Renders two clickable icons for rating a chatbot item and sends the rating to the chat bot API
 * service. The first icon submits positive feedback at once. The second opens a dialog where the
 * user can type text, then either submit negative feedback with that text or cancel.
 * ProvideFeedback sends each rating, using EntityId, the current tenant from ApplicationState, the
 * liked flag and FeedbackText. ShowFeedBackDialog and FeedbackText are shared between the render
 * tree and the handlers, and each handler change re-renders the component.
 */
using valdetor.DatabaseRepository;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Services.ChatBot;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Studio.Shared.Resources;
using System;
using valdetor.Studio.Shared.Services;
using System.Threading.Tasks;
namespace valdetor.Studio.Shared.Components.ChatBot;

/// <summary>
/// Builds its markup in code through BuildRenderTree, so there is no separate template to edit.
/// </summary>
public class ChatBotFeedBack : ComponentBase
{
    /// <summary>
    /// Supplies the tenant passed with every feedback update.
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState? ApplicationState { get; set; }

    /// <summary>
    /// Identifies the item being rated; while it is null, ProvideFeedback shows a localized error
    /// and makes no API call.
    /// </summary>
    [Parameter]
    public Guid? EntityId { get; set; }

    /// <summary>
    /// Raised with true only after the API reports success; the shown code never raises it with
    /// false.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnChatbotFeedbackSubmitted { get; set; }

    [Parameter]
    public ValdetorDbService? DbService { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public MessageService? MessageService { get; set; }

    [Inject]
    public ValdetorChatBotAPIService? ChatBotAPIService { get; set; }

    /// <summary>
    /// Set to true by the second icon, and set back to false by Cancel or a successful submit.
    /// </summary>
    public bool ShowFeedBackDialog {get; private set;} = false;

    /// <summary>
    /// Bound to the dialog's textarea and cleared only by Cancel, so a positive click sends
    /// whatever text it holds at that moment.
    /// </summary>
    public string? FeedbackText { get; set; }

    /// <summary>
    /// Every failure except a missing EntityId is thrown inside the try, so null service, null
    /// result and unsuccessful result all end in the single catch below with one localized message.
    /// </summary>
    private async Task ProvideFeedback(bool liked)
    {
        try
        {
            if (EntityId != null)
            {
                if (ChatBotAPIService != null)
                {    
                    // ApplicationState.GetCurrentTenant() supplies the tenant, and FeedbackText
                    // may be null, for example after Cancel or when the dialog was never used.
                    var result = await ChatBotAPIService.UpdatePromptFeedback(EntityId.Value, ApplicationState.GetCurrentTenant(), liked, FeedbackText);
                    if (result != null)
                    {
                        if (result.Success)
                        {
                            // Hides the dialog only on success, so after a failed submit the
                            // dialog stays open with the typed text intact.
                            ShowFeedBackDialog = false;
                            await OnChatbotFeedbackSubmitted.InvokeAsync(true);
                        }
                        else
                        {
                            // Rethrows the service's own exception so the catch below reports it
                            // with the generic message.
                            throw result.Exception;
                        }                        
                    }
                    else
                    {
                        // Thrown only to reach the catch below, which shows it to the user rather
                        // than letting it escape.
                        throw new ArgumentNullException(nameof(result), "Unable to update feedback api call returned null response.");
                    }
                }
                else
                {
                    throw new ArgumentNullException("ValdetorChatBotAPIService", "ValdetorChatBotAPIService is null.");
                }
            }
            else
            {
                // A missing id gets its own message and skips the catch path entirely.
                MessageService?.ShowError((string)L["ChatBot.Feedback.ValidBlockIdRequired"], null);
            }
        }
        catch (Exception ex)
        {
            // If MessageService was not injected, the error is caught and nothing is shown.
            MessageService?.ShowError((string)L["ChatBot.Feedback.UnableToProvideFeedback"], ex);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed per source position and must stay unique and increasing, because
    /// the renderer diffs on them; new markup needs new numbers, not reused ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-space-x-3 tw-items-center tw-justify-center tw-px-2");

        builder.OpenElement(2, "svg");
        // Positive feedback goes straight to the API with no dialog.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            await ProvideFeedback(true);
        }));
        builder.AddAttribute(4, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(5, "class", "tw-h-6 tw-w-6 hover:tw-animate-pulse hover:tw-text-green-600 tw-cursor-pointer");
        builder.AddAttribute(6, "fill", "currentColor");
        builder.AddAttribute(7, "viewBox", "0 0 24 24");
        builder.AddMarkupContent(8, "<path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm3.698 15.354c-.405-.031-.367-.406.016-.477.634-.117.913-.457.913-.771 0-.265-.198-.511-.549-.591-.418-.095-.332-.379.016-.406.566-.045.844-.382.844-.705 0-.282-.212-.554-.63-.61-.429-.057-.289-.367.016-.461.261-.08.677-.25.677-.755 0-.336-.25-.781-1.136-.745-.614.025-1.833-.099-2.489-.442.452-1.829.343-4.391-.845-4.391-.797 0-.948.903-1.188 1.734-.859 2.985-2.577 3.532-4.343 3.802v4.964c3.344 0 4.25 1.5 6.752 1.5 1.6 0 2.426-.867 2.426-1.333 0-.167-.136-.286-.48-.313z\"></path>");
        builder.CloseElement();
        // Literal whitespace between the two icons, kept as markup content.
        builder.AddMarkupContent(9, "\r\n    ");

        builder.OpenElement(10, "svg");
        // The second icon only opens the dialog; the API is called later, from Submit.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            ShowFeedBackDialog = true;
        }));
        builder.AddAttribute(12, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(13, "class", "tw-h-6 tw-w-6 hover:tw-animate-pulse hover:tw-text-red-600 tw-cursor-pointer");
        builder.AddAttribute(14, "fill", "currentColor");
        builder.AddAttribute(15, "viewBox", "0 0 24 24");
        builder.AddMarkupContent(16, "<path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm4.178 8.333c0-.466-.826-1.333-2.426-1.333-2.502 0-3.408 1.5-6.752 1.5v4.964c1.766.271 3.484.817 4.344 3.802.239.831.39 1.734 1.187 1.734 1.188 0 1.297-2.562.844-4.391.656-.344 1.875-.468 2.489-.442.886.036 1.136-.409 1.136-.745 0-.505-.416-.675-.677-.755-.305-.094-.444-.404-.016-.461.418-.056.63-.328.63-.61 0-.323-.277-.66-.844-.705-.348-.027-.434-.312-.016-.406.351-.08.549-.326.549-.591 0-.314-.279-.654-.913-.771-.383-.07-.421-.445-.016-.477.345-.027.481-.146.481-.313z\"></path>");
        builder.CloseElement();
        builder.CloseElement();

        // Visibility is controlled by rendering or omitting SuperDialog; IsDialogShown is always
        // passed as true.
        if (ShowFeedBackDialog)
        {
            builder.OpenComponent<SuperDialog>(17);
            builder.AddComponentParameter(18, "IsDialogShown", true);
            builder.AddComponentParameter(19, "Width", "35%");
            // With the close button hidden, the dialog closes only through Cancel or a successful
            // Submit.
            builder.AddComponentParameter(20, "HideCloseButton", true);
            // The body fragment reads FeedbackText when it renders, so each re-render shows the
            // latest typed value.
            builder.AddAttribute(21, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(22, "div");
                body.AddAttribute(23, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3 tw-font-Roboto");
                body.AddMarkupContent(24, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-text-red-600 tw-h-12 tw-w-12\" viewBox=\"0 0 24 24\"><path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm4.178 8.333c0-.466-.826-1.333-2.426-1.333-2.502 0-3.408 1.5-6.752 1.5v4.964c1.766.271 3.484.817 4.344 3.802.239.831.39 1.734 1.187 1.734 1.188 0 1.297-2.562.844-4.391.656-.344 1.875-.468 2.489-.442.886.036 1.136-.409 1.136-.745 0-.505-.416-.675-.677-.755-.305-.094-.444-.404-.016-.461.418-.056.63-.328.63-.61 0-.323-.277-.66-.844-.705-.348-.027-.434-.312-.016-.406.351-.08.549-.326.549-.591 0-.314-.279-.654-.913-.771-.383-.07-.421-.445-.016-.477.345-.027.481-.146.481-.313z\"></path></svg>\r\n                ");

                body.OpenElement(25, "div");
                body.AddAttribute(26, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");
                body.OpenElement(27, "div");
                body.AddAttribute(28, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-secondary tw-text-center");
                // Two localized prompt lines, separated by a line break.
                body.AddContent(29, (string)L["ChatBot.Feedback.DidntGetResults"]);
                body.AddMarkupContent(30, "<br>");
                body.AddContent(31, (string)L["ChatBot.Feedback.LetUsKnow"]);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(32, "\r\n                ");

                // Value and ValueChanged are wired by hand. Each change writes FeedbackText, and
                // because the callback targets this component, it re-renders.
                body.OpenComponent<ValdetorSimpleInputTextArea>(33);
                body.AddComponentParameter(34, "Rows", (int?)6);
                body.AddComponentParameter(35, "Value", FeedbackText);
                body.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
                {
                    FeedbackText = value;
                }));
                body.CloseComponent();
                // Closes the outer column div, so the button row below is a sibling of it inside
                // the dialog body.
                body.CloseElement();
                body.AddMarkupContent(37, "\r\n            ");

                body.OpenElement(38, "div");
                body.AddAttribute(39, "class", "tw-pt-4 tw-w-full tw-flex tw-items-center tw-justify-between tw-space-x-3");

                body.OpenElement(40, "button");
                body.AddAttribute(41, "type", "button");
                // Submit sends liked = false together with the typed text.
                body.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    await ProvideFeedback(false);
                }));
                body.AddAttribute(43, "class", "tw-flex-1 tw-px-4 tw-py-2 tw-font-semibold tw-font-Poppins tw-text-sm tw-border tw-border-2 tw-rounded-lg tw-bg-primary tw-border-primary tw-text-white");
                body.AddContent(44, (string)L["Common.Submit"]);
                body.CloseElement();
                body.AddMarkupContent(45, "\r\n                ");

                body.OpenElement(46, "button");
                body.AddAttribute(47, "type", "button");
                // Cancel drops the text and hides the dialog without calling the API or raising
                // OnChatbotFeedbackSubmitted.
                body.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    ShowFeedBackDialog = false;
                    FeedbackText = null;
                }));
                body.AddAttribute(49, "class", "tw-flex-1 tw-px-4 tw-py-2 tw-font-semibold tw-font-Poppins tw-text-sm tw-border tw-border-2 tw-rounded-lg tw-bg-background tw-border-red-600 tw-text-red-600");
                body.AddContent(50, (string)L["Common.Cancel"]);
                body.CloseElement();
                body.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
