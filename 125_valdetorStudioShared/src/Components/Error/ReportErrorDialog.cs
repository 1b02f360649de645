/*
 * Blazor dialog that lets a user describe a problem and e-mails that report to a fixed recipient,
 * with the newest local web log attached. On initialization it fills ReportDetails with the
 * current tenant name and user e-mail and finds the log file. The hand-built render tree then
 * binds the name, e-mail and description inputs directly onto ReportDetails. Submitting renders
 * the errorReport template from ReportDetails, checks the tenant credentials, reads the log and
 * sends everything through ValdetorEmailHelper, raising OnSubmit on success. When setup or
 * submission fails, the dialog shows the error and raises OnClose, so the parent decides when the
 * dialog goes away.
 */
using valdetor.Api.Client;
using valdetor.Api.Dto;
using valdetor.Authorization;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.Email;
using valdetor.Email.Models;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.SuperLogging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace valdetor.Studio.Shared.Components.Error
{
    public class ReportErrorDialog : ComponentBase
    {
        /// <summary>
        /// Cascaded from an ancestor and may be null; both initialization and submission handle a
        /// missing state.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Callback event to allow the parent component to close the dialog
        /// properly.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Raised only after the e-mail helper reports success, following the thank-you message.
        /// </summary>
        [Parameter]
        public EventCallback OnSubmit { get; set; }

        [Inject]
        public EmailClient EmailClient { get; set; }

        [Inject]
        public ValdetorDbService ValdetorDb { get; set; }

        [Inject]
        public valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public ILogger<ReportErrorDialog> Log { get; set; }

        [Inject]
        public ExportDataJsInterop ExportDataJS { get; set; }

        /// <summary>
        /// Supplies every user-facing text, looked up by resource key.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Drives both Loading and Disabled on the Submit button, so a second click is blocked
        /// while a send is running.
        /// </summary>
        public bool SendingEmail { get; set; }

        /// <summary>
        /// Stays null when the log folder is missing or has no weblog file; download and submit
        /// then skip the log.
        /// </summary>
        public FileInfo LatestFileInfo { get; set; }

        /// <summary>
        /// Holds the values the inputs edit and feeds the e-mail template; the render tree reads it
        /// without a null check.
        /// </summary>
        public ErrorReportDetails ReportDetails { get; set; }

        public bool Downloading { get; private set; } = false;

        /// <summary>
        /// Errors during setup close the dialog straight away; with no ApplicationState,
        /// ReportDetails starts empty, without tenant name or user e-mail.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Without cascaded state the report still works but has no tenant name or user
                // e-mail.
                if (ApplicationState != null)
                {
                    ReportDetails = new ErrorReportDetails
                    {
                        TenantName = ApplicationState.GetCurrentTenantName(),
                        UserEmail = ApplicationState.GetCurrentUserEmail()
                    };
                }
                else
                {
                    ReportDetails = new ErrorReportDetails();
                }

                // The log folder name under the common application data directory depends on
                // whether the app runs as desktop.
                string path = "cyraNex";
                if (CyraNexStaticInfo.IsDesktop)
                    path = "galviZa";
                string wwwroot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "valdetor\\" + path);
                if (Directory.Exists(wwwroot))
                {
                    // Sorting newest-first before the "weblog" filter gives the most recently
                    // written matching file; for example, with weblog1 written at 10:00, other at
                    // 11:00 and weblog2 at 09:00, weblog1 is chosen. Only files directly in the
                    // folder are searched.
                    LatestFileInfo = Directory.GetFiles(wwwroot)
                        .Select(x => new FileInfo(x))
                        .OrderByDescending(x => x.LastWriteTime)
                        .FirstOrDefault(x => x.Name.StartsWith("weblog"));

                }
            }
            catch (Exception ex)
            {
                // Any setup error is shown to the user, and then the parent is asked to close the
                // dialog.
                MessageService?.ShowError(ex);
                await OnClose.InvokeAsync();
            }
        }

        private async Task DownloadReport()
        {
            // The flag is set, and Task.Delay yields so a render can happen before the file is
            // read synchronously below.
            Downloading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            if (LatestFileInfo != null)
            {
                // FileShare.ReadWrite lets the log be opened while a logger still holds it open
                // for writing; a more restrictive share mode would throw in that case.
                using var logFileFs = File.Open(LatestFileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using (StreamReader logFileReader = new StreamReader(logFileFs))
                {
                    string logFileText = logFileReader.ReadToEnd();
                    // Encoding.ASCII writes a question mark for each character outside ASCII.
                    var fileData = Encoding.ASCII.GetBytes(logFileText);
                    // Without the injected interop service nothing is downloaded, but the flag is
                    // still cleared below.
                    if (ExportDataJS != null)
                        await ExportDataJS.DownloadData(fileData, LatestFileInfo.Name);
                }

            }

            Downloading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task SubmitReport()
        {
            try
            {
                // The flag turns the Submit button into its disabled loading state; the delay and
                // StateHasChanged let that render before the template work starts.
                SendingEmail = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                // The errorReport template is filled from ReportDetails, including whatever the
                // user typed into the inputs.
                var emailMessage = await CreateHtmlFromClass.CreateHtmlEmailFromTemplate("errorReport", ReportDetails);
                if (EmailClient == null)
                {
                    MessageService?.ShowError(string.Format(L["Report.UnableToSendEmail"], Environment.NewLine));
                    valdetor.SuperLogging.Log.Error($"Unable to send email. EmailClient is null.");
                    return;
                }

                // Tenant may be null; its name and API secret then pass through as null.
                var tenant = ApplicationState?.GetCurrentTenant();
                var authInfo = AuthHelper.GetAuthInfo(tenant?.Name, tenant?.ApiSecret);
                // Blank credentials throw, and the catch below reports the exception and closes
                // the dialog.
                if (string.IsNullOrWhiteSpace(authInfo.Username) || string.IsNullOrWhiteSpace(authInfo.Password))
                    throw new UnauthorizedAccessException("Unable to authorize user please check username and password.");

                // The request object only groups subject, body and recipients; its fields are
                // passed one by one to the helper.
                var sendEmailDto = new SendEmailRequest
                {
                    HtmlContent = emailMessage,
                    Subject = "Reported User Error",
                    ToEmails = new[] { "support@vendor.example" }
                };

                var attachments = new List<EmailAttachment>();

                // The log is opened with ReadWrite sharing, as in DownloadReport, so a logger
                // still writing to it does not block the read.
                byte[] fileData = null;
                if (LatestFileInfo != null)
                {
                    using (var logFileFs = File.Open(LatestFileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader logFileReader = new StreamReader(logFileFs))
                        {
                            var logFileText = logFileReader.ReadToEnd();
                            fileData = Encoding.ASCII.GetBytes(logFileText);
                        }
                    }
                }
                // With no log file the attachment list stays empty and the report is sent on its
                // own.
                if (LatestFileInfo != null)
                {
                    attachments.Add(new EmailAttachment()
                    {
                        Data = fileData,
                        Filename = Path.GetFileName(LatestFileInfo.FullName)
                    });
                }

                // TenantId is passed as null when there is no tenant.
                var response = await ValdetorEmailHelper.SendEmail(sendEmailDto.Subject, sendEmailDto.HtmlContent,
                    sendEmailDto.ToEmails, attachments, tenant?.TenantId);
   
                // Success thanks the user and notifies the parent; failure logs the helper's error
                // message and shows a localized message with a line break inserted.
                if (response.Success)
                {
                    MessageService?.ShowSuccess(L["Report.ThankYou"]);
                    await OnSubmit.InvokeAsync();
                }
                else
                {
                    valdetor.SuperLogging.Log.Error($"[{System.Reflection.MethodBase.GetCurrentMethod()?.Name}] Couldn't send email. Error: '{response.ErrorMessage}'");
                    MessageService?.ShowError(string.Format(L["Report.UnableToReport"], Environment.NewLine));
                }

                // Reached on both the success and the failure path, so the button becomes usable
                // again for another try.
                SendingEmail = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Any exception, including the credential check above, is shown to the user and
                // closes the dialog.
                MessageService?.ShowError(ex);
                await OnClose.InvokeAsync();
            }
        }

        /// <summary>
        /// The tree is built by hand, so each sequence number must stay fixed and unique for
        /// Blazor's diffing; renumbering or reusing numbers across branches can cause wrong
        /// updates.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            // Always shown while rendered; the parent hides the dialog by no longer rendering this
            // component.
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "Width", "450px");
            // Closing from the dialog chrome is forwarded to the parent's OnClose.
            builder.AddComponentParameter(3, "OnCloseDialog",
                EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));

            // Header, Body and Footer are passed to SuperDialog as RenderFragment attributes.
            builder.AddAttribute(4, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(5, "div");
                header.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(7, L["Report.Title"].Value);
                header.CloseElement();
            }));

            builder.AddAttribute(8, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-space-y-4");

                body.OpenElement(11, "div");
                body.AddContent(12, L["Report.Instructions"].Value);
                body.CloseElement();

                body.OpenElement(13, "div");
                body.AddAttribute(14, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-space-y-4");

                body.OpenComponent<ValdetorSimpleInputText>(15);
                body.AddComponentParameter(16, "LabelText", L["Label.Name"].Value);
                body.AddComponentParameter(17, "PlaceHolderText", L["Report.NamePlaceholder"].Value);
                // Each input gets its value from ReportDetails, and its ValueChanged writes back
                // to it, a manual two-way binding.
                body.AddComponentParameter(18, "Value", ReportDetails.Name);
                body.AddComponentParameter(19, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => ReportDetails.Name = value));
                body.CloseComponent();

                body.OpenComponent<ValdetorSimpleInputText>(20);
                body.AddComponentParameter(21, "LabelText", L["Report.EmailLabel"].Value);
                body.AddComponentParameter(22, "PlaceHolderText", L["Report.EmailPlaceholder"].Value);
                body.AddComponentParameter(23, "Value", ReportDetails.EmailAddress);
                body.AddComponentParameter(24, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => ReportDetails.EmailAddress = value));
                body.CloseComponent();

                body.OpenComponent<ValdetorSimpleInputTextArea>(25);
                body.AddComponentParameter(26, "LabelText", L["Label.Description"].Value);
                body.AddComponentParameter(27, "PlaceHolderText", L["Report.DescriptionPlaceholder"].Value);
                body.AddComponentParameter(28, "Value", ReportDetails.AdditionalDetails);
                body.AddComponentParameter(29, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => ReportDetails.AdditionalDetails = value));
                body.CloseComponent();

                body.CloseElement();
                body.CloseElement();
            }));

            builder.AddAttribute(30, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(31, "div");
                footer.AddAttribute(32, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

                footer.OpenComponent<SuperButton>(33);
                // EventCallback re-renders this component after SubmitReport finishes, on top of
                // the explicit StateHasChanged calls inside it.
                footer.AddComponentParameter(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitReport));
                footer.AddComponentParameter(35, "Loading", SendingEmail);
                footer.AddComponentParameter(36, "Disabled", SendingEmail);
                footer.AddAttribute(37, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(38, L["Action.Submit"].Value);
                }));
                footer.CloseComponent();

                footer.CloseElement();
            }));

            builder.CloseComponent();
        }
    }
}
