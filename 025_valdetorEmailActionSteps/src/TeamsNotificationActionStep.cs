/*
 * Posts a text message with a configured title to a Microsoft Teams webhook. Execute applies the
 * same parameter and tenant checks as the data grid step. It then sends Content, or an empty
 * string when Content is null, with a fixed red theme color. Send failures and exceptions inside
 * the send are recorded on the step result, and LoadSettings and SaveSettings carry Title, Content
 * and WebHook through JSON.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Helpers;
using valdetor.Teams;

namespace valdetor.Email.ActionSteps
{
    public class TeamsNotificationActionStep : ActionStepBase
    {
        /// <summary>
        /// Title and Content make up the message, and WebHook is where it is posted.
        /// </summary>
        public string Title { get; set; }

        public string WebHook { get; set; }

        public string Content { get; set; }

        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData,
            string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);

            // As in the data grid step, the single string becomes the exception's parameter name,
            // and these early returns skip ExecuteFinished.
            if (string.IsNullOrWhiteSpace(parameterJson))
            {
                var ex = new ArgumentNullException(
                    "A valid tenant is required to execute action step: TeamsNotificationActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error,
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
                return stepResult;
            }

            // Malformed JSON throws from this call outside the try block, so it reaches the
            // caller.
            var param = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);
            if (param == null)
            {
                var ex = new ArgumentNullException(
                    $"{nameof(ExecutionParameters)} is null: TeamsNotificationActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error,
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
                return stepResult;
            }

            var tenant = param.TenantInfo;
            if (tenant == null)
            {
                var ex = new ArgumentNullException(
                    "A tenant cannot be null to execute action step: TeamsNotificationActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error,
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
                return stepResult;
            }


            var tenantCulture = CultureInfoHelper.GetFromCurrencyCode(tenant.BaseCurrencyCode);


            try
            {
                // Only a null webhook fails here, while a blank one is passed on to
                // TeamsNotification; the exception is handled by the catch below.
                ArgumentNullException.ThrowIfNull(WebHook, nameof(WebHook));
                var notification = new TeamsNotification(WebHook);
                // #ff0000 is red; a false result is recorded as an error rather than thrown.
                if (!await notification.SendMessageAsync(Content ?? "", Title, "#ff0000"))
                {
                    stepResult.AddError("Error sending temas notification.");
                }
                else
                {
                    stepResult.Logger.LogRowList.Add(new LogRow()
                    {
                        Message = "Notification Sent"
                    });
                }
            }
            catch (Exception ex)
            {
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            }

            stepResult.ExecuteFinished();
            return stepResult;
        }

        public override Type GetActionStepType()
        {
            return typeof(TeamsNotificationActionStep);
        }


        public override string GetActionStepTypeName()
        {
            return "TeamsNotificationActionStep";
        }

        /// <summary>
        /// Copies Title, Content and WebHook; a null result leaves the current values unchanged.
        /// </summary>
        public override void LoadSettings(string jsonText)
        {
            var step = JsonConvert.DeserializeObject<TeamsNotificationActionStep>(jsonText);

            if (step != null)
            {
                Title = step.Title;
                Content = step.Content;
                WebHook = step.WebHook;
            }
        }

        public override string SaveSettings()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
