using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// CRUD + claim handling for the global weekly-report log.
    /// Not tenant-scoped.
    /// </summary>
    public partial class WeeklyReportLogRepository
    {
        protected readonly ValdetorContext Context;

        public WeeklyReportLogRepository(ValdetorContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Claim a send slot by inserting a 'sending' row for
        /// (reportKey, weekStart). Returns true iff the row was inserted by
        /// THIS call. Returns false if the insert fails for any reason.
        /// </summary>
        public async Task<bool> TryClaimWeekAsync(string reportKey, DateOnly weekStart)
        {
            // The claim depends on the store rejecting a second row for the same (ReportKey,
            // WeekStart); without a unique constraint, every call would succeed.
            try
            {
                // SentAt is set to the claim time here and overwritten when the claim is marked
                // sent.
                var tblWeeklyReportLog = new TblWeeklyReportLog
                {
                    WeeklyReportLogId = Guid.NewGuid(),
                    ReportKey = reportKey,
                    WeekStart = weekStart,
                    SentAt = DateTime.UtcNow,
                    Recipients = null,
                    Status = "sending"
                };

                Context.TblWeeklyReportLogs.Add(tblWeeklyReportLog);
                await Context.SaveChangesAsync();
                return true;
            }
            catch (DbUpdateException)
            {
                // Detach the failed entity so the next save attempt doesn't
                // trip over the same tracked state.
                Context.ChangeTracker.Clear();
                // A rejected insert is treated as "already claimed" and is not logged.
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                // Any other failure also returns false, so callers cannot tell a lost claim from
                // an error.
                return false;
            }
        }

        /// <summary>
        /// Promote an existing claim to 'sent' by stamping the
        /// recipient list (clipped to 1024 chars) and the timestamp.
        /// Returns false if no row matches (reportKey, weekStart).
        /// </summary>
        public async Task<bool> MarkClaimSentAsync(string reportKey, DateOnly weekStart, string recipients)
        {
            try
            {
                var tblWeeklyReportLog = await Context.TblWeeklyReportLogs
                    .FirstOrDefaultAsync(tbl_weekly_report_log => tbl_weekly_report_log.ReportKey == reportKey && tbl_weekly_report_log.WeekStart == weekStart);
                if (tblWeeklyReportLog == null)
                {
                    return false;
                }

                tblWeeklyReportLog.Status = "sent";
                // A null recipients argument throws here and is caught, so the method returns
                // false. For example, a 1500-character list is stored as its first 1024
                // characters.
                tblWeeklyReportLog.Recipients = recipients.Length > 1024
                    ? recipients.Substring(0, 1024)
                    : recipients;
                tblWeeklyReportLog.SentAt = DateTime.UtcNow;

                await Context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return false;
            }
        }

        /// <summary>
        /// Release a claim by deleting the row for (reportKey, weekStart)
        /// so the next tick can retry. Returns false if no row matches.
        /// </summary>
        public async Task<bool> ReleaseClaimAsync(string reportKey, DateOnly weekStart)
        {
            try
            {
                var tblWeeklyReportLog = await Context.TblWeeklyReportLogs
                    .FirstOrDefaultAsync(tbl_weekly_report_log =>
                        tbl_weekly_report_log.ReportKey == reportKey &&
                        tbl_weekly_report_log.WeekStart == weekStart);
                if (tblWeeklyReportLog == null)
                {
                    return false;
                }

                // Deleting rather than flagging the row frees the (reportKey, weekStart) slot for
                // a later TryClaimWeekAsync.
                Context.TblWeeklyReportLogs.Remove(tblWeeklyReportLog);
                await Context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return false;
            }
        }

        /// <summary>
        /// List log rows for one report, most-recent first, capped at
        /// <paramref name="take"/>. take &lt;= 0 falls back to 50.
        /// </summary>
        public async Task<List<TblWeeklyReportLog>> ListRecentAsync(string reportKey, int take)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(reportKey, nameof(reportKey));
            // For example, take = 0 or -5 gives 50 rows, and take = 10 gives 10 rows.
            var limit = take <= 0 ? 50 : take;
            return await Context.TblWeeklyReportLogs
                .Where(tbl_weekly_report_log => tbl_weekly_report_log.ReportKey == reportKey)
                .OrderByDescending(tbl_weekly_report_log => tbl_weekly_report_log.SentAt)
                .Take(limit)
                .ToListAsync();
        }
    }
}
