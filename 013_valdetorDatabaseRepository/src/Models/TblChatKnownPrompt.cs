/*
 * Stores a known prompt with its completion, operator name and block type, plus a creation time
 * and an optional modification time.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblChatKnownPrompt
{
    public int Id { get; set; }

    public string Prompt { get; set; } = null!;

    public string Completion { get; set; } = null!;

    public string OperatorName { get; set; } = null!;

    public string BlockType { get; set; } = null!;

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }
}
