/*
 * Shows a modal dialog in which a user notifies others about an alarm at a case stage and then
 * hands the outcome back to the parent through OnSubmit. On initialization it fills in a default
 * note and subject, loads the tenant's user emails and Teams channels, and after the first render
 * checks whether the chosen notification method is available. HandleSubmit validates the form and
 * dispatches to SendEmail or SendTeamsMessage, which send one message per recipient. Tokens in the
 * note are filled per recipient through ParseAlarmNote and ReplaceStrings, and the result is
 * converted to HTML. The ServiceNotConfigured flag, set when the method changes, switches
 * submission to the Manual type without sending anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.CalculatorViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Button;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using System.Text;
using valdetor.Email.Models;
using System.Net;
using System.Net.Mail;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using valdetor.Teams;
using System.Text.Json;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository;
using valdetor.Email;
using valdetor.Shared.Services;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Blazor.SimpleComponents.Inputs;

namespace valdetor.CalculatorViews.Performance.CaseStage
{
    /// <summary>
    /// The render tree is written by hand in BuildRenderTree, so the form fields below are bound
    /// through explicit value and ValueChanged callbacks rather than markup.
    /// </summary>
    public class CaseStageNotifyDialog : ComponentBase
    {
        [Parameter]
        public ValdetorInvestigation Investigation { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public List<SuperColumn> DetailColumns { get; set; } = new();

        [Parameter]
        public string MessageTemplate { get; set; }

        [Parameter]
        public required AlarmDTO Alarm { get; set; }

        /// <summary>
        /// The tuple gives the parent the alarm, the notification type name from the enum, the note
        /// prefixed with the subject, a comma-joined list of recipient names (empty for SMS and
        /// Manual), and the Reviewed flag.
        /// </summary>
        [Parameter]
        public EventCallback<(AlarmDTO alarm, string notificationType, string note, string recipients, bool reviewed)> OnSubmit { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public string StageName { get; set; }

        [Parameter]
        public string UserDisplayName { get; set; }

        [Parameter]
        public Guid TenantId { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Offered to the method dropdown; OnInitialized fills it with Email and SMS.
        /// </summary>
        public List<CaseStageNotificationType> ValidNotificationTypes { get; private set; } = new();

        public string AlarmNote { get; set; } = string.Empty;

        public string Subject { get; set; } = string.Empty;

        /// <summary>
        /// Controls which recipient picker is rendered and which branch HandleSubmit takes; Manual
        /// is assigned only by HandleSubmit.
        /// </summary>
        public CaseStageNotificationType NotificationType { get; set; }
        public List<string> Errors { get; private set; } = new();

        /// <summary>
        /// Starts true, so the "Set To Reviewed" checkbox is ticked by default.
        /// </summary>
        public bool Reviewed { get; set; } = true;
        public string WarningMessage { get; private set; } = string.Empty;
        /// <summary>
        /// Set by HandleNotificationTypeChanged when the selected method cannot send; while it is
        /// true, HandleSubmit records a Manual notification and the send helpers return without
        /// sending.
        /// </summary>
        public bool ServiceNotConfigured { get; private set; }
        /// <summary>
        /// Guards HandleSubmit against re-entry and drives the button's Loading state; after a
        /// successful submit it stays true.
        /// </summary>
        public bool Sending { get; private set; }
        /// <summary>
        /// Items for the email recipient dropdown, and also the lookup that SendEmail uses to
        /// resolve a recipient's display name from an address.
        /// </summary>
        public List<UserEmail> ValidUsers { get; private set; } = new();
        /// <summary>
        /// The email recipients chosen in the dropdown, written back through SelectedItemsChanged.
        /// </summary>
        public UserEmail[] Recipients { get; set; } = Array.Empty<UserEmail>();
        public List<TeamsChannelSetting> TeamsChannels { get; private set; } = new();

        /// <summary>
        /// The Teams channels chosen as targets; SendTeamsMessage posts to each channel's webhook.
        /// </summary>
        public TeamsChannelSetting[] RecipientTeamsChannels { get; set; } = Array.Empty<TeamsChannelSetting>();

        /// <summary>
        /// Runs before the first render, so the note and subject already exist when the text fields
        /// first bind. Because the method awaits the Teams settings load, it finishes with an
        /// explicit re-render.
        /// </summary>
        protected override async void OnInitialized()
        {
            ValidNotificationTypes = new List<CaseStageNotificationType>() { CaseStageNotificationType.Email, CaseStageNotificationType.SMS };
            NotificationType = CaseStageNotificationType.Email;
            AlarmNote = GenerateNote();

            // With no stage name the subject stays empty, and email submission will fail
            // validation until the user types one.
            if (!string.IsNullOrWhiteSpace(StageName))
            {
                Subject = $"{StageName} - Alarm ID: {Alarm.AlarmId}";
            }

            // A null result leaves ValidUsers as the empty list set by the initializer.
            var users = DbService.Database.Users.GetUserEmailsFromTenant(TenantId);
            if (users is not null)
            {
                ValidUsers = users.ToList();
            }

            // A failure here is only logged, so the dialog still opens with no Teams channels; in
            // that case HandleNotificationTypeChanged treats Teams as not configured.
            try
            {
                var settings = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "MicrosoftTeams");
                if (!string.IsNullOrWhiteSpace(settings?.SettingValue))
                {
                    var teamsSettings = JsonSerializer.Deserialize<TeamsTenantSetting>(settings.SettingValue);
                    if (teamsSettings is not null)
                    {
                        TeamsChannels = teamsSettings.Channels;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.LogError("Unable to load Teams settings.", ex);
            }

            // InvokeAsync puts the re-render back on the renderer's dispatcher after the await.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Runs the availability check once for the initial Email type, so a disabled email service
        /// shows its warning and the Submit label without any user action.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await HandleNotificationTypeChanged(NotificationType);
            }
        }

        /// <summary>
        /// Builds the starting text of the editable Notes field, either from the template or from a
        /// default layout.
        /// </summary>
        private string GenerateNote()
        {
            // In the template path, only [UserName] and the <column> tokens are filled now. A
            // [Recipient] token stays in the text, and SendEmail and SendTeamsMessage fill it for
            // each recipient when they run ParseAlarmNote again.
            if (!string.IsNullOrWhiteSpace(MessageTemplate))
            {
                var values = new Dictionary<string, string>
                {
                    { "UserName", UserDisplayName },
                };

                return ParseAlarmNote(MessageTemplate, values, DetailColumns);
            }
            else
            {
                // The default layout is a "Case: id" line, one "Name: value" line per detail
                // column, and an optional signature.
                var note = new StringBuilder();
                note.AppendLine($"Case: {Alarm.CaseId}");
                // Without a case view, no column values are read and the note holds only the case
                // line and the signature.
                if (CaseView is not null)
                {
                    foreach (var column in DetailColumns)
                    {
                        note.AppendLine($"{column.GetDisplayName()}: {Alarm?.GetColumnValue(column, CaseView)}");
                    }
                }

                // User email signature
                if (!string.IsNullOrWhiteSpace(UserDisplayName))
                {
                    note.AppendLine(string.Empty);
                    note.AppendLine(string.Empty);
                    note.AppendLine("Best regards");
                    note.AppendLine(UserDisplayName);
                    note.AppendLine(string.Empty);
                }

                return note.ToString();
            }
        }

        /// <summary>
        /// Builds the note passed to OnSubmit: the subject, then two blank lines, then the current
        /// AlarmNote. With no subject, only the note is returned.
        /// </summary>
        private string AppendNote(string subject = null)
        {
            var note = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(subject))
            {
                note.AppendLine(subject);
                note.AppendLine(string.Empty);
                note.AppendLine(string.Empty);
            }

            note.AppendLine(AlarmNote);

            return note.ToString();
        }

        /// <summary>
        /// Called by the Send and Submit buttons. It validates the form, sends through the selected
        /// channel, and raises OnSubmit only when the send returned no errors. Any exception resets
        /// Sending and shows a generic error instead of raising OnSubmit.
        /// </summary>
        public async Task HandleSubmit()
        {
            try
            {
                // A second click while a send is in progress does nothing.
                if( Sending ) return;
                // A new list is created on each attempt, so messages from an earlier failed
                // attempt are not shown again.
                Errors = new List<string>();

                if (string.IsNullOrWhiteSpace(AlarmNote))
                {
                    Errors.Add("A valid note is required.");
                }

                // SMS and Manual add no checks here, so for them only the note is required.
                switch (NotificationType)
                {
                    case CaseStageNotificationType.Email:
                        if (Recipients.Length == 0)
                        {
                            Errors.Add("Recipient(s) cannot be empty.");
                        }

                        if (string.IsNullOrWhiteSpace(Subject))
                        {
                            Errors.Add("A valid subject is required.");
                        }
                        break;

                    case CaseStageNotificationType.Teams:
                        if (RecipientTeamsChannels.Length == 0)
                        {
                            Errors.Add("Recipient(s) cannot be empty.");
                        }

                        if (string.IsNullOrWhiteSpace(Subject))
                        {
                            Errors.Add("A valid subject is required.");
                        }
                        break;
                }

                // Validation errors stop the submit before Sending is set, so the form stays
                // editable.
                if (Errors.Any())
                {
                    MessageService.ShowErrors(Errors);
                    return;
                }

                // When the chosen method is unavailable, the submission is recorded as Manual,
                // which sends nothing and reports an empty recipient list.
                if (ServiceNotConfigured)
                {
                    NotificationType = CaseStageNotificationType.Manual;
                }

                // The render is triggered right away so the button shows its loading state before
                // the awaited sends.
                Sending = true;
                StateHasChanged();
                var recipients = string.Empty;

                // Each send branch resets Sending and returns on failure, so OnSubmit is raised
                // only after every message went out.
                switch (NotificationType)
                {
                    case CaseStageNotificationType.Email:
                        {
                            var errors = await SendEmail(AlarmNote, Subject, Recipients.Select(x => x.Email));
                            if (errors.Any())
                            {
                                Sending = false;
                                StateHasChanged();
                                MessageService.ShowErrors(errors);
                                return;
                            }
                            else
                            {
                                // Recipients are recorded by display name, although the dropdown
                                // lists them by email.
                                recipients = string.Join(", ", Recipients.Select(x => x.DisplayName));
                            }
                            break;
                        }
                    case CaseStageNotificationType.Teams:
                        {
                            var errors = await SendTeamsMessage(AlarmNote, Subject, RecipientTeamsChannels);
                            if (errors.Any())
                            {
                                Sending = false;
                                StateHasChanged();
                                MessageService.ShowErrors(errors);
                                return;
                            }
                            else
                            {
                                recipients = string.Join(", ", RecipientTeamsChannels.Select(x => x.Name));
                            }
                            break;
                        }
                    // SMS has no sender, so it goes straight on to OnSubmit with no recipients.
                    case CaseStageNotificationType.SMS:
                        break;

                    case CaseStageNotificationType.Manual:
                        break;
                }

                // The notes passed to the parent keep the raw AlarmNote; tokens are not replaced
                // here as they are in the messages that were sent.
                var notes = AppendNote(Subject);
                await OnSubmit.InvokeAsync((Alarm, $"{NotificationType}", notes, recipients, Reviewed));
            }
            catch (Exception ex)
            {
                Sending = false;
                StateHasChanged();
                MessageService.ShowError("Unable to submit notification.", ex);
            }
        }

        /// <summary>
        /// Uses its AlarmNote parameter, not the component's AlarmNote property. Every line is
        /// HTML-encoded into its own div and every blank line becomes a br. For example, "Case: 7",
        /// "", "Amount: 5" gives a div, a br, then a div, followed by a closing br.
        /// </summary>
        private string GenerateNotesAsHtml(string subject, string AlarmNote)
        {
            var note = new StringBuilder();
            // The subject is repeated in the body only when no template is set.
            if (string.IsNullOrWhiteSpace(MessageTemplate) && !string.IsNullOrWhiteSpace(subject))
            {
                note.AppendLine($"<div>{WebUtility.HtmlEncode(subject)}</div>");
                note.AppendLine("<br/>");
                note.AppendLine("<br/>");
            }

            if (!string.IsNullOrEmpty(AlarmNote))
            {
                // Splitting on both Environment.NewLine and "\n" handles text with CRLF endings as
                // well as text with bare LF endings, the latter as typed in a browser text area.
                // The empty strings between consecutive line breaks turn into br lines.
                var lines = AlarmNote.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.None);

                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        note.AppendLine("<br/>");
                    }
                    else
                    {
                        note.AppendLine($"<div>{WebUtility.HtmlEncode(line)}</div>");
                    }
                }
            }

            // Always ends the body with a br, even when the note is empty.
            note.AppendLine("<br/>");

            return note.ToString();
        }

        /// <summary>
        /// Sends a separate email to each address so that [Recipient] can be personalised, and
        /// returns one error string per failed address. It does not stop after a failure, so any
        /// earlier or later addresses still receive mail. An exception ends the loop and returns
        /// only a generic message.
        /// </summary>
        public async Task<List<string>> SendEmail(string content, string subject, IEnumerable<string> userEmails)
        {
            try
            {
                var errors = new List<string>();
                // When the service is not configured, nothing is sent and an empty list is
                // returned, which HandleSubmit treats as success.
                if (!ServiceNotConfigured)
                {
                    var baseUrl = Navigator.BaseUri;
                    foreach(var userEmail in userEmails)
                    {
                        var recipients = new Dictionary<string, string>
                        {
                            { "UserName", UserDisplayName },
                            { "Recipient", ValidUsers.FirstOrDefault(x => x.Email == userEmail)?.DisplayName },
                        };

                        // Fills the tokens a second time, for this recipient. For example, "Dear
                        // [Recipient], amount <Amount>" becomes "Dear Finance team, amount 500".
                        // An address that is not in ValidUsers gives a null name, and the token is
                        // then removed.
                        var emailNote = ParseAlarmNote(content, recipients, DetailColumns);
                        // The HTML body is built with the Subject property, while the email
                        // subject line uses the subject argument.
                        var notesAsHtml = GenerateNotesAsHtml(Subject, emailNote);
                        var emailService = await ValdetorEmailHelper.SendEmail(subject, notesAsHtml, new[] { userEmail });
                        if (!emailService.Success)
                        {
                            errors.Add($"Unable to send email to {userEmail} , AlarmId {Alarm.AlarmId}: {emailService.ErrorMessage} ");
                        }
                    }
                }

                return errors;
            }
            catch (Exception ex)
            {
                var errorMessage = $"Error sending email for AlarmID: {Alarm.AlarmId}";
                MessageService.LogError(errorMessage, ex);
                return new List<string> { errorMessage };
            }
        }

        /// <summary>
        /// Posts the note as HTML to each selected channel's webhook, with [Recipient] set to the
        /// channel name. One error is collected per channel whose send returned false, and an
        /// exception returns a single generic message instead.
        /// </summary>
        public async Task<List<string>> SendTeamsMessage(string content, string subject, TeamsChannelSetting[] recipientTeamsChannels)
        {
            try
            {
                // As with email, an unconfigured service returns an empty error list without
                // posting.
                if (!ServiceNotConfigured)
                {
                    var errors = new List<string>();
                    foreach (var channel in recipientTeamsChannels)
                    {
                        var recipients = new Dictionary<string, string>
                        {
                            { "UserName", UserDisplayName },
                            { "Recipient", channel.Name },
                        };

                        var emailNote = ParseAlarmNote(content, recipients, DetailColumns);
                        var notesAsHtml = GenerateNotesAsHtml(Subject, emailNote);

                        // Each channel gets its own notification client built from that channel's
                        // webhook.
                        var teamsNotification = new TeamsNotification(channel.Webhook);
                        var success = await teamsNotification.SendMessageAsync(notesAsHtml, subject, "#ff0000");
                        if (!success)
                        {
                            errors.Add($"Unable to send team message to channel: {channel.Name}");
                        }
                    }

                    if (errors.Any())
                    {
                        return errors;
                    }
                }

                return new List<string>();
            }
            catch (Exception ex)
            {
                var errorMessage = $"Error sending teams message for AlarmID: {Alarm.AlarmId}";
                MessageService.LogError(errorMessage, ex);
                return new List<string> { errorMessage };
            }
        }

        /// <summary>
        /// Called when the dropdown changes and after the first render. Both the warning and the
        /// flag are cleared first, so switching away from an unavailable method also clears its
        /// warning; any method not listed in the switch stays clear. Only the email check calls a
        /// service; Teams depends on the channels loaded in OnInitialized, and SMS is always marked
        /// as not configured.
        /// </summary>
        private async Task HandleNotificationTypeChanged(CaseStageNotificationType notificationMethod)
        {
            WarningMessage = string.Empty;
            ServiceNotConfigured = false;

            switch (notificationMethod)
            {
                case CaseStageNotificationType.Email:
                    {
                        if (await ValdetorEmailHelper.IsEmailServiceDisabled(TenantId))
                        {
                            WarningMessage = "Email service is disabled.";
                            ServiceNotConfigured = true;
                        }
                        break;
                    }
                case CaseStageNotificationType.Teams:
                    {
                        if (!TeamsChannels.Any())
                        {
                            WarningMessage = "Teams notification is not configured.";
                            ServiceNotConfigured = true;
                        }
                        break;
                    }
                case CaseStageNotificationType.SMS:
                    WarningMessage = "SMS notification is not configured.";
                    ServiceNotConfigured = true;
                    break;
            }

            // The short delay yields once before the re-render, so the update takes effect after
            // the dropdown's own change handling has run.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Builds a lookup from column display name to the alarm's value for that column. It
        /// replaces &lt;DisplayName&gt; tokens first, then [Key] tokens from the recipients map. An
        /// empty note is returned unchanged. Two columns with the same display name make
        /// Dictionary.Add throw.
        /// </summary>
        private string ParseAlarmNote(string alarmNote, Dictionary<string, string> recipients, IEnumerable<SuperColumn> columns)
        {
            if (string.IsNullOrWhiteSpace(alarmNote))
            {
                return alarmNote;
            }

            var tokens = new Dictionary<string, string>();
            foreach (var colum in columns)
            {
                var value = Alarm?.GetColumnValue(colum, CaseView);
                tokens.Add(colum.GetDisplayName(), value);
            }

            // Angle-bracket tokens are replaced before square-bracket ones, so a column value that
            // contains [Recipient] is also filled in by the second pass.
            return ReplaceStrings(ReplaceStrings(alarmNote, '<', '>', tokens), '[', ']', recipients);
        }

        /// <summary>
        /// Replaces every occurrence of start+key+end with the key's value, one key at a time in
        /// dictionary order. A null value removes the token, because string.Replace treats a null
        /// new value as empty. A null map or a blank input returns the input unchanged.
        /// </summary>
        private static string ReplaceStrings(string input, char startDelimiter, char endDelimiter, Dictionary<string, string> tokens)
        {
            if (tokens == null || string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            // Keys are matched exactly as written; for example "<Amount>" does not match "< Amount
            // >" or "<amount>".
            foreach (var token in tokens)
            {
                var value = $"{startDelimiter}{token.Key}{endDelimiter}";
                input = input.Replace(value, token.Value);
            }

            return input;
        }

        /// <summary>
        /// The sequence numbers are fixed constants for each call site so the renderer can diff
        /// frames; the branches use separate numbers for their buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dialog is always shown with its own close button hidden, so closing happens only
            // through Cancel and OnClose.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "45%");
            builder.AddComponentParameter(2, "MinWidth", "350px");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "HideCloseButton", true);
            // The header shows the alarm ID on the left and the stage name on the right.
            builder.AddComponentParameter(5, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(6, "div");
                header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-flex tw-space-x-2 tw-items-center tw-justify-between");
                header.OpenElement(8, "div");
                header.AddContent(9, "Alarm ID - ");
                header.AddContent(10, (object)Alarm.AlarmId);
                header.CloseElement();
                header.OpenElement(11, "div");
                header.AddContent(12, StageName);
                header.CloseElement();
                header.CloseElement();
            }));
            builder.AddComponentParameter(13, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(14, "div");
                body.AddAttribute(15, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-2 tw-overflow-hidden");

                body.OpenComponent<CaseStageDetails>(16);
                body.AddComponentParameter(17, "Alarm", Alarm);
                body.AddComponentParameter(18, "CaseView", CaseView);
                body.AddComponentParameter(19, "Investigation", Investigation);
                body.AddComponentParameter(20, "DetailsColumns", DetailColumns);
                body.CloseComponent();

                // Two callbacks are bound to the dropdown: one stores the new value, the other
                // reruns the availability check for the newly chosen method.
                body.OpenComponent<ValdetorDropdownEnumSingle<CaseStageNotificationType>>(21);
                body.AddComponentParameter(22, "LabelText", "Notification Method");
                body.AddComponentParameter(23, "Items", ValidNotificationTypes);
                // HandleNotificationTypeChanged receives the new value as its argument, so it does
                // not depend on NotificationType already being updated.
                body.AddComponentParameter(24, "OnSelectedItemChanged", EventCallback.Factory.Create<CaseStageNotificationType>(this, HandleNotificationTypeChanged));
                body.AddComponentParameter(25, "SelectedItem", NotificationType);
                body.AddComponentParameter(26, "SelectedItemChanged", EventCallback.Factory.Create<CaseStageNotificationType>(this, value => NotificationType = value));
                body.CloseComponent();

                if (!string.IsNullOrWhiteSpace(WarningMessage))
                {
                    body.OpenElement(27, "div");
                    body.AddAttribute(28, "class", "tw-text-xs tw-font-medium tw-text-warning");
                    body.AddContent(29, WarningMessage);
                    body.CloseElement();
                }

                // The recipient picker appears only for Email; no picker for Teams channels is
                // rendered, so RecipientTeamsChannels keeps its initial value.
                if (NotificationType == CaseStageNotificationType.Email)
                {
                    body.OpenComponent<ValdetorDropdownObjectMulti<UserEmail>>(30);
                    body.AddComponentParameter(31, "LabelText", "Recipient(s)");
                    body.AddComponentParameter(32, "DisplayNameFieldSelector", (Func<UserEmail, string>)(x => x.Email));
                    body.AddComponentParameter(33, "Items", ValidUsers);
                    // Changes to the dropdown's item list are written back to ValidUsers, which
                    // SendEmail later uses to look up display names.
                    body.AddComponentParameter(34, "ItemsChanged", EventCallback.Factory.Create<List<UserEmail>>(this, value => ValidUsers = value));
                    body.AddComponentParameter(35, "SelectedItems", Recipients);
                    body.AddComponentParameter(36, "SelectedItemsChanged", EventCallback.Factory.Create<UserEmail[]>(this, value => Recipients = value));
                    body.CloseComponent();
                }

                body.OpenComponent<ValdetorSimpleInputText>(37);
                body.AddComponentParameter(38, "LabelText", "Subject");
                body.AddComponentParameter(39, "Value", Subject);
                body.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Subject = value));
                body.CloseComponent();

                body.OpenComponent<ValdetorSimpleInputTextArea>(41);
                body.AddComponentParameter(42, "LabelText", "Notes");
                body.AddComponentParameter(43, "Rows", (int?)11);
                body.AddComponentParameter(44, "Value", AlarmNote);
                body.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => AlarmNote = value));
                body.CloseComponent();

                body.CloseElement();
            }));
            builder.AddComponentParameter(46, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(47, "div");
                footer.AddAttribute(48, "class", "tw-w-full tw-flex tw-space-x-2 tw-items-center tw-justify-between");

                footer.OpenComponent<ValdetorSimpleInputCheckbox>(49);
                footer.AddComponentParameter(50, "LabelText", "Set To Reviewed");
                footer.AddComponentParameter(51, "Value", Reviewed);
                footer.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Reviewed = value));
                footer.CloseComponent();

                footer.OpenElement(53, "div");
                footer.AddAttribute(54, "class", "tw-flex-1 tw-flex tw-space-x-2 tw-justify-end");

                footer.OpenComponent<SuperButton>(55);
                footer.AddComponentParameter(56, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(57, "ButtonClassColor", "danger");
                footer.AddComponentParameter(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
                footer.AddComponentParameter(59, "ChildContent", (RenderFragment)(content => content.AddContent(60, "Cancel")));
                footer.CloseComponent();

                // Only the label differs, "Submit" or "Send"; both buttons call HandleSubmit,
                // which picks Manual when ServiceNotConfigured is true.
                if (ServiceNotConfigured)
                {
                    footer.OpenComponent<SuperButton>(61);
                    footer.AddComponentParameter(62, "Loading", Sending);
                    footer.AddComponentParameter(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
                    footer.AddComponentParameter(64, "ChildContent", (RenderFragment)(content => content.AddContent(65, "Submit")));
                    footer.CloseComponent();
                }
                else
                {
                    footer.OpenComponent<SuperButton>(66);
                    footer.AddComponentParameter(67, "Loading", Sending);
                    footer.AddComponentParameter(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
                    footer.AddComponentParameter(69, "ChildContent", (RenderFragment)(content => content.AddContent(70, "Send")));
                    footer.CloseComponent();
                }

                footer.CloseElement();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
