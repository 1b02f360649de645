/*
 * Shows app-wide success, information, warning and error messages in a modal dialog, driven by
 * callbacks it registers on the injected MessageService when it initializes. Each Show method
 * hides any loading state through the session bus, replaces the message list and dialog type,
 * manages the auto-close timer and asks for a re-render on the renderer's context. Success and
 * information messages close themselves after ten seconds, while warnings and errors stay open
 * until the user closes them. For errors carrying an exception, users who pass the admin policy
 * can open a second, larger dialog with the exception details.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components
{
    public class MessageComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Start and end of the inline SVG icon markup; AddDialogTitle places one icon path string
        /// between them so all four header icons share the same size and fill settings.
        /// </summary>
        private const string IconSvgStart = "<svg class=\"tw-w-8 tw-h-8 tw-flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"";
        private const string IconSvgEnd = "\"></path></svg>\r\n                            ";

        /// <summary>
        /// Holds at most one pending auto-close timer at a time; StartAutoCloseTimer and
        /// StopAutoCloseTimer keep it either null or running.
        /// </summary>
        private System.Timers.Timer _autoCloseTimer;
        /// <summary>
        /// Lines shown in the dialog body, one paragraph each; every Show method replaces the list,
        /// and closing sets it to an empty list.
        /// </summary>
        private List<string> Messages { get; set; } = new List<string>();

        private bool IsDialogVisible { get; set; }
        /// <summary>
        /// Selects the header colour, icon and title in BuildRenderTree.
        /// </summary>
        private DialogType Type { get; set; }
        /// <summary>
        /// Current exception being displayed (if any)
        /// </summary>
        public Exception? CurrentException { get; private set; }

        /// <summary>
        /// Controls whether the exception detail dialog is shown
        /// </summary>
        public bool ShowException { get; set; }

        private enum DialogType
        {
            Success,
            Warning,
            Error,
            Information
        }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }

        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// Assigning with = rather than += replaces any handlers already set on the service, so if
        /// several of these components initialize, only the last one receives messages.
        /// </summary>
        protected override void OnInitialized()
        {
            if (MessageService != null)
            {
                // Error callbacks receive a message together with its exception; the exception is
                // kept so the technical-details link can be offered.
                MessageService.OnShowError = (error) => ShowError(error);
                MessageService.OnShowErrors = (error) => ShowErrors(error);
                MessageService.OnShowSuccess = (message) => ShowSuccess(message);
                MessageService.OnShowInformation = (message) => ShowInformation(message);
                MessageService.OnShowWarning = (message) => ShowWarning(message);
            }
        }

        /// <summary>
        /// Errors stop any pending auto-close so the dialog stays open until the user dismisses it.
        /// </summary>
        private void ShowError((string message, Exception exception) error)
        {
            //when we get a message, we need to make sure to hide the loading
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });

            StopAutoCloseTimer();
            Messages = new List<string> { error.message };
            Type = DialogType.Error;
            CurrentException = error.exception;
            IsDialogVisible = true;
            // Messages can arrive from outside the renderer's context, so the re-render is
            // marshalled through InvokeAsync instead of calling StateHasChanged directly.
            InvokeAsync(() => StateHasChanged());
        }
        /// <summary>
        /// Success messages start a fresh ten-second auto-close timer after the dialog is made
        /// visible.
        /// </summary>
        private void ShowSuccess(string message)
        {
            //when we get a message, we need to make sure to hide the loading
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });

            Messages = new List<string> { message };
            Type = DialogType.Success;
            IsDialogVisible = true;
            StartAutoCloseTimer();
            InvokeAsync(() => StateHasChanged());
        }

        private void ShowInformation(string message)
        {
            //when we get a message, we need to make sure to hide the loading
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });

            Messages = new List<string> { message };
            Type = DialogType.Information;
            IsDialogVisible = true;
            StartAutoCloseTimer();
            InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Warnings behave like errors for closing: the timer is stopped and the dialog waits for
        /// the user.
        /// </summary>
        private void ShowWarning(string message)
        {
            //when we get a message, we need to make sure to hide the loading
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });

            StopAutoCloseTimer();
            Messages = new List<string> { message };
            Type = DialogType.Warning;
            IsDialogVisible = true;
            InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so each entry becomes its own
        /// paragraph in the body.
        /// </summary>
        private void ShowErrors(List<string> messages)
        {
            //when we get a message, we need to make sure to hide the loading
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });

            StopAutoCloseTimer();
            Messages = messages;
            Type = DialogType.Error;
            IsDialogVisible = true;
            InvokeAsync(() => StateHasChanged());
        }
        private void ShowSuccess(List<string> messages)
        {
            //when we get a message, we need to make sure to hide the loading
            SessionBus.Publish(new LoadingEvent() { IsLoading = false });

            Messages = messages;
            Type = DialogType.Success;
            IsDialogVisible = true;
            StartAutoCloseTimer();
            InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Clears the dialog without stopping the timer or raising OnClose, unlike
        /// HandleCloseDialog.
        /// </summary>
        private void CloseDialog()
        {
            Messages = new List<string>();
            CurrentException = null;
            IsDialogVisible = false;
            InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Shared close path for the footer button, the dialog's own close event and the auto-close
        /// timer; it stops the timer first so a pending tick cannot close a newer message, then
        /// clears state and notifies the parent through OnClose.
        /// </summary>
        private async Task HandleCloseDialog()
        {
            StopAutoCloseTimer();
            Messages = new List<string>();
            CurrentException = null;
            IsDialogVisible = false;

            await OnClose.InvokeAsync(EventCallback.Empty);
        }

        /// <summary>
        /// Replaces any running timer, so repeated success or information messages each get a full
        /// ten seconds; for example, a second success arriving eight seconds after the first still
        /// stays visible ten seconds from its own arrival.
        /// </summary>
        private void StartAutoCloseTimer()
        {
            // Stop any existing timer
            StopAutoCloseTimer();

            // Create a new timer that fires after 10 seconds
            _autoCloseTimer = new System.Timers.Timer(10000);
            // Elapsed is raised on a thread-pool thread, so the close and the re-render are run
            // through InvokeAsync on the component's dispatcher.
            _autoCloseTimer.Elapsed += async (sender, e) =>
            {
                await InvokeAsync(async () =>
                {
                    await HandleCloseDialog();
                    StateHasChanged();
                });
            };
            // AutoReset false makes the timer fire only once per message.
            _autoCloseTimer.AutoReset = false;
            _autoCloseTimer.Start();
        }

        /// <summary>
        /// Stops, disposes and clears the timer, so calling it again, or when no timer exists, does
        /// nothing.
        /// </summary>
        private void StopAutoCloseTimer()
        {
            if (_autoCloseTimer != null)
            {
                _autoCloseTimer.Stop();
                _autoCloseTimer.Dispose();
                _autoCloseTimer = null;
            }
        }

        /// <summary>
        /// Disposing the component stops a pending timer so it cannot try to close the dialog after
        /// the component is gone.
        /// </summary>
        public void Dispose()
        {
            StopAutoCloseTimer();
        }

        /// <summary>
        /// Renders up to two independent dialogs: the message dialog while IsDialogVisible is true,
        /// and the exception-detail dialog while ShowException is true.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsDialogVisible)
            {
                builder.OpenComponent<SuperDialog>(0);
                builder.AddComponentParameter(1, "Width", "500px");
                builder.AddComponentParameter(2, "MaxWidth", "90vw");
                builder.AddComponentParameter(3, "IsDialogShown", IsDialogVisible);
                // The dialog's own close button is hidden; the footer Close button and the
                // dialog's close event both route to HandleCloseDialog.
                builder.AddComponentParameter(4, "HideCloseButton", true);
                builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, HandleCloseDialog));
                builder.AddAttribute(6, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(7, "div");
                    header.AddAttribute(8, "class", "tw-w-full");
                    switch (Type)
                    {
                        case DialogType.Success:
                            // Each AddDialogTitle call uses six sequence numbers starting at the
                            // one given, so the four branches take 9–14, 15–20, 21–26 and 27–32
                            // and never collide with the Body fragment starting at 33.
                            AddDialogTitle(header, 9, "tw-text-success",
                                "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15l-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z",
                                L["Message.Success"].Value);
                            break;
                        case DialogType.Warning:
                            AddDialogTitle(header, 15, "tw-text-warning",
                                "M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z",
                                L["Common.Warning"].Value);
                            break;
                        case DialogType.Error:
                            AddDialogTitle(header, 21, "tw-text-danger",
                                "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z",
                                L["Common.Error"].Value);
                            break;
                        case DialogType.Information:
                            AddDialogTitle(header, 27, "tw-text-info",
                                "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z",
                                L["Message.Information"].Value);
                            break;
                    }
                    header.CloseElement();
                }));
                builder.AddAttribute(33, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(34, "div");
                    body.AddAttribute(35, "class", "tw-p-6");
                    if (Messages != null)
                    {
                        body.OpenElement(36, "div");
                        body.AddAttribute(37, "class", "tw-text-base tw-flex tw-flex-col tw-space-y-3");
                        foreach (var message in Messages)
                        {
                            body.OpenElement(38, "p");
                            body.AddAttribute(39, "class", "tw-text-bodytext");
                            body.AddContent(40, message);
                            body.CloseElement();
                        }
                        body.CloseElement();
                    }
                    // The technical-details link appears only when an exception was passed and the
                    // current user satisfies the admin authorization policy.
                    if (CurrentException != null)
                    {
                        body.OpenComponent<AuthorizeView>(41);
                        body.AddComponentParameter(42, "Policy", "ValdetorAdminPolicy");
                        body.AddAttribute(43, "Authorized", (RenderFragment<AuthenticationState>)(context => details =>
                        {
                            details.OpenElement(44, "div");
                            details.AddAttribute(45, "class", "tw-mt-4 tw-pt-4 tw-border-t tw-border-headertext/20");
                            details.OpenElement(46, "button");
                            // Setting ShowException through an EventCallback triggers a re-render
                            // of this component, which then opens the exception dialog below.
                            details.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowException = true; }));
                            details.AddAttribute(48, "class", "tw-text-sm tw-text-primary hover:tw-text-primary/80 tw-underline tw-cursor-pointer");
                            details.AddContent(49, L["Message.ViewTechnicalDetails"].Value);
                            details.CloseElement();
                            details.CloseElement();
                        }));
                        body.CloseComponent();
                    }
                    body.CloseElement();
                }));
                builder.AddAttribute(50, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(51, "div");
                    footer.AddAttribute(52, "class", "tw-flex tw-justify-end tw-w-full");
                    footer.OpenComponent<SuperButton>(53);
                    footer.AddComponentParameter(54, "ButtonStyle", ButtonStyle.Primary);
                    footer.AddComponentParameter(55, "ButtonSize", ButtonSize.Medium);
                    footer.AddComponentParameter(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCloseDialog));
                    footer.AddAttribute(57, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(58, L["Action.Close"].Value);
                    }));
                    footer.CloseComponent();
                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Shown on top of the message dialog; its close event only resets ShowException and
            // leaves the message dialog as it is.
            if (ShowException)
            {
                builder.OpenComponent<SuperDialog>(59);
                builder.AddComponentParameter(60, "Width", "80%");
                builder.AddComponentParameter(61, "Height", "85%");
                builder.AddComponentParameter(62, "IsDialogShown", true);
                builder.AddComponentParameter(63, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowException = false; }));
                builder.AddAttribute(64, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(65, "p");
                    header.AddAttribute(66, "class", "tw-text-xl tw-font-semibold tw-text-primary");
                    header.AddContent(67, L["Message.Exception"].Value);
                    header.CloseElement();
                }));
                builder.AddAttribute(68, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(69, "div");
                    body.AddAttribute(70, "class", "tw-h-full tw-w-full tw-overflow-y-auto");
                    body.OpenElement(71, "div");
                    body.AddAttribute(72, "class", "tw-flex tw-flex-col");
                    // Adding the exception object as content renders its string form, which
                    // includes the type, message and stack trace, followed by a labelled copy of
                    // the message.
                    body.AddContent(73, (object?)CurrentException);
                    body.AddMarkupContent(74, "\r\n                    ");
                    body.OpenElement(75, "div");
                    body.AddAttribute(76, "class", "tw-text-lg tw-font-semibold tw-text-primary");
                    body.AddContent(77, L["Message.MessageLabel"].Value);
                    body.CloseElement();
                    body.AddMarkupContent(78, "\r\n                    ");
                    body.AddContent(79, CurrentException?.Message);
                    body.CloseElement();
                    body.CloseElement();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Writes a coloured header row with the SVG icon and a localized title, using sequence
        /// through sequence + 5 so callers must leave six numbers free for each use.
        /// </summary>
        private static void AddDialogTitle(RenderTreeBuilder builder, int sequence, string colorClass, string iconPath, string title)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "tw-flex tw-items-center tw-space-x-3 " + colorClass);
            builder.AddMarkupContent(sequence + 2, IconSvgStart + iconPath + IconSvgEnd);
            builder.OpenElement(sequence + 3, "div");
            builder.AddAttribute(sequence + 4, "class", "tw-text-2xl tw-font-semibold");
            builder.AddContent(sequence + 5, title);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
