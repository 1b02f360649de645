/*
 * Sends alert emails for a job run one recipient at a time and records every attempt in the
 * alert-sent table. The group senders loop over an EmailGroup's entries, such as one built by
 * LoadEmailGroup, and await ActuallySendTheEmail for each in turn, ignoring the results.
 * ActuallySendTheEmail checks the run's local time and a per-recipient daily cap before sending.
 * It then writes the sent-log row that later cap checks count. CalculateNextRunTime and its Monday
 * helpers derive a job's next run from its start date, time of day and frequency text.
 */
using valdetor.Api.Client;
using valdetor.Api.Dto;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Email.Dto;
using valdetor.Studio.EmailSender.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using valdetor.Engine.Email.Models;

namespace valdetor.Studio.EmailSender.Helpers
{
    public static class EmailHelper
    {
        /// <summary>
        /// The cap is compared with the rows already logged for this job, recipient and local day
        /// using &gt;. With 100 rows present the check passes, so a 101st send goes through; with
        /// 101 rows the next attempt is rejected.
        /// </summary>
        const int MaxEmailsAllowedPerDay = 100;

        /// <summary>
        /// The flag is public and static, so setting it puts every caller in the process into test
        /// mode. In that mode no mail leaves and each body overwrites c:\tmp\test.html, yet a
        /// sent-log row is still written.
        /// </summary>
        public static bool DontSendEmailMode_JustTesting = false;

        public static async Task SendHtmlEmailToGroup(ValdetorDatabase db, EmailClient emailClient, EmailGroup emailGroup, string subject, string textBody, JobRun runJob)
        {
            foreach (var email in emailGroup.Emails)
            {
                await ActuallySendTheEmail(db, emailClient, textBody, subject, email, runJob);
            }
        }


        public static async Task SendHtmlEmailToGroupWithAttachements(ValdetorDatabase db, EmailClient emailClient, EmailGroup emailGroup, EmailSendData emailData, JobRun runJob)
        {
            if (emailData == null)
            {
                throw new ArgumentNullException("emailData is null");
            }
            if (string.IsNullOrEmpty(emailData.HtmlBody))
            {
                throw new ArgumentException("emailData.HtmlBody is required");
            }
            foreach (var email in emailGroup.Emails)
            {
                await ActuallySendTheEmail(db, emailClient, emailData.HtmlBody, emailData.Subject, email, runJob, emailData.AttachmentList);
            }
        }


        /// <summary>
        /// Returns null when the group row is missing. Otherwise each user's Emails value is added
        /// as one entry, in the order GetUsersForGroup returns the users.
        /// </summary>
        public static EmailGroup LoadEmailGroup(ValdetorDatabase db, Guid groupId)
        {
            var emailGroup = db.Groups.GetGroup(groupId);
            if (emailGroup == null)
            {
                return null;
            }
            var loadedEmailGroup = new EmailGroup(emailGroup.GroupId, emailGroup.Name);
            var userList = db.Groups.GetUsersForGroup(groupId);
            foreach (var user in userList)
            {
                loadedEmailGroup.Emails.Add(user.Emails);
            }

            return loadedEmailGroup;
        }

