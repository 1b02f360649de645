/*
 * Points at one dataset with an optional history time and an optional day offset, plus creation
 * audit fields.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblDatasetSelector
{
    public Guid DatasetSelectorId { get; set; }

    public Guid DatasetId { get; set; }

    public DateTime? HistoryDatetime { get; set; }

    public int? HistoryDayOffset { get; set; }

    public DateTime CreatedDate { get; set; }

    public Guid? CreatedBy { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }
}
