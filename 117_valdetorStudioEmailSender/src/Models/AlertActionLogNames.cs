/*
 * Names the Action values stored in alert action-log rows; EmailHelper and LogHelper write the
 * same texts, such as "EmailSent" and "Warning", as literal strings.
 */
namespace valdetor.Studio.EmailSender.Models
{
    public class AlertActionLogNames
    {
        public const string JobStarted = "JobStarted";
        public const string JobFinished = "JobFinished";
        public const string EmailSent = "EmailSent";
        public const string Error = "Error";
        public const string Warning = "Warning";
        public const string StartExecution = "StartExecution";
        public const string FinishExecution = "FinishExecution";
        public const string EmailSentWithError = "EmailSentWithError";
    }
}
