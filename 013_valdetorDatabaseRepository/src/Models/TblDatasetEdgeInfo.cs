using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Settings for the directed edge from ActivityName1 to ActivityName2 within one dataset; swapping
/// the two names describes a different edge.
/// </summary>
public class TblDatasetEdgeInfo
{
    /// <summary>
    /// DatasetId of the dataset the edge belongs to
    /// </summary>
    public Guid DatasetId { get; set; }

    /// <summary>
    /// First activity in the edge
    /// </summary>
    public string ActivityName1 { get; set; }

    /// <summary>
    /// Second activity in the edge
    /// </summary>
    public string ActivityName2 { get; set; }

    /// <summary>
    /// DateTime the record was created
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// DateTime the record was modified
    /// </summary>
    public DateTime? DateModified { get; set; }

    /// <summary>
    /// UserId of the user that created the record
    /// </summary>
    public Guid? CreatedBy { get; set; }

    /// <summary>
    /// UserId of the user that modified the record
    /// </summary>
    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// The Color to use for the edge
    /// </summary>
    public string Color { get; set; }

    /// <summary>
    /// Conformance fields are nullable; null means nothing has been recorded for the edge.
    /// </summary>
    public int? ConformanceIssueSeverity { get; set; }

    public int? ConformanceSource { get; set; }

    public string ConformanceNotes { get; set; }

    /// <summary>
    /// Description of the edge
    /// </summary>
    public string Description { get; set; }

    public virtual TblDataset Dataset { get; set; }
}
