using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A supporting file given to an AI investigation as input.</summary>
public class TblAiInvestigationInput
{
    public Guid InputId { get; set; }

    public Guid AiInvestigationId { get; set; }

    public string InputType { get; set; }

    public Guid? SupportingFileId { get; set; }

    public Guid? DatasetId { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>Content hash of the input when last read, and when; null until first synced.</summary>
    public string? LastSeenHash { get; set; }

    public DateTime? LastSyncedAt { get; set; }

    public virtual TblAiInvestigation AiInvestigation { get; set; }
}
