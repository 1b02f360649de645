using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One chosen input for an investigation — either a supporting-file entity (passed to the agent as
/// context) or a BPMN diagram (the one to update). Exactly one of SupportingFileId / BpmnDiagramId
/// is set, determined by InputType.
/// </summary>
public partial class TblBpmnAiInvestigationInput
{
    public Guid InputId { get; set; }

    public Guid BpmnAiInvestigationId { get; set; }

    /// <summary>
    /// The value here decides which of the two id columns below is filled.
    /// </summary>
    public string InputType { get; set; } = null!;

    public Guid? SupportingFileId { get; set; }

    public Guid? BpmnDiagramId { get; set; }

    public DateTime DateCreated { get; set; }

    public virtual TblBpmnAiInvestigation BpmnAiInvestigation { get; set; } = null!;
}
