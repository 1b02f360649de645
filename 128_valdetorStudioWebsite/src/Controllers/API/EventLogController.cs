using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.DatabaseRepository;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Engine.Types;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.EventLog;
using valdetor.Studio.Api.Helpers;
using valdetor.SuperLogging;
using valdetor.Studio.TenantCache;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// API controller for EventLog information
    /// Provides read-only access to event log data (columns, variants, activities, etc.)
    /// </summary>
    [Route("api/{tenantId:guid}/{projectId:guid}/eventlog")]
    [RequestSizeLimit(1024L * 1024L * 1024L)] // 1GB limit for uploads
    public class EventLogController : PublicApiControllerBase
    {
        private readonly ValdetorDbService _dbService;

        public EventLogController(ValdetorDbService dbService)
        {
            ArgumentNullException.ThrowIfNull(dbService);
            _dbService = dbService;
            // The service gets full permissions here, so tenant and project access depends on each
            // action calling IsAuthorizedToAccessTheArea before it loads any data.
            _dbService.InitFullPermissions();
        }

        /// <summary>
        /// Unauthorized ping method for testing connectivity without authentication
        /// </summary>
        [HttpGet("unauthorized-ping")]
        [AllowAnonymous]
        public ActionResult<string> UnauthorizedPing()
        {
            // This answers without authentication and without any tenant or project check, so it
            // must never return data.
            return Ok("EventLog API is accessible");
        }

        /// <summary>
        /// Get event log summary and statistics
        /// </summary>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="projectId">Project ID</param>
        /// <returns>Event log summary including counts, statistics, and data quality metrics</returns>
        [HttpGet("summary")]
        public async Task<ActionResult<EventLogSummaryReturn>> GetSummary(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId)
        {
            // Security check
            var accessCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, this.User, tenantId, projectId);
            // Each action runs this check before the try block, so an access failure returns 401
            // with the helper's message and never reaches data loading.
            if (accessCheck.IsAuthorized == false)
            {
                return Unauthorized(accessCheck.ErrorMessage);
            }

            try
            {
                // Load project and investigation
                var (caseView, log, errorResult) = await GetCaseViewAsync(projectId);
                if (errorResult != null)
                {
                    return errorResult;
                }

                // VariantCount falls back to 0 when no variant groups exist. EventCount is
                // narrowed to int, so it only holds values up to int.MaxValue.
                var summary = new EventLogSummaryReturn
                {
                    ProcessName = log.ProcessName,
                    ProcessDisplayName = log.ProcessDisplayName,
                    CaseCount = caseView.Rows.Count,
                    EventCount = (int)caseView.GetEventCount(),
                    ActivityCount = caseView.GetAllActivities().Length,
                    VariantCount = caseView.GetVariantGroups(true)?.Length ?? 0,
                    CaseDurationMean = FormatTimeSpan(caseView.GetCaseDurationMean()),
                    CaseDurationStdev = FormatTimeSpan(caseView.GetCaseDurationStdev()),
                    CaseDurationMax = FormatTimeSpan(caseView.GetCaseDurationMax()),
                    TimeRange = new TimeRangeInfo
                    {
                        Start = GetMinTimestamp(caseView),
                        End = GetMaxTimestamp(caseView)
                    },
                    Timezone = log.TimeZoneName,
                    BaseCurrency = log.BaseCurrency,
                    DataExtractionLastSuccess = log.DataExtractionLastSuccess
                };

                return Ok(summary);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error in EventLogController.GetSummary: {ex.Message}");
                // Only a generic message goes back to the caller. The exception details are
                // written to the log only.
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get list of all columns in the event log
        /// </summary>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="projectId">Project ID</param>
        /// <param name="source">Filter by source: 'case', 'event', or 'all' (default: all)</param>
        /// <param name="includeHidden">Include hidden system columns (default: false)</param>
        /// <returns>List of columns with their properties</returns>
        [HttpGet("columns")]
        public async Task<ActionResult<ColumnListReturn>> GetColumns(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] string source = "all",
            [FromQuery] bool includeHidden = false)
        {
            // Security check
            var accessCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, this.User, tenantId, projectId);
            if (accessCheck.IsAuthorized == false)
            {
                return Unauthorized(accessCheck.ErrorMessage);
            }

            try
            {
                // Load project and investigation
                var (caseView, _, errorResult) = await GetCaseViewAsync(projectId);
                if (errorResult != null)
                {
                    return errorResult;
                }

                // Get columns from the event log
                var columns = includeHidden
                    ? caseView.Log.GetAllColumns()
                    : caseView.Log.GetAllNotHiddenColumns();

                // Filter by source if specified
                var filteredColumns = columns.Where(c =>
                {
                    // The comparison ignores case, so "Case" and "CASE" also match. Any value
                    // other than "case" or "event", including a misspelling, returns every column.
                    return source.ToLower() switch
                    {
                        "case" => c.Source == SourceEnum.Case,
                        "event" => c.Source == SourceEnum.Event,
                        _ => true // "all"
                    };
                }).ToList();

                // Map to DTO
                var columnInfos = filteredColumns.Select(c => MapColumnToInfo(c)).ToList();

                var result = new ColumnListReturn
                {
                    TotalCount = columnInfos.Count,
                    CaseColumnCount = columnInfos.Count(c => c.Source == "Case"),
                    EventColumnCount = columnInfos.Count(c => c.Source == "Event"),
                    Columns = columnInfos
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error in EventLogController.GetColumns: {ex.Message}");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get detailed information about a specific column
        /// </summary>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="projectId">Project ID</param>
        /// <param name="columnName">Column name</param>
        /// <param name="topValues">Number of top values to return (default: 20)</param>
        /// <returns>Detailed column information including frequency analysis</returns>
        [HttpGet("columns/{columnName}")]
        public async Task<ActionResult<ColumnDetailReturn>> GetColumnDetail(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] string columnName,
            [FromQuery] int topValues = 20)
        {
            // Security check
            var accessCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, this.User, tenantId, projectId);
            if (accessCheck.IsAuthorized == false)
            {
                return Unauthorized(accessCheck.ErrorMessage);
            }

            try
            {
                // URL decode the column name
                columnName = System.Web.HttpUtility.UrlDecode(columnName);

                // Limit topValues to reasonable range
                topValues = Math.Min(Math.Max(1, topValues), 100);

                // Load project and investigation
                var (caseView, _, errorResult) = await GetCaseViewAsync(projectId);
                if (errorResult != null)
                {
                    return errorResult;
                }

                // Get the column
                var column = caseView.Log.GetColumn(columnName);
                if (column == null)
                {
                    return NotFound($"Column '{columnName}' not found");
                }

                // Get frequency analysis
                var frequencies = caseView.GetFrequencies(columnName);
                // Percentages here are a value's count divided by the number of case rows. For
                // example, 30 out of 120 cases gives 25.0, rounded to two decimals. With no rows,
                // the percentage is 0 instead of a division by zero.
                var totalCount = caseView.Rows.Count;

                // Convert to DTO, limiting to topValues
                var topValuesList = frequencies?.List
                    .OrderByDescending(f => f.Count)
                    .Take(topValues)
                    .Select(f => new ValueFrequency
                    {
                        Value = f.Value?.ToString(),
                        Count = f.Count,
                        Percentage = totalCount > 0 ? Math.Round((f.Count * 100.0) / totalCount, 2) : 0
                    })
                    .ToList() ?? new List<ValueFrequency>();

                // Calculate null count - count values that are null or empty string
                var nullCount = frequencies?.List.Where(f => f.Value == null || string.IsNullOrEmpty(f.Value?.ToString())).Sum(f => f.Count) ?? 0;

                var result = new ColumnDetailReturn
                {
                    ColumnName = column.ColumnName,
                    DisplayName = column.DisplayName,
                    DataType = column.DataType.ToString(),
                    Source = column.Source.ToString(),
                    ColumnType = column.ColumnType.ToString(),
                    IsNumeric = column.IsNumeric(),
                    DistinctValueCount = frequencies?.List.Count ?? 0,
                    NullCount = nullCount,
                    TopValues = topValuesList
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error in EventLogController.GetColumnDetail: {ex.Message}");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get activity information with frequencies
        /// </summary>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="projectId">Project ID</param>
        /// <param name="sortBy">Sort by: 'frequency' (default), 'name', or 'expectedOrder' (for alignment to ideal process flow)</param>
        /// <returns>List of activities with frequency information for process alignment</returns>
        [HttpGet("activities")]
        public async Task<ActionResult<ActivityListReturn>> GetActivities(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] string sortBy = "frequency")
        {
            // Security check
            var accessCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, this.User, tenantId, projectId);
            if (accessCheck.IsAuthorized == false)
            {
                return Unauthorized(accessCheck.ErrorMessage);
            }

            try
            {
                // Load project and investigation
                var (caseView, log, errorResult) = await GetCaseViewAsync(projectId);
                if (errorResult != null)
                {
                    return errorResult;
                }

                // Get activity info from the log
                var activityInfoList = log.ActivityInfoList?.GetList() ?? new List<SuperActivityInfo>();

                // Get activity frequencies
                int totalEvents = (int)caseView.GetEventCount();

                // Calculate actual activity frequencies from the log
                var activityColumnName = caseView.Log.EventTable.ActivityColumnName;
                var attributeCounts = !string.IsNullOrEmpty(activityColumnName)
                    ? caseView.GetFrequencies(activityColumnName)
                    : null;

                // Create a dictionary for quick lookup
                var frequencyDict = new Dictionary<string, int>();
                if (attributeCounts?.List != null)
                {
                    foreach (var f in attributeCounts.List)
                    {
                        var activityName = f.Value?.ToString() ?? "";
                        // The first entry for a name wins. Null values and empty strings both map
                        // to "", so if both occur, only the count of the one listed first is kept.
                        if (!frequencyDict.ContainsKey(activityName))
                        {
                            frequencyDict[activityName] = f.Count;
                        }
                    }
                }

                // Map to DTO - includes activities from ActivityInfoList with their frequencies
                var activities = activityInfoList.Select(a =>
                {
                    // An activity with no entry in the frequency list keeps the default of 0,
                    // which also makes its percentage 0.
                    frequencyDict.TryGetValue(a.ActivityName ?? "", out int frequency);
                    return new ActivityInfo
                    {
                        ActivityName = a.ActivityName ?? "",
                        DisplayName = a.DisplayName,
                        Frequency = frequency,
                        FrequencyPercentage = totalEvents > 0 ? Math.Round((frequency * 100.0) / totalEvents, 2) : 0,
                        CasesWithActivity = 0,
                        CasesWithActivityPercentage = 0,
                        EstimatedCost = a.EstimatedCost > 0 ? a.EstimatedCost : null,
                        EstimatedTime = FormatTimeSpan(a.EstimatedTime),
                        Color = a.Color,
                        ExpectedOrder = a.ExpectedOrder > 0 ? a.ExpectedOrder : null,
                        IsDerived = a.IsDerived,
                        ConformanceIssueSeverity = a.ConformanceIssueSeverity?.ToString()
                    };
                }).ToList();

                // Sort based on request - default to frequency descending for most common activities first
                activities = sortBy.ToLower() switch
                {
                    "name" => activities.OrderBy(a => a.ActivityName).ToList(),
                    "expectedorder" => activities.OrderBy(a => a.ExpectedOrder ?? int.MaxValue).ToList(),
                    _ => activities.OrderByDescending(a => a.Frequency).ToList()
                };

                var result = new ActivityListReturn
                {
                    TotalActivities = activities.Count,
                    Activities = activities
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error in EventLogController.GetActivities: {ex.Message}");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get variant information with frequencies
        /// </summary>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="projectId">Project ID</param>
        /// <param name="top">Number of top variants to return (default: 20, max: 100)</param>
        /// <param name="allowSelfLoops">Include self-loop variants (default: true)</param>
        /// <returns>List of variants ranked by frequency</returns>
        [HttpGet("variants")]
        public async Task<ActionResult<VariantListReturn>> GetVariants(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] int top = 20,
            [FromQuery] bool allowSelfLoops = true)
        {
            // Security check
            var accessCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, this.User, tenantId, projectId);
            if (accessCheck.IsAuthorized == false)
            {
                return Unauthorized(accessCheck.ErrorMessage);
            }

            try
            {
                // Limit top to reasonable range
                top = Math.Min(Math.Max(1, top), 100);

                // Load project and investigation
                var (caseView, log, errorResult) = await GetCaseViewAsync(projectId);
                if (errorResult != null)
                {
                    return errorResult;
                }

                // Get variant groups from the caseView
                var variantGroups = caseView.GetVariantGroups(allowSelfLoops) ?? Array.Empty<SuperVariantGroup>();

                // Get variant info from the log for names/descriptions
                var variantInfoList = log.VariantInfoList?.GetVariantInfoList() ?? Enumerable.Empty<SuperVariantInfo>();

                // Case percentages use the total number of case rows. For example, 7 out of 300
                // gives 2.33.
                var totalCases = caseView.Rows.Count;

                // Map to DTO
                var variants = variantGroups
                    .OrderByDescending(v => v.CaseCount)
                    .Take(top)
                    .Select((v, index) =>
                    {
                        // Find matching variant info for name and description
                        var variantInfo = variantInfoList.FirstOrDefault(vi => vi.VariantFullString == v.VariantFullString);

                        // Rank is 1-based and follows the case-count order after Take.
                        // ActivityCount counts the '|'-separated parts, so "A|B|C" gives 3, and an
                        // empty variant string still gives 1.
                        return new VariantInfo
                        {
                            Rank = index + 1,
                            VariantName = variantInfo?.VariantName,
                            VariantDescription = variantInfo?.VariantDescription,
                            Variant = v.VariantFullString ?? "",
                            ActivityCount = v.VariantFullString?.Split('|').Length ?? 0,
                            CaseCount = v.CaseCount,
                            CasePercentage = totalCases > 0 ? Math.Round((v.CaseCount * 100.0) / totalCases, 2) : 0,
                            ConformanceIssueSeverity = variantInfo?.ConformanceIssueSeverity?.ToString()
                        };
                    }).ToList();

                // Calculate total coverage
                var topVariantsCoverage = variants.Sum(v => v.CasePercentage);

                // Coverage is the sum of percentages that were already rounded, so it can differ
                // slightly from the exact share. It is rounded again to two decimals to drop
                // floating-point noise from the sum.
                var result = new VariantListReturn
                {
                    TotalVariants = variantGroups.Length,
                    TopVariantsCoverage = Math.Round(topVariantsCoverage, 2),
                    Variants = variants
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error in EventLogController.GetVariants: {ex.Message}");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get directly-follows edge information (transitions between activities)
        /// </summary>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="projectId">Project ID</param>
        /// <param name="includeStartEnd">Include __START__ and __END__ markers (default: false)</param>
        /// <param name="minCount">Minimum edge count to include (default: 0)</param>
        /// <returns>List of directly-follows relationships</returns>
        [HttpGet("directly-follows")]
        public async Task<ActionResult<DirectlyFollowsReturn>> GetDirectlyFollows(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] bool includeStartEnd = false,
            [FromQuery] int minCount = 0)
        {
            // Security check
            var accessCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, this.User, tenantId, projectId);
            if (accessCheck.IsAuthorized == false)
            {
                return Unauthorized(accessCheck.ErrorMessage);
            }

            try
            {
                // Load project and investigation
                var (caseView, _, errorResult) = await GetCaseViewAsync(projectId);
                if (errorResult != null)
                {
                    return errorResult;
                }

                // Get directly-follows matrix
                var matrix = includeStartEnd
                    ? caseView.DirectFollowMatrixWithStartAndEnd
                    : caseView.DirectFollowMatrix;

                if (matrix == null)
                {
                    // A missing matrix is answered with an empty 200 response rather than 404, so
                    // callers can treat it the same as a log with no transitions.
                    return Ok(new DirectlyFollowsReturn
                    {
                        TotalEdges = 0,
                        Edges = new List<EdgeInfo>()
                    });
                }

                var edges = new List<EdgeInfo>();

                // Get follow pairs (edges between activities)
                var followPairs = matrix.GetFollowPairs(
                    allowSelfLoops: true,
                    minCount: Math.Max(1, minCount));

                // If no follow pairs are returned, the result is an empty edge list with
                // TotalEdges set to 0, not an error.
                if (followPairs != null)
                {
                    foreach (var edge in followPairs)
                    {
                        // A zero or negative minCount keeps every pair the matrix returns, because
                        // the lower bound passed to GetFollowPairs is at least 1.
                        if (edge.EdgeCount >= minCount)
                        {
                            edges.Add(new EdgeInfo
                            {
                                FromActivity = edge.Activity1,
                                ToActivity = edge.Activity2,
                                Count = edge.EdgeCount,
                                Percentage = 0,
                                AverageDuration = FormatTimeSpan(edge.GetDurationValue(valdetor.Engine.SuperMath.StatisticsCalculationType.Mean)),
                                MedianDuration = FormatTimeSpan(edge.GetDurationValue(valdetor.Engine.SuperMath.StatisticsCalculationType.Median))
                            });
                        }
                    }
                }

                var result = new DirectlyFollowsReturn
                {
                    TotalEdges = edges.Count,
                    Edges = edges.OrderByDescending(e => e.Count).ToList()
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error in EventLogController.GetDirectlyFollows: {ex.Message}");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Helper method to load and validate case view
        /// </summary>
        private async Task<(SuperCaseView? caseView, SuperLog? log, ActionResult? errorResult)> GetCaseViewAsync(Guid projectId)
        {
            // Load project
            var project = await ValdetorCache.LoadProjectForApi(projectId, this.User);
            if (project == null)
            {
                return (null, null, NotFound("Project not found or not accessible"));
            }

            // Get investigation with data
            var investigation = project.Investigations.FirstOrDefault(i => i.OutCaseView != null);
            // The first investigation in list order that has a case view is used, so the order of
            // Investigations decides which data every endpoint reports.
            if (investigation == null)
            {
                return (null, null, NotFound("No investigation with data found in project"));
            }

            // Get case view
            var caseView = investigation.OutCaseView;
            if (caseView == null)
            {
                return (null, null, NotFound("No event log data available"));
            }

            // Get log
            var log = caseView.Log;
            if (log == null)
            {
                return (null, null, NotFound("No event log available"));
            }

            // On failure, caseView and log are null, so callers must return errorResult before
            // touching either of them.
            return (caseView, log, null);
        }

        /// <summary>
        /// Helper method to map SuperColumn to ColumnInfo DTO
        /// </summary>
        private static ColumnInfo MapColumnToInfo(SuperColumn column)
        {
            return new ColumnInfo
            {
                ColumnName = column.ColumnName,
                DisplayName = column.DisplayName,
                DataType = column.DataType.ToString(),
                Source = column.Source.ToString(),
                ColumnType = column.ColumnType.ToString(),
                IsNumeric = column.IsNumeric(),
                IsHidden = column.Hidden,
                Description = column.Description,
                DisplayFormat = column.DisplayFormat.ToString()
            };
        }

        /// <summary>
        /// Helper method to format TimeSpan to string
        /// </summary>
        private static string? FormatTimeSpan(TimeSpan? ts)
        {
            // Null and zero both return null, so a zero duration is reported as absent rather than
            // "00:00:00". Other values use the default TimeSpan format; for example, 1 day, 2
            // hours and 3 minutes becomes "1.02:03:00".
            if (!ts.HasValue || ts.Value == TimeSpan.Zero)
            {
                return null;
            }

            return ts.Value.ToString();
        }

        /// <summary>
        /// Get minimum timestamp from case view
        /// </summary>
        private static DateTime? GetMinTimestamp(SuperCaseView caseView)
        {
            try
            {
                // Get the time column name from the event table
                var timeColumnName = caseView.Log?.EventTable?.TimeColumnName;
                if (string.IsNullOrEmpty(timeColumnName))
                {
                    return null;
                }

                // Get the first case row (sorted by time)
                if (caseView.Rows.Count > 0)
                {
                    // This reads the first event of the first row, which is the earliest time only
                    // while the rows and their events are kept in time order.
                    var firstCase = caseView.Rows[0];
                    var firstEvent = firstCase.Events?.FirstOrDefault();
                    if (firstEvent != null)
                    {
                        return firstEvent.Time;
                    }
                }

                return null;
            }
            catch
            {
                // Any failure while reading the time gives null, so the summary is still returned
                // with an open TimeRange start.
                return null;
            }
        }

        /// <summary>
        /// Get maximum timestamp from case view
        /// </summary>
        private static DateTime? GetMaxTimestamp(SuperCaseView caseView)
        {
            try
            {
                // Scan every case row, since a case that starts earlier can finish later
                DateTime? maxTime = null;
                for (int i = 0; i < caseView.Rows.Count; i++)
                {
                    // Unlike GetMinTimestamp, this does not check for a time column.
                    var events = caseView.Rows[i].Events;
                    if (events == null)
                    {
                        continue;
                    }
                    foreach (var ev in events)
                    {
                        DateTime? t = ev.Time;
                        if (t.HasValue && (maxTime == null || t.Value > maxTime.Value))
                        {
                            maxTime = t;
                        }
                    }
                }

                return maxTime;
            }
            catch
            {
                // Any failure gives null, so the summary still returns with an open TimeRange end.
                return null;
            }
        }
    }
}
