using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto
{
    /// <summary>
    /// List of status responses for ASPEN Copilot results
    /// </summary>
    public enum ChatBotReturnStatus
    {
        /// <summary>
        /// Indicates the underlying path has an internal failure
        /// </summary>
        [Display(Name = "We ran into a snag, please try again later")]
        Error = 1,

        /// <summary>
        /// The copilot has returned an unknown action means it has no clue what the user is asking
        /// </summary>
        [Display(Name = "I'm having trouble understanding your request. Could you please rephrase or provide more details?")]
        DontUnderstand = 2,

        /// <summary>
        /// The response has been generated successfully
        /// </summary>
        Success = 3,

        /// <summary>
        /// User has identified some specific data to present but the system could not find 
        /// enough information to generate the entity
        /// </summary>        
        [Display(Name = "I'm having trouble understanding your request. Please rephrase or provide more details?")]
        EntityCouldntGenerate = 4,

        /// <summary>
        /// Indicates internal error on valdetor side
        /// </summary>
        [Display(Name = "We ran into a system snag, please try again later")]
        InternalValdetorError = 5,

        /// <summary>
        /// Indicates that external API call failed
        /// </summary>
        [Display(Name = "We ran into a small snag, please try again later")]
        ExternalApiError = 6,

        /// <summary>
        /// The call to the copilot failed or returned no content
        /// </summary>
        [Display(Name = "We ran into a snag, please try again later")]
        Failed = 7,

        /// <summary>
        /// A block was returned but did not pass validation against the data
        /// </summary>
        [Display(Name = "I couldn't build a valid answer for this data. Could you please rephrase or provide more details?")]
        ValidationFailed = 8
    }
}
