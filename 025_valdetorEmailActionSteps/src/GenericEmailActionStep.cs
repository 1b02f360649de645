/*
 * Sends one configured email as a workflow action step. Execute reads run-time parameters from
 * JSON, checks the tenant, the base URL and whether the tenant's email service is disabled,
 * resolves recipients from the selected user ids, then sends Subject and Body with any
 * attachments. Problems are recorded on the returned result as errors and log rows rather than
 * thrown. LoadSettings and SaveSettings move the stored configuration to and from JSON.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Email.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using Newtonsoft.Json;

namespace valdetor.Email.ActionSteps
{
    public class GenericEmailActionStep : ActionStepBase, IActionStepEmail
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<Guid> EmailUserIds { get; set; }
        public List<EmailAttachment> EmailAttachments { get; set; }

        /// <summary>
        /// Set only after all parameter checks in Execute pass, so a failed run keeps the previous
        /// value. Because its getter is public, SaveSettings writes it out too.
        /// </summary>
        public string BaseUrl { get; private set; } = string.Empty;

        /// <summary>
        /// Every early return below hands back stepResult without calling ExecuteFinished; only the
        /// paths that reach the send attempt call it.
        /// </summary>
        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);

            // A blank string is rejected here because deserializing an empty or null string would
            // throw instead of returning null.
            if (string.IsNullOrWhiteSpace(parameterJson))
            {
                var tenantArgumentNullException =
                    new ArgumentNullException(
                        "A valid tenant is required to execute action step: DataGridEmailActionStep");
                // Each validation failure logs the exception as an Error row and adds its message
                // as a step error.
                stepResult.Logger.LogRowList.Add(new LogRow{ Ex = tenantArgumentNullException, LogType = LogTypeEnum.Error });
                stepResult.AddError(tenantArgumentNullException.InnerException?.Message ??
                                    tenantArgumentNullException.Message);

                return stepResult;
            }

            // Without options, System.Text.Json matches property names case-sensitively, so the
            // JSON must use the exact casing of ExecutionParameters. The literal null yields null,
            // which is caught next.
            var parameters = System.Text.Json.JsonSerializer
                .Deserialize<ExecutionParameters>(
                    parameterJson);

            if (parameters == null)
            {
                var parametersArgumentNullException =
                    new ArgumentNullException(
                        "ExecutionParameters is null: DataGridEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow{ Ex = parametersArgumentNullException, LogType = LogTypeEnum.Error });
                stepResult.AddError(parametersArgumentNullException.InnerException?.Message ??
                                    parametersArgumentNullException.Message);

                return stepResult;
            }

            var tenantInfo = parameters.TenantInfo;

            if (tenantInfo == null)
            {
                var tenantArgumentNullException =
                    new ArgumentNullException(
                        "A tenant cannot be null to execute action step: DataGridEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow{ Ex = tenantArgumentNullException, LogType = LogTypeEnum.Error });
                stepResult.AddError(tenantArgumentNullException.InnerException?.Message ??
                                    tenantArgumentNullException.Message);

                return stepResult;
            }

            if (string.IsNullOrWhiteSpace(parameters.BaseUrl))
            {
                var tenantArgumentNullException =
                    new ArgumentNullException(
                        "BaseUrl cannot be null to execute action step: DataGridEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow{ Ex = tenantArgumentNullException, LogType = LogTypeEnum.Error });
                stepResult.AddError(tenantArgumentNullException.InnerException?.Message ??
                                    tenantArgumentNullException.Message);

                return stepResult;
            }

            BaseUrl = parameters.BaseUrl;

            // A disabled service is logged only as a Warning row but still added as an error, so
            // the step counts as failed.
            if (await ValdetorEmailHelper.IsEmailServiceDisabled(tenantInfo.Id))
            {
                stepResult.Logger.LogRowList.Add(new
                    LogRow{ Message = "Email service is disabled.", LogType = LogTypeEnum.Warning });
                stepResult.AddError("Email service is disabled.");
                return stepResult;
            }

            var ci = valdetor.Helpers.CultureInfoHelper
                .GetFromCurrencyCode(
                    tenantInfo.BaseCurrencyCode);

            // A null EmailUserIds or user list gives an empty recipient list; the send is still
            // attempted.
            var emailList = IActionStepEmail
                .GetEmailsFromUserIds(
                    valdetorActionData.UserList,
                    EmailUserIds
                );

            // With no body nothing is sent, and a new result with no errors is returned in place
            // of stepResult.
            if (string.IsNullOrWhiteSpace(Body))
            {
                return new ActionStepExecuteResult(this) { ActionStep = this };
            }

            try
            {
                IEmailResponse emailResponse = await ValdetorEmailHelper
                    .SendEmail(
                        Subject,
                        Body,
                        emailList,
                        EmailAttachments,
                        tenantInfo.Id
                    );

                // On failure both ErrorMessage and, when not blank, the exception message can be
                // added, with the inner exception's message preferred.
                if (!emailResponse.Success)
                {
                    stepResult.AddError(emailResponse.ErrorMessage);

                    var exceptionMsgToUse = emailResponse?.Exception?.InnerException?.Message ??
                        emailResponse?.Exception?.Message;

                    if (!string.IsNullOrWhiteSpace(exceptionMsgToUse))
                    {
                        stepResult.AddError(exceptionMsgToUse);
                    }
                }
                else
                {
                    stepResult.Logger.LogRowList.Add(new LogRow{ Message = "Email Sent" });
                }
            }
            catch (Exception ex)
            {
                // Any exception from SendEmail is caught so that Execute still returns a result.
                stepResult.Logger.LogRowList.Add(new LogRow{ Ex = ex, LogType = LogTypeEnum.Error });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            }

            stepResult.ExecuteFinished();
            return stepResult;
        }

        /// <summary>
        /// Deserializes the whole JSON as this type with Newtonsoft.Json and copies six settings.
        /// The JSON literal null leaves everything unchanged. EmailAttachments and BaseUrl are not
        /// copied, so they keep their current values.
        /// </summary>
        public override void LoadSettings(
            string jsonText)
        {
            var model = JsonConvert
                .DeserializeObject<GenericEmailActionStep>(
                    jsonText
                );

            if (model != null)
            {
                Subject = model.Subject;
                Body = model.Body;
                EmailUserIds = model.EmailUserIds;
                Title = model.Title;
                SubTitle = model.SubTitle;
                Description = model.Description;
            }
        }

        /// <summary>
        /// Writes every public readable property, including EmailAttachments and BaseUrl, which
        /// LoadSettings does not read back.
        /// </summary>
        public override string SaveSettings()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string GetActionStepTypeName()
        {
            return "GenericEmailActionStep";
        }

        public override Type GetActionStepType()
        {
            return typeof(GenericEmailActionStep);
        }
    }
}
