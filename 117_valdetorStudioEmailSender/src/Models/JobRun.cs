/*
 * Carries one execution of an alert job through sending and logging, filled by
 * AlertJobHelper.CreateJobRun. LocalTime, the tenant's current time, must be set for any email to
 * be sent, and IsEmailCompressed copies the job's SendAsOneEmail flag.
 */
using System;

namespace valdetor.Studio.EmailSender.Models
{
    public class JobRun
    {
        public DateTime NextRunTime { get; set; }
        public Guid JobExecutionId { get; set; }
        public Guid AlertJobId { get; set; }
        public string Frequency { get; set; }
        public string JobName { get; set; }
        public DateTime StartDate { get; set; }
        public Guid TenantId { get; set; }
        public TimeSpan TimeOfDay { get; set; }
        public string TimezoneName { get; set; }
        public bool ValdetorOnly { get; set; }
        public Guid? LastJobExecutionId { get; set; }
        public DateTime DateCreated { get; set; }
        public bool DisableAlertJob { get; set; }
        public string TenantName { get; set; }
        public DateTime? LocalTime { get; set; }

        public Guid? GroupId { get; set; }
        public string GroupName { get; set; }
        public bool IsEmailCompressed { get; set; }

        public string EmailSubject { get; set; }
    }
}
