namespace valdetor.Studio.CoPilot.Services
{
    /// <summary>
    /// Indicates which service mode is being used for LLM calls.
    /// </summary>
    public enum LlmServiceMode
    {
        /// <summary>
        /// Using valdetor hosted AI service (cloud models).
        /// Available to users with CoPilot license.
        /// </summary>
        ValdetorCloud,

        /// <summary>
        /// Using local BYOM endpoint.
        /// Available to all users, no license required.
        /// </summary>
        LocalByom
    }
}
