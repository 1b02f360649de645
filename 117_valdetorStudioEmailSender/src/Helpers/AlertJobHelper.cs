/*
 * Builds the in-memory JobRun for one alert job from the database: the job row, its tenant, the
 * tenant's time zone setting and its group. GetJobRun does the lookups and hands the rows to
 * CreateJobRun, which copies the job fields and stamps a new execution id. A missing job or group
 * id throws to the caller, while any later lookup failure is logged and yields null, so callers
 * must handle both outcomes. The two private helpers convert between UTC and a named system time
 * zone.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;
using valdetor.Studio.EmailSender.Models;
using System;
using valdetor.DatabaseRepository;
using valdetor.Studio.EmailSender;

namespace valdetor.Studio.EmailSender.Helpers
{
    public static class AlertJobHelper
    {
        /// <summary>
        /// Only the first two checks throw. Everything after them runs inside the try, so a missing
        /// tenant, a missing group, or a database or time zone error ends in a logged null rather
        /// than an exception.
        /// </summary>
        public static JobRun GetJobRun(Guid alertJobId, ValdetorDbService dbService)
        {
            var tblJob = dbService.Database.AlertJobs.GetJob(alertJobId);

            if (tblJob == null)
            {
                throw new ArgumentNullException("tblAlertJob is null");
            }

            if (!tblJob.GroupId.HasValue)
            {
                throw new System.ArgumentNullException("tblAlertJob.GroupId is null");
            }

            try
            {
                var tenant = dbService.Database.Tenants.GetTenantById(tblJob.TenantId);
                if (tenant != null)
                {
                    // A tenant without a MainTimeZone setting falls back to "UTC", so LocalTime
                    // then equals the current UTC time. If the system doesn't know the id,
                    // FindSystemTimeZoneById throws, and the catch below turns that into a null
                    // result.
                    var tenantTimeZone = dbService.Database.TenantSettings.GetSettingWithInheritance(tblJob.TenantId, "MainTimeZone") ?? "UTC";

                    var nextRunTime = ConvertToUtcTime(tblJob.NextRunTime, tenantTimeZone);
                    if (nextRunTime == null)
                    {
                        Log.Error($"Couldn't convert {tblJob.NextRunTime} to local time: {tenantTimeZone}");
                        nextRunTime = tblJob.NextRunTime;
                    }

                    // The tenant's current wall-clock time becomes JobRun.LocalTime, which
                    // EmailHelper needs both to count the day's sends and to stamp each sent-log
                    // row.
                    var localTime = ConvertFromUtcToLocalTime(DateTime.UtcNow, tenantTimeZone);

                    var tblGroup = dbService.Database.Groups.GetGroup((Guid)tblJob.GroupId);
                    if (tblGroup == null)
                    {
                        Log.Error($"Group not found for job: {tblJob.AlertJobId}, GroupId: {tblJob.GroupId}");
                        return null; // Exit if the group is not found
                    }

                    return CreateJobRun(tblJob, tblGroup, tenantTimeZone, localTime, tenant.Name);
                }
                else
                {
                    Log.Error($"Tenant is null for job: {tblJob.AlertJobId}");
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, "GetNextJobThatNeedsToRun Error");
            }

            return null;
        }

        public static JobRun CreateJobRun(TblAlertJob tblJob, TblGroup group, string timezoneName, DateTime? localTime, string tenantName)
        {
            if (tblJob == null)
            {
                throw new ArgumentNullException("tblJob is null");
            }
            if (group == null)
            {
                throw new ArgumentNullException("group is null");
            }

            // Each call gets a fresh JobExecutionId, so two JobRuns built from the same job row
            // never share an execution id. The job's DateOnly start becomes midnight of that day,
            // and its TimeOnly becomes a TimeSpan.
            return new JobRun
            {
                JobExecutionId = Guid.NewGuid(),
                AlertJobId = tblJob.AlertJobId,
                NextRunTime = tblJob.NextRunTime,
                Frequency = tblJob.Frequency,
                JobName = tblJob.JobName,
                StartDate = tblJob.StartDate.ToDateTime(TimeOnly.MinValue),
                TenantId = tblJob.TenantId,
                TimeOfDay = tblJob.TimeOfDay.ToTimeSpan(),
                TimezoneName = timezoneName,
                ValdetorOnly = tblJob.ValdetorOnly,
                LastJobExecutionId = tblJob.LastJobExecutionId,
                DateCreated = tblJob.DateCreated,
                DisableAlertJob = tblJob.DisableAlertJob,
                TenantName = tenantName,
                LocalTime = localTime,
                GroupId = tblJob.GroupId,
                GroupName = group?.Name,
                IsEmailCompressed = tblJob.SendAsOneEmail,
                EmailSubject = tblJob.EmailSubject
            };
        }


        private static DateTime? ConvertToUtcTime(DateTime datetime, string localTimezoneName)
        {
            TimeZoneInfo localTimeZone = TimeZoneInfo.FindSystemTimeZoneById(localTimezoneName);

            if (localTimeZone == null)
                return null;

            return TimeZoneInfo.ConvertTimeToUtc(datetime, localTimeZone);
        }

        private static DateTime? ConvertFromUtcToLocalTime(DateTime datetime, string localTimezoneName)
        {
            TimeZoneInfo localTimeZone = TimeZoneInfo.FindSystemTimeZoneById(localTimezoneName);

            if (localTimeZone == null)
                return null;

            return TimeZoneInfo.ConvertTimeFromUtc(datetime, localTimeZone);
        }
    }
}
