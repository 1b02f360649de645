using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A report an AI investigation produced.</summary>
public class TblAiReport
{
    public Guid AiReportId { get; set; }

    public Guid AiInvestigationId { get; set; }

    public string Name { get; set; }

    public string HtmlPath { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    /// <summary>The agent artifact holding the report's content, when it has one.</summary>
    public Guid? ArtifactId { get; set; }

    public virtual TblAiInvestigation AiInvestigation { get; set; }

    public virtual TblAgentArtifact Artifact { get; set; }
}
