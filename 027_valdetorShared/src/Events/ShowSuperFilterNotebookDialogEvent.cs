using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Shared.Events;

public class ShowSuperFilterNotebookDialogEvent
{
    /// <summary>
    /// Both inputs are null by default; PublishId is Guid.Empty until a publisher sets it.
    /// </summary>
    public SuperFilterList FilterList { get; set; } = null;

    public SuperCaseView CaseView { get; set; } = null;

    /// <summary>
    /// The PublishId is used to manage the calculation when we are adding a new filer to the notebook
    /// </summary>
    public Guid PublishId { get; set; } = Guid.Empty;
}
