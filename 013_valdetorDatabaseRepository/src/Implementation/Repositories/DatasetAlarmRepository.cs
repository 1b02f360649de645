/*
 * Tracks alarms raised per dataset, case and unique name, with level and status stored as bytes
 * cast from their enum types. An alarm counts as active while Replaced is false. CreateAlarm
 * refuses a second active alarm at the same level, then retires every active alarm for that
 * dataset, case and name before inserting the new one. The assign, notify and clear methods find
 * an alarm by id, set its fields and move Status to the matching enum value, and they do nothing
 * when the id is unknown. Each change is saved inside the method that makes it.
 */
#region using

using Microsoft.EntityFrameworkCore.Storage;
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;

#endregion using

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class DatasetAlarmRepository : RepositoryPermissioned<TblDatasetAlarm>
    {
        public DatasetAlarmRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        /// <summary>
        /// Only an active alarm at the same level blocks creation; an active one at another level
        /// is replaced instead. For example, with an active level X alarm for a case and name,
        /// asking for level X throws, while asking for level Y marks the X alarm Replaced and
        /// inserts the new one.
        /// </summary>
        public TblDatasetAlarm CreateAlarm(Guid datasetId, string caseId, string uniqueName, AlarmLevelEnum AlarmLevel, AlarmStatusEnum status, Guid? newDatasetAlarmId = null)
        {
            var previousAlarm = LookForActiveAlarm(datasetId, caseId, uniqueName, AlarmLevel);
            if (previousAlarm != null)
            {
                throw new InvalidOperationException("An active Alarm already exists for this dataset, case, and unique name with same Alarm level.");
            }

            // This runs and saves before the insert, so the old alarms are already marked Replaced
            // even if the later SaveChanges fails.
            SetActiveAlarmsToReplaced(datasetId, caseId, uniqueName);

            // A caller-supplied id is kept; otherwise a new Guid is generated.
            if (!newDatasetAlarmId.HasValue)
                newDatasetAlarmId = Guid.NewGuid();

            // Assignment and notification fields start empty and are filled later by AssignToUser
            // and SetNotification.
            var newAlarm = new TblDatasetAlarm()
            {
                DatasetAlarmId = newDatasetAlarmId.Value,
                DatasetId = datasetId,
                CaseId = caseId,
                UniqueName = uniqueName,
                AlarmLevel = (byte) AlarmLevel,
                Status = (byte) status,
                DateCreated = DateTime.UtcNow,
                AssignedTo = null,
                AssignedAt = null,
                NotifiedBy = null,
                NotifiedAt = null,
                NotificationMethod = null,
                NotificationMessage = null,
                Replaced = false
            };

            Context.TblDatasetAlarms.Add(newAlarm);
            Context.SaveChanges();
            return newAlarm;
        }

        private void SetActiveAlarmsToReplaced(Guid datasetId, string caseId, string uniqueName)
        {
            // Level is not part of this filter, so active alarms at every level for this dataset,
            // case and name are retired.
            var activeAlarms = Context.TblDatasetAlarms
                .Where(a => a.DatasetId == datasetId &&
                            a.CaseId == caseId &&
                            a.UniqueName == uniqueName &&
                            a.Replaced == false);

            // The tracked entities are edited in place, and the single SaveChanges below writes
            // them all.
            foreach (var alarm in activeAlarms)
            {
                alarm.Replaced = true;
            }

            Context.SaveChanges();
        }

        /// <summary>
        /// Returns the first matching active alarm or null; CreateAlarm uses this as its duplicate
        /// check.
        /// </summary>
        public TblDatasetAlarm LookForActiveAlarm(Guid datasetId, string caseId, string uniqueName, AlarmLevelEnum AlarmLevel)
        {
            return Context.TblDatasetAlarms
                .Where(a => a.DatasetId.Equals(datasetId) &&
                a.CaseId.Equals(caseId) &&
                a.UniqueName == uniqueName &&
                a.AlarmLevel == (byte) AlarmLevel && 
                a.Replaced == false)
                .FirstOrDefault();
        }

        /// <summary>
        /// Covers all cases of the dataset; replaced alarms are left out unless includeReplaced is
        /// true.
        /// </summary>
        public TblDatasetAlarm[] LoadUniqueNameAlarms(Guid datasetId, string uniqueName, bool includeReplaced = false)
        {
            if (includeReplaced)
            {
                return Context.TblDatasetAlarms
                    .Where(a => a.DatasetId == datasetId && a.UniqueName == uniqueName)
                    .ToArray();
            }

            return Context.TblDatasetAlarms
                .Where(a => a.DatasetId == datasetId && a.UniqueName == uniqueName && a.Replaced == false)
                .ToArray();
        }

        /// <summary>
        /// Returns only active alarms by default; includeReplaced adds the retired ones as well.
        /// </summary>
        public TblDatasetAlarm[] LoadDatasetAlarms(Guid datasetId, bool includeReplaced = false)
        {
            if (includeReplaced)
            {
                return Context.TblDatasetAlarms
                    .Where(a => a.DatasetId == datasetId)
                    .ToArray();
            }

            return Context.TblDatasetAlarms
                .Where(a => a.DatasetId == datasetId && a.Replaced == false)
                .ToArray();
        }

        /// <summary>
        /// A null assignedTo or assignedAt is stored as given, and the status still becomes
        /// Assigned; an unknown id is ignored.
        /// </summary>
        public void AssignToUser(Guid datasetAlarmId, Guid? assignedTo, DateTime? assignedAt)
        {
            var alarm = Context.TblDatasetAlarms
                .Where(a => a.DatasetAlarmId == datasetAlarmId)
                .FirstOrDefault();
            
            if (alarm != null)
            {
                alarm.AssignedTo = assignedTo;
                alarm.AssignedAt = assignedAt;
                alarm.Status = (byte) AlarmStatusEnum.Assigned;

                Context.SaveChanges();
            }
        }

        public TblDatasetAlarm GetDatasetAlarm(Guid datasetAlarmId)
        {
            return Context.TblDatasetAlarms
                .Where(a => a.DatasetAlarmId == datasetAlarmId)
                .FirstOrDefault();
        }

        /// <summary>
        /// Overwrites any earlier notification details and sets Status to Notified whatever the
        /// previous status was.
        /// </summary>
        public void SetNotification(Guid datasetAlarmId, Guid notifiedBy, DateTime notifiedAt,
            string notificationMethod, string notificationMessage)
        {
            var alarm = Context.TblDatasetAlarms
                .Where(a => a.DatasetAlarmId == datasetAlarmId)
                .FirstOrDefault();

            if (alarm != null)
            {
                alarm.NotifiedBy = notifiedBy;
                alarm.NotifiedAt = notifiedAt;
                alarm.NotificationMethod = notificationMethod;
                alarm.NotificationMessage = notificationMessage;
                alarm.Status = (byte) AlarmStatusEnum.Notified;

                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Clearing changes Status only; Replaced stays false, so the alarm still counts as active
        /// in CreateAlarm's check.
        /// </summary>
        public void ClearAlarm(Guid datasetAlarmId)
        {
            var alarm = GetDatasetAlarm(datasetAlarmId);
            if (alarm != null)
            {
                alarm.Status = (byte) AlarmStatusEnum.Cleared;
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Retires one alarm by id and leaves its Status unchanged.
        /// </summary>
        public void SetReplaced(Guid datasetAlarmId)
        {
            var alarm = GetDatasetAlarm(datasetAlarmId);
            if (alarm != null)
            {
                alarm.Replaced = true;
                Context.SaveChanges();
            }
        }
    }
}
