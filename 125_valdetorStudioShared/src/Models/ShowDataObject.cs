using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Studio.Shared.Models
{
    /// <summary>
    /// Mutable record holding the settings for one data dialog: header text, case view, notebook,
    /// visibility and the investigation, dataset and user ids.
    /// </summary>
    public record ShowDataObject
    {
        public ShowDataObject()
        {
            // Each instance gets a new DialogId here, and the private setter keeps outside code
            // from changing it.
            DialogId = Guid.NewGuid();
        }
      
        public Guid DialogId { get; private set; }

        public string? HeaderContent { get; set; } = null;

        public bool ShowActivities { get; set; } = false;

        public SuperCaseView? CaseView { get; set; } = null;

        public bool Visible { get; set; } = false;

        public Guid InvestigationId { get; set; } = Guid.Empty;

        public Guid DatasetId { get; set; } = Guid.Empty;

        public Guid UserId { get; set; } = Guid.Empty;

        public ValdetorNotebook? Notebook { get; set; } = null;
    }
}
