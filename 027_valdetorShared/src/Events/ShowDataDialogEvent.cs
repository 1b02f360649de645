using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Shared.Events;

public class ShowDataDialogEvent
{
    /// <summary>
    /// Visible is fixed to true, so this event only opens the data dialog.
    /// </summary>
    public SuperCaseView CaseView { get; set; } = null;

    /// <summary>
    /// False by default, so activities stay hidden unless the publisher asks for them.
    /// </summary>
    public bool ShowActivities { get; set; } = false;

    public bool Visible { get; private set; } = true;

    /// <summary>
    /// Used with a notebook to rename the results
    /// </summary>
    public string Title { get; set; } = null;

    /// <summary>
    /// Both ids are optional and null by default.
    /// </summary>
    public Guid? InvestigationId { get; set; } = null;

    public Guid? NotebookId { get; set; } = null;
}
