/*
 * Logs one queued pipeline run under an integer id. It keeps the pipeline, machine, result, run
 * seconds, error and output text, and an execution id.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblDatasetPipelineQueue
{
    public int DatasetPipelineQueueId { get; set; }

    public Guid DatasetPipelineId { get; set; }

    public DateTime CreatedDate { get; set; }

    public Guid? CreatedBy { get; set; }

    public string RunResult { get; set; }

    public string MachineName { get; set; }

    public int? RunSeconds { get; set; }

    public string ErrorText { get; set; }

    public string OutputText { get; set; }

    public Guid ExecutionId { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }
}
