/*
 * Carries one agent chat message; validation requires text of 1 to 32000 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto.AgentSessions
{
    public class AgentMessageRequest
    {
        [Required]
        [StringLength(32000, MinimumLength = 1)]
        public string Text { get; set; } = string.Empty;
    }
}
