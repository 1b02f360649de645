using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Database access for AI reports (dashboard widgets): create, get and list. Errors are logged
    /// with Serilog inside a catch and a fallback value is returned.
    /// </summary>
    public class AiReportRepository
    {
        protected readonly ValdetorContext Context;

        public AiReportRepository(ValdetorContext context) => Context = context;

        /// <summary>All reports on an investigation's page, newest first. Empty list on error.</summary>
        public async Task<List<TblAiReport>> ListByInvestigationAsync(Guid aiInvestigationId)
        {
            try
            {
                // Ordered by last modification, not creation, so an edited report moves to the
                // top.
                return await Context.TblAiReports
                    .Where(tbl_ai_report => tbl_ai_report.AiInvestigationId == aiInvestigationId)
                    .OrderByDescending(tbl_ai_report => tbl_ai_report.DateModified)
                    .ToListAsync();
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so callers cannot tell an error from an empty
                // result or a missing row.
                Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return new List<TblAiReport>();
            }
        }

        /// <summary>One report by id, or null when missing / on error.</summary>
        public async Task<TblAiReport> GetAsync(Guid aiReportId)
        {
            try
            {
                return await Context.TblAiReports.FirstOrDefaultAsync(tbl_ai_report => tbl_ai_report.AiReportId == aiReportId);
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>Insert a report row; assigns a fresh id when the caller leaves the guid empty. Returns
        /// the row with the id populated, or null on error.</summary>
        public async Task<TblAiReport> CreateAsync(TblAiReport report)
        {
            try
            {
                // An id the caller already set is kept, so an existing id reaches the insert and
                // fails there, returning null.
                if (report.AiReportId == Guid.Empty)
                {
                    report.AiReportId = Guid.NewGuid();
                }
                // A caller-set creation time is kept; only the unset default is replaced, while
                // the modified time is always overwritten.
                if (report.DateCreated == default(DateTime))
                {
                    report.DateCreated = DateTime.UtcNow;
                }
                report.DateModified = DateTime.UtcNow;
                Context.TblAiReports.Add(report);
                await Context.SaveChangesAsync();
                return report;
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>Insert a report and a linked dashboard card in a single save. Returns the report row with
        /// its id populated, or null on error.</summary>
        public async Task<TblAiReport> CreateWithDashboardAsync(TblAiReport report)
        {
            try
            {
                if (report.AiReportId == Guid.Empty)
                {
                    report.AiReportId = Guid.NewGuid();
                }
                // A single timestamp keeps created and modified equal on a new row and matches the
                // card's times.
                var now = DateTime.UtcNow;
                if (report.DateCreated == default(DateTime))
                {
                    report.DateCreated = now;
                }
                report.DateModified = now;
                // The card copies the report's id, name and timestamps, so the id must be assigned
                // above first; both rows then share one clock reading.
                var dashboard = new TblAiDashboard { AiDashboardId = Guid.NewGuid(), AiReportId = report.AiReportId, Name = report.Name, DateCreated = now, DateModified = now };
                Context.TblAiReports.Add(report);
                Context.TblAiDashboards.Add(dashboard);
                // One save covers both inserts, so a failure leaves neither row stored rather than
                // a card without its report.
                await Context.SaveChangesAsync();
                return report;
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return null;
            }
        }
    }
}
