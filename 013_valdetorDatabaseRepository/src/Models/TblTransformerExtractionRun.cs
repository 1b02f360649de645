using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Generated Class - Table class for the Table TblTransformerExtractionRun.<br />Source database = ValdetorConfiguration, Server = Server1
/// </summary>
public partial class TblTransformerExtractionRun
{
    /// <summary>
    /// The unique identifier of this extraction run.
    /// </summary>
    public int TransformerExtractionRunId { get; set; }

    /// <summary>
    /// Name of the tenant whose data is being extracted.
    /// </summary>
    public string TenantName { get; set; } = null!;

    /// <summary>
    /// Name of the tenant database the extraction queries run against.
    /// </summary>
    public string DatabaseName { get; set; } = null!;

    /// <summary>
    /// The dataset the extraction is built around. References mbo.TblDataset.DatasetId.
    /// </summary>
    public Guid DatasetId { get; set; }

    /// <summary>
    /// Filename of the transformation file the run uses.
    /// </summary>
    public string TransformerFilename { get; set; } = null!;

    /// <summary>
    /// Minimum start date of the case data to extract.
    /// </summary>
    public DateOnly? DesiredMinDate { get; set; }

    /// <summary>
    /// When the extraction run was created, in Valdetor standard date/time format.
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// The user account the run was created by. References TblUser.UserId; null when there is no user context (a scheduled or system-initiated run).
    /// </summary>
    public Guid? CreatedBy { get; set; }
}
