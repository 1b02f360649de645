/*
 * Records a dataset, a history time and the optional user who created the entry.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblDatasetHistory
{
    public Guid DatasetId { get; set; }

    public DateTime HistoryDateTime { get; set; }

    public Guid? CreatedBy { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }
}
