using System;

namespace valdetor.BpmnStudio.Services
{
    /// <summary>One open diagram in the BPMN editor's tab strip.</summary>
    public class BpmnTab
    {
        public Guid TabId { get; } = Guid.NewGuid();

        public Guid DiagramId { get; init; }

        public string Name { get; set; } = string.Empty;

        public int RevisionNumber { get; set; }

        public string LifecycleState { get; set; } = string.Empty;

        /// <summary>True while the editor holds changes not yet saved as a revision.</summary>
        public bool IsDirty { get; set; }
    }
}
