/*
 * Result of a copilot call; only this assembly can set its properties, which start false or null.
 */
namespace valdetor.Engine.StudioApi.Models.Copilot
{
    public class CopilotResponse
    {
        public bool Success { get; internal set; } = false;

        public string ResponseMessage { get; internal set; } = null;

        public bool TimedOut { get; internal set; } = false;

        public string ErrorMessage { get; internal set; } = null;

        public string RunId { get; internal set; } = null;

        /// <summary>
        /// Returns this so setting the error and returning fit one expression.
        /// </summary>
        public CopilotResponse SetErrorMessage(string errorMessage)
        {
            this.ErrorMessage = errorMessage;
            return this;
        }
    }
}
