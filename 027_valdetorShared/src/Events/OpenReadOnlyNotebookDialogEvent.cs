using System;
using System.Collections.Generic;
using valdetor.Engine.Blocks;
using valdetor.Shared.Models;

namespace valdetor.Shared.Events;

/// <summary>
/// Event used to open the OpenReadOnlyNotebookDialog which will open a notebook in read only mode
/// </summary>
public class OpenReadOnlyNotebookDialogEvent
{
    /// <summary>
    /// Notebook shown by the dialog; ReadOnly and Visible below are fixed to true and cannot be
    /// changed by a publisher.
    /// </summary>
    public ValdetorNotebook Notebook { get; set; }

    /// <summary>
    /// Always true: this event only ever opens notebooks in read only mode.
    /// </summary>
    public bool ReadOnly { get; private set; } = true;

    /// <summary>
    /// Always true, so publishing this event opens the dialog and never closes it.
    /// </summary>
    public bool Visible { get; private set; } = true;

    /// <summary>
    /// Optional: If set, the notebook will scroll to the block 
    /// when a single notebook is present.
    /// </summary>
    public Guid? BlockId { get; set; } = null;

    /// <summary>
    /// Special case where we have an entity that we want to support once the notebook is loaded. 
    /// </summary>
    public List<(EntityTypeEnum, Guid)> EntityLinks { get; set; }

    /// <summary>
    /// Specifies where this dialog was opened from so it can return to the right spot when closed,
    /// </summary>
    public string NavigateFromTitle { get; set; }

    /// <summary>
    /// An optional list of notebooks used to scroll from one notebook to the next.
    /// </summary>
    public List<BlockRelatedNotebook> Notebooks { get; set; }

    /// <summary>
    /// Used only when the list of notebooks has been set to scroll to a specific notebook
    /// </summary>
    public int Page { get; set; }
}
