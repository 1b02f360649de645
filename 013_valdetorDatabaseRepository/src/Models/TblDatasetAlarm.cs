using System;

namespace valdetor.DatabaseRepository.Models
{
    /// <summary>
    /// An alarm raised for one case of a dataset, tracked from creation through assignment and
    /// notification to clearing.
    /// </summary>
    public class TblDatasetAlarm
    {
        public Guid DatasetAlarmId { get; set; }

        public Guid DatasetId { get; set; }

        /// <summary>
        /// Reference to the case that the alarm was triggered for
        /// </summary>
        public string CaseId { get; set; }

        /// <summary>
        /// Unique name for the alarm, used to identify related alarms in aggregate views
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// AlarmLevel (Critical = 1, High = 2 , Medium = 3 , Low  = 4) 
        /// </summary>
        public byte AlarmLevel { get; set; }

        /// <summary>
        /// Status of the Alarm (active = 1, in-process = 2, closed = 3)
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        /// If the Alarm has been assigned to someone,
        /// The person that it is assigned to
        /// </summary>
        public Guid? AssignedTo { get; set; }

        /// <summary>
        /// If the Alarm has been assigned,
        /// The datetime at which it was assigned
        /// </summary>
        public DateTime? AssignedAt { get; set; }

        /// <summary>
        /// If the Alarm has been notified,
        /// Who the Alarm triggering step sent the notification too
        /// </summary>
        public Guid? NotifiedBy { get; set; }

        /// <summary>
        /// If the Alarm has been notified,
        /// The datetime of the notification
        /// </summary>
        public DateTime? NotifiedAt { get; set; }

        /// <summary>
        /// If the Alarm has been notified,
        /// The how the person has been notified of the alarm
        /// </summary>
        public string NotificationMethod { get; set; }

        /// <summary>
        /// If the Alarm has been notified,
        /// Any message that has been provided in the notification
        /// </summary>
        public string NotificationMessage { get; set; }

        /// <summary>
        /// The Date this Alarm was Created
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// The Date this Alarm was Removed
        /// </summary>
        public DateTime? DateCleared { get; set; }

        /// <summary>
        /// Has this alarm been replaced by a new alarm with the same Name (UniqueName) and Category value
        /// used to determine if the alarm is currently relevent
        /// </summary>
        public bool Replaced { get; set; }
    }
}
