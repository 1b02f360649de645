using valdetor.Api.Dto;
using valdetor.Engine.Blocks;

namespace valdetor.Api.Client.Models;

/// <summary>
/// What ChatBotClient made of a prompt: the block (when one was built), the status, the error text
/// and the id of the prompt row that tracks the request.
/// </summary>
public class BlockReturn
{
    public BaseBlock? Block { get; set; }

    public ChatBotReturnStatus Status { get; set; }

    public string? ErrorMessage { get; set; }

    public int? ChatPromptId { get; set; }
}