        public static async Task<ServiceReturn> ActuallySendTheEmail(ValdetorDatabase db, EmailClient emailClient, string textBody, string titleText, string toEmail, JobRun runJob, List<EmailAttachment> attachments = null, string username = null, string password = null)
        {

            // Without a local time the per-day count below can't be computed. The call therefore
            // returns ValidationIssue before any send or sent-log row.
            if (!runJob.LocalTime.HasValue)
            {
                LogHelper.LogError("We cannot send email without a local time. JobName: " + runJob.JobName + ", Tenant: " + runJob.TenantName, runJob);
                return new ServiceReturn(ValdetorApiResult.ValidationIssue);
            }

            if (db.AlertSent.GetAllJobsForDayBasedOnLocalTime(runJob.AlertJobId, runJob.LocalTime.Value, toEmail).Length > MaxEmailsAllowedPerDay)
            {
                LogHelper.LogWarning($"The request to send to email: {toEmail} more than 10 times on the same day for the same job was rejected. JobName: {runJob.JobName}, Tenant: {runJob.TenantName}", runJob);
                return new ServiceReturn(ValdetorApiResult.ValidationIssue);
            }

            ServiceReturn response;

            if (DontSendEmailMode_JustTesting)
            {
                System.Console.WriteLine("Pretending to send email to " + toEmail + " - " + titleText);
                var folder = @"c:\tmp";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(@"c:\tmp");
                }
                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "test.html"), textBody);
                response = new ServiceReturn(ValdetorApiResult.Success);
            }
            else
            {
                var request = new SendEmailRequest
                {
                    HtmlContent = textBody,
                    Subject = titleText ?? string.Empty,
                    ToEmails = [toEmail]
                };

                // The credential overload is used only when both username and password are given;
                // either one alone falls back to the overload without them. A null attachment list
                // is passed on as a null array.
                if (username != null && password != null)
                {
                    response = await emailClient.SendWithAttachments(request, username, password, attachments?.ToArray());
                }
                else
                {
                    response = await emailClient.SendWithAttachments(request, attachments?.ToArray());
                }

                if (response.Result == ValdetorApiResult.Success)
                {
                    LogHelper.LogAction("EmailSent", runJob, 0);
                    Log.Information($"Email sent to {toEmail} with title: {titleText}, Result: {response.Result}");
                }
                else
                {
                    var message = $"Error sending email to: {toEmail}, message: '{response.ErrorMessage}'";

                    LogHelper.LogActionWithError("EmailSentWithError", runJob, message);
                }
            }

            // This runs after success, failure and test mode alike, so every attempt that passes
            // the two checks adds a row counting toward the daily cap. A null subject is stored as
            // an empty string.
            await AlertSentLog(db, toEmail, titleText ?? string.Empty, textBody, runJob);

            return response;
        }

        private static async Task AlertSentLog(ValdetorDatabase db, string toEmail, string emailSubject, string textBody, JobRun runJob)
        {
            // A database failure while adding the row is logged through LogHelper and not
            // rethrown, so the caller still receives the send result.
            if (!runJob.LocalTime.HasValue)
            {
                throw new ArgumentNullException("runJob.LocalTime == null");
            }

            try
            {
                var alertSent = new TblAlertSentLog
                {
                    AlertJobExecutionId = runJob.JobExecutionId,
                    AlertJobId = runJob.AlertJobId,
                    EmailBodyHtml = textBody,
                    EmailSubject = emailSubject,
                    EmailTo = toEmail,
                    LocalTimeSent = runJob.LocalTime.Value,
                    TimeSent = DateTime.UtcNow,
                    EmailBodyPlain = ""
                };
                await db.AlertSent.AddAsync(alertSent);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex, runJob);
            }
        }





        /// <summary>
        /// For "daily", the date steps forward from startDate until it passes the machine's local
        /// date: with today the 10th, a start on the 3rd yields the 11th, while a start already in
        /// the future is kept. "monthly" ignores today and takes the first Monday of the month
        /// after startDate. "weekly" and any unknown text take the first Monday after startDate.
        /// </summary>
        public static DateTime CalculateNextRunTime(DateOnly startDate, TimeOnly timeOfDay, string jobFrequency)
        {
            DateOnly runDateTime;
            switch (jobFrequency)
            {
                case "daily":
                    runDateTime = startDate;
                    while (runDateTime <= DateOnly.FromDateTime(DateTime.Now))
                        runDateTime = runDateTime.AddDays(1);
                    break;
                case "monthly":
                    runDateTime = DateOnly.FromDateTime(FindFirstMondayOfNextMonth(startDate.ToDateTime(TimeOnly.MinValue)));
                    break;
                case "weekly":
                default:
                    runDateTime = DateOnly.FromDateTime(FindNextMonday(startDate.ToDateTime(TimeOnly.MinValue)));
                    break;
            }
            return runDateTime.ToDateTime(timeOfDay);
        }

        static DateTime FindNextMonday(DateTime start)
        {
            // Starting one day after start means a Monday start returns the following Monday,
            // never itself. At most seven steps are needed.
            DateTime nextMonday = start.AddDays(1);
            while (nextMonday.DayOfWeek != DayOfWeek.Monday)
            {
                nextMonday = nextMonday.AddDays(1);
            }
            return nextMonday.Date;
        }

        static DateTime FindFirstMondayOfNextMonth(DateTime start)
        {
            // Only the year and month of the shifted date are kept. It doesn't matter that
            // AddMonths clamps a start on the 31st to a shorter month.
            DateTime firstOfNextMonth = start.AddMonths(1).Date;
            DateTime firstMondayOfNextMonth = new DateTime(firstOfNextMonth.Year, firstOfNextMonth.Month, 1);

            while (firstMondayOfNextMonth.DayOfWeek != DayOfWeek.Monday)
            {
                firstMondayOfNextMonth = firstMondayOfNextMonth.AddDays(1);
            }

            return firstMondayOfNextMonth.Date;
        }
    }
}
