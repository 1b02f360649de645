using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A dataset and its column mapping; it is the parent of the activity, edge, view, user activity,
/// gateway update and investigation rows.
/// </summary>
public class TblDataset
{
    public Guid DatasetId { get; set; }

    public string DatasetName { get; set; }

    public string DatasetDescription { get; set; }

    public string OriginalFileName { get; set; }

    public int? OriginalFileType { get; set; }

    /// <summary>
    /// Sizes are nullable because a dataset may have no original file.
    /// </summary>
    public long? OriginalFileSize { get; set; }

    public long? OriginalFileCompressedSize { get; set; }

    /// <summary>
    /// Writable Binary Size, if this is set the Gateway will process the Dataset Binary with this size and stop when it is ready.
    /// If it is setting to -1 the Gateway will update the file to the full size from the file system
    /// </summary>
    public long BinaryFileSize { get; set; }

    public Guid ProjectId { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    /// <summary>
    /// These names choose which source columns hold the case id, activity, timestamp and resource
    /// of each event.
    /// </summary>
    public string CaseIdColumnName { get; set; }

    public string ActivityColumnName { get; set; }

    public string TimeColumnName { get; set; }

    public string ResourceColumnName { get; set; }

    /// <summary>
    /// Optional column name (in the activity table) used as begin time for interval events (e.g., Planned Start Time, Actual Start Time).
    /// When set, ActivityTime represents the end of the event and BeginTimeColumnName gives the start.
    /// </summary>
    public string BeginTimeColumnName { get; set; }

    /// <summary>
    /// Optional column name (in the activity table) used to order activities within the same timestamp.
    /// When set and SortOrigin is "ColumnValue", this column's integer value is used as the primary sort within each tied timestamp.
    /// </summary>
    public string ExpectedOrderColumnName { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// When set, sorting uses only the date part of the timestamps.
    /// </summary>
    public bool UseDateOnlySorting { get; set; }

    public bool UseOnlyEventColumns { get; set; }

    public string ProcessName { get; set; }

    /// <summary>
    /// Freeze Dataset at the current datetime or specific set number (type will be either DateTime, Integer or Absolute string)
    /// Freeze Current DateTime is to fix the "Current DateTime" into the dataset and not use current time when running metrics.
    /// </summary>
    public DateTime? FreezeCurrentDatetime { get; set; }

    /// <summary>
    /// Version of the Derived Attributes, if difference will force the Derived Attributes to be recalculated
    /// </summary>
    public string DerivedAttributeVersion { get; set; }

    /// <summary>
    /// Version of the Process Attributes, if updated will force the Process Attributes to be recalculated
    /// </summary>
    public int ProcessAttributeVersion { get; set; }

    /// <summary>
    /// Version of the Engine Build this should reflect the latest view version in the Engine.Model.Adapters.Version.Version file
    /// </summary>
    public int EngineAttributeVersion { get; set; }

    public bool IsLocalTime { get; set; }

    public string Source { get; set; }

    /// <summary>
    /// A single byte, so the format version can only range from 0 to 255.
    /// </summary>
    public byte FormatVersion { get; set; }

    /// <summary>
    /// Last error message from a .mdz ZIP migration attempt. NULL means no error (or no attempt).
    /// Written by MdzMigrationService if ConvertFromMdzZip throws.
    /// </summary>
    public string MigrationError { get; set; }

    /// <summary>
    /// UTC timestamp of the last migration attempt. NULL means no attempt was made.
    /// </summary>
    public DateTime? MigrationAttemptedAt { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }

    public virtual TblProject Project { get; set; }

    public virtual TblEasyValdetor TblEasyValdetor { get; set; }

    public virtual ICollection<TblDatasetActivityInfo> TblDatasetActivityInfos { get; set; } = new List<TblDatasetActivityInfo>();

    public virtual ICollection<TblDatasetAttributeView> TblDatasetAttributeViews { get; set; } = new List<TblDatasetAttributeView>();

    public virtual ICollection<TblDatasetEdgeInfo> TblDatasetEdgeInfos { get; set; } = new List<TblDatasetEdgeInfo>();

    public virtual ICollection<TblDatasetUserActivity> TblDatasetUserActivities { get; set; } = new List<TblDatasetUserActivity>();

    public virtual ICollection<TblGatewayJobUpdateDataset> TblGatewayJobUpdateDatasets { get; set; } = new List<TblGatewayJobUpdateDataset>();

    public virtual ICollection<TblInvestigation> TblInvestigations { get; set; } = new List<TblInvestigation>();
}
