using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Names, groups and conformance data for one variant, keyed by dataset and the full activity
/// string.
/// </summary>
public class TblDatasetVariantInfo
{
    /// <summary>
    /// DatasetId of the dataset the variant belongs to
    /// </summary>
    public Guid DatasetId { get; set; }

    /// <summary>
    /// The vairant activity string that this record is related to
    /// </summary>
    public string VariantFullString { get; set; }

    /// <summary>
    /// The unique variant name used for this variant
    /// </summary>
    public string VariantName { get; set; }

    /// <summary>
    /// Textual description of the variant group
    /// </summary>
    public string VarientDescription { get; set; }

    /// <summary>
    /// The variant group Name used for this variant
    /// </summary>
    public string VariantGroupname { get; set; }

    /// <summary>
    /// Kept as free text, separate from the numeric ConformanceIssueSeverity.
    /// </summary>
    public string Severity { get; set; }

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

    public int? ConformanceIssueSeverity { get; set; }

    public int? ConformanceSource { get; set; }

    public string ConformanceNotes { get; set; }

    /// <summary>
    /// Nullable, so null means undetermined rather than no issue.
    /// </summary>
    public bool? ConformanceIssue { get; set; }
}
