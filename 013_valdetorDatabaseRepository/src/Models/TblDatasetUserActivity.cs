/*
 * Stores one activity event on a case in a dataset: activity name, time, resource, and event
 * attributes as a JSON string, with project and creator.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblDatasetUserActivity
{
    public Guid DatasetUserActivityId { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid ProjectId { get; set; }

    public Guid DatasetId { get; set; }

    public string CaseId { get; set; }

    public string ActivityName { get; set; }

    public DateTime ActivityTime { get; set; }

    public string Resource { get; set; }

    public string EventAttributeJson { get; set; }

    public virtual TblDataset Dataset { get; set; }
}
