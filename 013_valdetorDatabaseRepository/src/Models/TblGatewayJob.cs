using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A scheduled extraction job on a datasource, with its retry, queue and stitching settings.
/// </summary>
public class TblGatewayJob
{
    public Guid JobId { get; set; }

    public Guid DatasourceId { get; set; }

    public string JobName { get; set; }

    public string JobCommand { get; set; }

    /// <summary>
    /// Version of the software that the job is required to run,
    /// valid values are 'bi-X' for both client and server versions
    /// 'bi-X' only disables backwards compatibility,
    /// otherwise version nummber can be set to the exact version like '2.34.0'
    /// </summary>
    public string RequiredSoftwareVersion { get; set; }

    /// <summary>
    /// Link to download URL for the software if the software is not downloaded
    /// </summary>
    public string SoftwareDownloadUrl { get; set; }

    /// <summary>
    /// Time at which to Run next
    /// </summary>
    public DateTime NextRuntime { get; set; }

    public DateTime? LastRuntime { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    /// <summary>
    /// Schedule Frequency - 0=Once,1=Hourly,2=Daily,3=Weekly,4=Monthly,5=Minute
    /// </summary>
    public string ScheduleFrequency { get; set; }

    /// <summary>
    /// Schedule Time of day the job should run, it can be run on a per hour, minute, etc. but also at a given time, like every day at 7:00pm
    /// </summary>
    public DateTime? ScheduleStartTime { get; set; }

    /// <summary>
    /// Schedule Day indicator -
    /// For Weekly - Iso numeric day of the week,
    /// For Monthly - numeric day of the month or last day (null)
    /// </summary>
    public int? ScheduleDayNumber { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public string JobSettings { get; set; }

    public DateOnly? EarliestDate { get; set; }

    public string WarehouseDatabase { get; set; }

    public string LastExecutionResult { get; set; }

    public string GroupName { get; set; }

    /// <summary>
    /// Indicator if the Job is allowed to run concurrently with other jobs on the same datasource
    /// </summary>
    public int? ConcurrentJobs { get; set; }

    public string ExtractionType { get; set; }

    /// <summary>
    /// RetryCounter counts retries already made, which can be checked against MaxRetrys.
    /// </summary>
    public int? RetryCounter { get; set; }

    /// <summary>
    /// By default jobs will retry twice in the event they fail.
    /// You can set the number of retries either positive or negative, 0=no retry.
    /// </summary>
    public int? MaxRetrys { get; set; }

    public bool IsDeleted { get; set; }

    public bool NoStiching { get; set; }

    public bool UseLastModified { get; set; }

    public bool IncludeFullExtraction { get; set; }

    /// <summary>
    /// indicates that this job has been queued for execution.
    /// </summary>
    public Guid? PackageId { get; set; }

    public Guid? GroupId { get; set; }

    public string SystemName { get; set; }

    public int? Priority { get; set; }

    public virtual TblGatewayDatasource Datasource { get; set; }

    public virtual ICollection<TblGatewayJobAction> TblGatewayJobActions { get; set; } = new List<TblGatewayJobAction>();

    public virtual ICollection<TblGatewayJobExecution> TblGatewayJobExecutions { get; set; } = new List<TblGatewayJobExecution>();

    public virtual ICollection<TblGatewayJobUpdateDataset> TblGatewayJobUpdateDatasets { get; set; } = new List<TblGatewayJobUpdateDataset>();
}
