/*
 * Records job events to Serilog and, once the static Database has been set, as rows in the alert
 * action log. Each row carries the job run's identifiers, tenant, times and time zone. The error
 * and warning methods also echo the message to the console, while LogAction writes only the
 * database row. A failed database write is reported to Serilog and never rethrown.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.EmailSender.Models;
using Serilog;
using System;

namespace valdetor.Studio.EmailSender.Helpers
{
    public class LogHelper
    {
        /// <summary>
        /// Shared by every caller in the process; until it is assigned, no action-log rows are
        /// written at all.
        /// </summary>
        public static ValdetorDatabase Database { get; set; }
        /// <summary>
        /// Written into each row's Notes, except in LogWarning, where Notes holds the message.
        /// </summary>
        public static bool InDebugMode { get; internal set; }

        public static void LogError(Exception ex, JobRun runJob)
        {
            // A null exception is dropped silently: nothing reaches Serilog, the console or the
            // database.
            if (ex != null)
            {
                LogHelper.LogError(ex.ToString(), runJob);
            }
        }

        public static void LogError(string message, JobRun jobRun)
        {
            Log.Error(message);
            Console.WriteLine(message);

            try
            {
                if (Database != null)
                {
                    // The row's Action is "Warning" even though Error is true. Job fields are
                    // filled only when a run is given, so LogError(message, null) still produces a
                    // row.
                    var db = new TblAlertActionlog
                    {
                        Action = "Warning",
                        TimeLogged = DateTime.UtcNow,
                        Error = true,
                        ErrorMessage = message,
                        Notes = $"InDebugMode: {InDebugMode}"
                    };

                    if (jobRun != null)
                    {
                        db.AlertJobId = jobRun.AlertJobId;
                        db.AlertJobExecutionId = jobRun.JobExecutionId;
                        db.TenantName = jobRun.TenantName;
                        db.LocalTime = jobRun.LocalTime;
                        db.JobName = jobRun.JobName;
                        db.ValdetorOnly = jobRun.ValdetorOnly;
                        db.NextRuntime = jobRun.NextRunTime;
                        db.AlertJobDisabled = jobRun.DisableAlertJob;
                        db.TimezoneName = jobRun.TimezoneName;
                    }

                    Database.AlertActionLog.Add(db);
                }
            }
            catch (Exception ee)
            {
                Log.Error(ee, "Error in LogError");
            }
        }

        public static void LogWarning(string message, JobRun runJob)
        {
            Log.Warning(message);
            Console.WriteLine(message);
            try
            {
                if (Database != null)
                {
                    // runJob is read without a null check, so a null run throws inside the try and
                    // ends as an "Error in LogWarning" entry instead of a row. The message goes to
                    // Notes, and Error stays false.
                    var db = new TblAlertActionlog
                    {
                        AlertJobId = runJob.AlertJobId,
                        AlertJobExecutionId = runJob.JobExecutionId,
                        Action = "Warning",
                        TenantName = runJob.TenantName,
                        TimeLogged = DateTime.UtcNow,
                        LocalTime = runJob.LocalTime,
                        JobName = runJob.JobName,
                        ValdetorOnly = runJob.ValdetorOnly,
                        NextRuntime = runJob.NextRunTime,
                        AlertJobDisabled = runJob.DisableAlertJob,
                        TimezoneName = runJob.TimezoneName,
                        Error = false,
                        Notes = message
                    };
                    Database.AlertActionLog.Add(db);
                }
            }
            catch (Exception ee)
            {
                Log.Error(ee, "Error in LogWarning");
            }
        }

        /// <summary>
        /// Writes no Serilog or console output, so with Database unset the call has no effect.
        /// EmailHelper passes 0 for the duration.
        /// </summary>
        public static void LogAction(string action, JobRun runJob, int? durationMilliseconds = 0)
        {
            try
            {
                if (Database != null)
                {
                    var db = new TblAlertActionlog
                    {
                        AlertJobId = runJob.AlertJobId,
                        AlertJobExecutionId = runJob.JobExecutionId,
                        Action = action,
                        DurationMilliseconds = durationMilliseconds,
                        TenantName = runJob.TenantName,
                        TimeLogged = DateTime.UtcNow,
                        LocalTime = runJob.LocalTime,
                        JobName = runJob.JobName,
                        ValdetorOnly = runJob.ValdetorOnly,
                        NextRuntime = runJob.NextRunTime,
                        AlertJobDisabled = runJob.DisableAlertJob,
                        TimezoneName = runJob.TimezoneName,
                        Notes = $"InDebugMode: {InDebugMode}"
                    };

                    Database.AlertActionLog.Add(db);
                }
            }
            catch (Exception ee)
            {
                Log.Error(ee, "Error in LogAction");
            }
        }

        public static void LogActionWithError(string action, JobRun runJob, string errorMessage)
        {
            try
            {
                // Unlike LogError, the message goes to Serilog but not to the console. It is
                // stored in ErrorMessage under the action name the caller supplies.
                Log.Error(errorMessage);
                if (Database != null)
                {
                    var db = new TblAlertActionlog
                    {
                        AlertJobId = runJob.AlertJobId,
                        AlertJobExecutionId = runJob.JobExecutionId,
                        Action = action,
                        TenantName = runJob.TenantName,
                        TimeLogged = DateTime.UtcNow,
                        LocalTime = runJob.LocalTime,
                        JobName = runJob.JobName,
                        ValdetorOnly = runJob.ValdetorOnly,
                        NextRuntime = runJob.NextRunTime,
                        AlertJobDisabled = runJob.DisableAlertJob,
                        TimezoneName = runJob.TimezoneName,
                        Error = true,
                        ErrorMessage = errorMessage,
                        Notes = $"InDebugMode: {InDebugMode}"
                    };

                    Database.AlertActionLog.Add(db);
                }
            }
            catch (Exception ee)
            {
                Log.Error(ee, "Error in LogActionWithError");
            }
        }
    }
}
