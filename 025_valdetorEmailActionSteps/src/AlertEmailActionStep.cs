/*
 * Sends an alert email as one step of an action run. Execute reads the tenant and base URL from
 * the parameter JSON, stops with an error if the tenant's email service is disabled, then calls
 * GenerateEmailContent. That method builds alert HTML from the action data's notebook list and
 * records in NoAlertsTriggered whether any alert fired. That flag and SendIfNoAlertsTriggered then
 * decide whether to skip, send a plain notice, or send the alert HTML to the addresses resolved
 * from EmailUserIds. LoadSettings and SaveSettings move the configured fields to and from
 * Newtonsoft JSON.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.Email;
using valdetor.Email.Alert.Dto;
using valdetor.Email.Alert.Helpers;
using valdetor.Email.Models;
using valdetor.Email.TemplateGenerator;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Blocks;
using valdetor.Studio.Helpers;
using valdetor.Studio.Types;
using Newtonsoft.Json;
using System.Text.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace valdetor.Email.ActionSteps
{
    public class AlertEmailActionStep : ActionStepBase, IActionStepEmail
    {
        /// <summary>
        /// Passed to AlertsGenerator.CreateAlertBody together with the notebook list; defaults to 1
        /// when no setting supplies it.
        /// </summary>
        public int ImportanceScore { get; set; } = 1;

        /// <summary>
        /// A public field rather than a property, but Newtonsoft still writes and reads it, so
        /// SaveSettings and LoadSettings both carry it.
        /// </summary>
        public bool SendIfNoAlertsTriggered = false;

        /// <summary>
        /// Copied from the execution parameters on each run and used by both the alert generator
        /// and the email template, so it must be set before GenerateEmailContent runs.
        /// </summary>
        public string BaseUrl { get; private set; } = string.Empty;

        public string Title { get; set; }

        public string SubTitle { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// Holds the configured body text until a run. GenerateEmailContent then reads it as the
        /// template's body text and overwrites it with the generated HTML, or Execute replaces it
        /// with the no-alerts notice.
        /// </summary>
        public string Body { get; set; }

        public List<Guid> EmailUserIds { get; set; }

        public List<EmailAttachment> EmailAttachments { get; set; }

        /// <summary>
        /// Recomputed by GenerateEmailContent on every run; Execute reads it right after that call.
        /// </summary>
        public bool NoAlertsTriggered { get; private set; } = false;

        /// <summary>
        /// Failed validation and a disabled email service return early with an error on the result,
        /// and send failures are caught and recorded. Exceptions from deserializing the parameters
        /// or from GenerateEmailContent fall outside the try block and propagate to the caller.
        /// </summary>
        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);

            if (string.IsNullOrWhiteSpace(parameterJson))
            {
                // The single-string ArgumentNullException constructor takes the text as the
                // parameter name, so Message is the framework's null-value text with this name
                // appended. InnerException is null, so AddError receives that Message.
                var nullException = new ArgumentNullException("A valid tenant is required to execute action step: DataGridEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow { LogType = LogTypeEnum.Error, Ex = nullException });
                stepResult.AddError(nullException.InnerException?.Message ?? nullException.Message);
                return stepResult;
            }

            // Returns null for the JSON literal null, which the next check catches; malformed JSON
            // throws JsonException, which is not caught here.
            var executionParameters = JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);

            if (executionParameters == null)
            {
                var nullException = new ArgumentNullException("ExecutionParameters is null: DataGridEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow { LogType = LogTypeEnum.Error, Ex = nullException });
                stepResult.AddError(nullException.InnerException?.Message ?? nullException.Message);
                return stepResult;
            }

            var tenantInfo = executionParameters.TenantInfo;

            if (tenantInfo == null)
            {
                var nullException = new ArgumentNullException("A tenant cannot be null to execute action step: DataGridEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow { LogType = LogTypeEnum.Error, Ex = nullException });
                stepResult.AddError(nullException.InnerException?.Message ?? nullException.Message);
                return stepResult;
            }

            if (string.IsNullOrWhiteSpace(value: executionParameters.BaseUrl))
            {
                var nullException = new ArgumentNullException("BaseUrl cannot be null to execute action step: DataGridEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow { LogType = LogTypeEnum.Error, Ex = nullException });
                stepResult.AddError(nullException.InnerException?.Message ?? nullException.Message);
                return stepResult;
            }

            BaseUrl = executionParameters.BaseUrl;

            // Checked per tenant before any content is generated, so a disabled service skips
            // alert generation entirely.
            var isEmailServiceDisabled = await ValdetorEmailHelper.IsEmailServiceDisabled(tenantInfo.Id);
            if (isEmailServiceDisabled)
            {
                stepResult.Logger.LogRowList.Add(new LogRow { LogType = LogTypeEnum.Warning, Message = "Email service is disabled." });
                stepResult.AddError("Email service is disabled.");
                return stepResult;
            }

            GenerateEmailContent(valdetorActionData, Title, SubTitle, Subject, Body, ImportanceScore, tenantInfo);

            // Example: alerts were returned but the item list is empty, and
            // SendIfNoAlertsTriggered is true. The generated HTML is discarded and this plain
            // sentence is sent instead.
            if (SendIfNoAlertsTriggered && NoAlertsTriggered) Body = "No alerts has been triggered";

            // With no alerts and the option off, the step finishes without an error and sends
            // nothing.
            if (NoAlertsTriggered && !SendIfNoAlertsTriggered)
            {
                stepResult.Logger.LogRowList.Add(new LogRow { LogType = LogTypeEnum.Information, Message = "No emails sent because no alerts has been triggered" });
                stepResult.ExecuteFinished();
                return stepResult;
            }

            var emails = IActionStepEmail.GetEmailsFromUserIds(valdetorActionData.UserList, EmailUserIds);

            try
            {
                // A null Body is sent as empty content.
                var response = await ValdetorEmailHelper.SendEmail(subject: Subject, content: Body ?? "", emails: emails, attachments: EmailAttachments, tenantId: tenantInfo.Id, EmailType.General);

                if (!response.Success)
                {
                    stepResult.AddError(response.ErrorMessage);

                    // Adds the exception's inner message, or its own message if there is no inner
                    // one, as a second error after the response's ErrorMessage.
                    var responseErrorMessage = response?.Exception?.InnerException?.Message ?? response?.Exception?.Message;

                    if (!string.IsNullOrWhiteSpace(responseErrorMessage))
                        stepResult.AddError(responseErrorMessage);
                }
                else
                {
                    stepResult.Logger.LogRowList.Add(new LogRow { Message = "Email Sent" });
                }
            }
            catch (Exception ex)
            {
                stepResult.Logger.LogRowList.Add(new LogRow { LogType = LogTypeEnum.Error, Ex = ex });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            }

            // Reached after both successful and failed sends; send failures are reported through
            // AddError rather than thrown.
            stepResult.ExecuteFinished();
            return stepResult;
        }

        /// <summary>
        /// Fills Body with the generated alert HTML and sets NoAlertsTriggered when the alert data
        /// is null, has no item list, or the list is empty. Null alert data leaves Body as it is.
        /// </summary>
        private void GenerateEmailContent(ValdetorActionData valdetorActiontData, string title, string subtitle, string subject, string emailBodyText, int importanceScore, TenantInfo tenantInfo)
        {
            ArgumentNullException.ThrowIfNull(valdetorActiontData.NotebookList);

            // Execute has already rejected a null tenantInfo, so its Id and Name can be read here.
            var alerts = AlertsGenerator.CreateAlertBody(valdetorActiontData.NotebookList, importanceScore, baseUrl: BaseUrl, tenantInfo.Id, tenantInfo.Name);

            // NoAlertsTriggered is set on every run, so a run that finds alerts after one that
            // found none sends them.
            if (alerts == null)
                NoAlertsTriggered = true;
            else if (alerts.Data?.AlertItems == null)
                NoAlertsTriggered = true;
            else if (!alerts.Data.AlertItems.Any())
                NoAlertsTriggered = true;
            else
                NoAlertsTriggered = false;

            Dictionary<string, string> applicationColors = null;

            // Colors are loaded only for a non-empty tenant Id; otherwise the template generator
            // gets null colors.
            if (tenantInfo != null && tenantInfo.Id != Guid.Empty)
            {
                var database = new ValdetorDatabase();
                applicationColors = TenantSettingsHelper.LoadApplicationColorsSetting(tenantId: tenantInfo.Id);
            }

            ArgumentNullException.ThrowIfNull(tenantInfo);

            var templateGenerator = new EmailTemplateGenerator(baseUrl: BaseUrl, isValdetorSass: CyraNexStaticInfo.IsValdetorSass, productVersion: CyraNexStaticInfo.ProductVersion, tenantInfo.DisplayName, colors: applicationColors);

            // A null result from CreateAlertBody means no alert fired. NoAlertsTriggered is set
            // above, so there is no alert email to generate and Execute either returns early or
            // sends the no-alerts notice.
            if (alerts == null)
                return;

            var emailResult = templateGenerator.GenerateAlertsEmail(model: alerts, title: title, subtitle: subtitle, subject: subject, bodyText: emailBodyText);

            // Any generator error aborts the step. The error list is serialized into the exception
            // text, and because Execute calls this method outside its try block, the exception
            // leaves Execute.
            if (emailResult.Errors != null && emailResult.Errors.Any())
            {
                var errorJson = JsonSerializer.Serialize(emailResult.Errors, options: null);
                throw new InvalidOperationException("Couldn't generate an alert email. Errors: " + errorJson);
            }

            // Only reached when alerts is non-null, including an empty item list, so Execute may
            // still overwrite this with the no-alerts notice.
            Body = emailResult.Html;
        }

        public override void LoadSettings(string jsonText)
        {
            // Copies only the configured fields. BaseUrl and NoAlertsTriggered are run-time state
            // set by Execute, and EmailAttachments is not copied. A null result, as from the text
            // null, leaves every setting unchanged.
            var deserialized = JsonConvert.DeserializeObject<AlertEmailActionStep>(jsonText);
            if (deserialized != null)
            {
                Subject = deserialized.Subject;
                Body = deserialized.Body;
                EmailUserIds = deserialized.EmailUserIds;
                Title = deserialized.Title;
                SubTitle = deserialized.SubTitle;
                Description = deserialized.Description;
                SendIfNoAlertsTriggered = deserialized.SendIfNoAlertsTriggered;
                ImportanceScore = deserialized.ImportanceScore;
            }
        }

        public override string SaveSettings()
        {
            // Serializes the whole instance, so run-time values such as BaseUrl, NoAlertsTriggered
            // and EmailAttachments are written too, even though LoadSettings ignores them.
            return JsonConvert.SerializeObject(this);
        }

        public override string GetActionStepTypeName()
        {
            return "AlertEmailActionStep";
        }

        public override Type GetActionStepType()
        {
            return typeof(AlertEmailActionStep);
        }
    }
}
