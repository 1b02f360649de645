/*
 * Result of loading a project-type configuration: the event logs, the project, and a success flag
 * with an error message. Success starts false, so a caller has to set it explicitly. SetError
 * clears it, stores the message and returns the same instance so it can be returned directly.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;

namespace valdetor.Engine.ConfigurationLanguage
{
    /// <summary>
    /// Returned from a call to load an MclConfiguration of type Project.
    /// </summary>
    public class ValdetorProjectResult
    {
        public SuperLog[] EventLogs { get; set; }
        public ValdetorProject? Project { get; set; } = null;

        public bool Success { get; set; } = false;
        public string ErrorMessage { get; internal set; }

        /// <summary>
        /// Returns this instance rather than a copy, so a loader can write return
        /// result.SetError(message) in one step.
        /// </summary>
        public ValdetorProjectResult SetError(string errorMessage)
        {
            Success = false;
            ErrorMessage = errorMessage;
            return this;
        }
    }
}
