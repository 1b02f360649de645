/*
 * Keeps settings for one named activity in a dataset: display name, color, description,
 * conformance fields, estimated cost and time, expected order and a derived flag.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblDatasetActivityInfo
{
    public Guid DatasetId { get; set; }

    public string ActivityName { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public string DisplayName { get; set; }

    public bool IsDerived { get; set; }

    public string Color { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// These are nullable, so an activity can carry no conformance data at all.
    /// </summary>
    public int? ConformanceIssueSeverity { get; set; }

    public int? ConformanceSource { get; set; }

    public string ConformanceNotes { get; set; }

    public double? EstimatedCost { get; set; }

    public int? ExpectedOrder { get; set; }

    public long? EsimatedTime { get; set; }

    public virtual TblDataset Dataset { get; set; }
}
