using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One BPMN diagram produced by an investigation, synced from the agent's bpmn output log. Mirrors
/// what SalesAIAgents wrote locally (bpmn_output_logger.py) so the UI can show it after the
/// SalesAIAgents daemon is gone. Rows are written/updated by the daemon's sync step via the
/// internal bpmn-ai-investigations endpoints (single-writer per investigation).
/// </summary>
public partial class TblBpmnAiInvestigationOutput
{
    public Guid OutputId { get; set; }

    public Guid BpmnAiInvestigationId { get; set; }

    /// <summary>
    /// Required: an output row only exists once a diagram has been produced.
    /// </summary>
    public Guid BpmnDiagramId { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Nullable, so an output need not trace back to an agent artifact.
    /// </summary>
    public Guid? SourceArtifactId { get; set; }

    public virtual TblBpmnAiInvestigation BpmnAiInvestigation { get; set; } = null!;
}
