/*
 * Event payload with a publish id, Guid.Empty by default, and a filter list, null by default.
 */
using System;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.Shared.Events;

public class ShowSuperFilterNotebookDialogUpdateEvent
{
    public Guid PublishId { get; set; } = Guid.Empty;

    public SuperFilterList FilterList { get; set; } = null;
}
