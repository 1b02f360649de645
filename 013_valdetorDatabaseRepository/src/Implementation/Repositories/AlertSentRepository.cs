/*
 * Reads and appends rows of the alert-sent log through the context, and each add is committed
 * straight away.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class AlertSentRepository : RepositoryPermissioned<TblAlertSentLog>
    {
        public AlertSentRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        public TblAlertSentLog[] GetAllJobsForDayBasedOnLocalTime(Guid alertJobId, DateTime day, string toEmail)
        {
            var emailCompare = toEmail.ToLowerInvariant();
            return Context.TblAlertSentLogs
                .Select(log => new { log, emailLower = log.EmailTo.ToLower() })
                .Where(h => h.log.AlertJobId == alertJobId && h.log.LocalTimeSent.Date == day.Date && h.emailLower == emailCompare)
                .Select(h => h.log)
                .ToArray();
        }

        public async Task AddAsync(TblAlertSentLog tblAlertSentLog)
        {
            this.Context.TblAlertSentLogs.Add(tblAlertSentLog);
            await this.Context.SaveChangesAsync();
        }
    }
}
