/*
 * Records one notebook run inside a project, with optional links to a notebook, dataset,
 * investigation and template. It also keeps the run's output text, a status byte, and run and
 * error counters.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblCopilotNotebookRun
{
    public Guid CopilotNotebookRunId { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid ProjectId { get; set; }

    public Guid? NotebookId { get; set; }

    public Guid? DatasetId { get; set; }

    public Guid? InvestigationId { get; set; }

    public Guid? NotebookTemplateId { get; set; }

    public string OutputText { get; set; }

    public byte StatusIndicator { get; set; }

    public int ErrorCounter { get; set; }

    public int RunCounter { get; set; }

    public virtual TblProject Project { get; set; }
}
