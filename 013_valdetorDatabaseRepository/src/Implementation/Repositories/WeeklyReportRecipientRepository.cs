using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// CRUD for the global weekly-report recipient list.
    /// Not tenant-scoped.
    /// </summary>
    /// <remarks>
    /// This repository has no permission gate. Write paths replace the full set:
    /// read existing rows, remove, insert the normalized set, single SaveChangesAsync.
    /// </remarks>
    public class WeeklyReportRecipientRepository
    {
        protected readonly ValdetorContext Context;

        public WeeklyReportRecipientRepository(ValdetorContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Return the recipient list for the given report key, ordered by Email.
        /// Returns an empty list when no recipients are configured.
        /// </summary>
        public async Task<List<string>> ListEmailsAsync(string reportKey)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(reportKey, nameof(reportKey));
            return await Context.TblWeeklyReportRecipients
                .Where(tbl_weekly_report_recipient => tbl_weekly_report_recipient.ReportKey == reportKey)
                .OrderBy(tbl_weekly_report_recipient => tbl_weekly_report_recipient.Email)
                .Select(tbl_weekly_report_recipient => tbl_weekly_report_recipient.Email)
                .ToListAsync();
        }

        /// <summary>
        /// Replace the recipient set for the given report key.
        /// Behavior:
        /// - Remove every existing row for this report key.
        /// - Trim+dedupe (case-insensitive) the input list.
        /// - Insert the cleaned set with a fresh AddedAt timestamp.
        /// - Persist via a single SaveChangesAsync.
        /// Returns the cleaned email list.
        /// </summary>
        public async Task<List<string>> SetEmailsAsync(string reportKey, IEnumerable<string> emails)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(reportKey, nameof(reportKey));
            ArgumentNullException.ThrowIfNull(emails, nameof(emails));

            var normalized = emails
                .Where(email => !string.IsNullOrWhiteSpace(email))
                .Select(email => email.Trim())
                .GroupBy(email => email.ToLowerInvariant())
                .Select(group => group.First())
                .ToList();

            var tblWeeklyReportRecipients = await Context.TblWeeklyReportRecipients
                .Where(tbl_weekly_report_recipient => tbl_weekly_report_recipient.ReportKey == reportKey)
                .ToListAsync();

            // Removals and inserts go in one SaveChangesAsync, so on failure the old set stays
            // intact.
            Context.TblWeeklyReportRecipients.RemoveRange(tblWeeklyReportRecipients);

            // An empty input after cleaning clears the list for this report key.
            foreach (var email in normalized)
            {
                var tblWeeklyReportRecipient = new TblWeeklyReportRecipient
                {
                    RecipientId = Guid.NewGuid(),
                    ReportKey = reportKey,
                    Email = email,
                    AddedAt = DateTime.UtcNow
                };

                Context.TblWeeklyReportRecipients.Add(tblWeeklyReportRecipient);
            }

            await Context.SaveChangesAsync();
            return normalized;
        }
    }
}
