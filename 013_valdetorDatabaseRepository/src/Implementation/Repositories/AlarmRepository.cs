/*
 * Manages alarms in TblAlarms and their audit trail in TblAlarmActions. Level and status are
 * stored as bytes cast from AlarmLevelEnum and AlarmStatusEnum. Most changes append an action row
 * recording level and status before and after, who made the change, and a UTC time. Single-alarm
 * mutators load the alarm by id, throw ArgumentNullException when it is missing, build the action
 * from the still-unchanged entity, then change the tracked entity and commit both with one
 * SaveChanges. The bulk async methods do the same for many alarms with one query and one save per
 * stage, and the query methods leave out cleared alarms unless asked.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Context comes from RepositoryPermissioned, which is built from the context and
	/// PermissionProfile passed to the constructor; no method here reads the profile directly.
	/// </summary>
	public class AlarmRepository : RepositoryPermissioned<TblAlarm>
	{
		public AlarmRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		/// <summary>
		/// Throws InvalidOperationException when an alarm already exists for the same dataset, case
		/// and unique name; otherwise stores the alarm, then its Created action once the alarm id
		/// has been generated.
		/// </summary>
		public TblAlarm CreateAlarm(Guid datasetId, string caseId, string uniqueName, AlarmLevelEnum AlarmLevel, AlarmStatusEnum status, string createdBy)
		{
			// The duplicate check ignores status, so an existing cleared alarm with the same
			// dataset, case and unique name also blocks creation.
			var hasAlarm = LookForAlarm (datasetId, caseId, uniqueName);
			if (hasAlarm != null)
			{
				throw new InvalidOperationException ("An Alarm already exists for this dataset, case, and unique name");
			}
			// The enum arguments are stored as their byte values, and DateCreated uses UTC like
			// every action timestamp in this class.
			var alarm = new TblAlarm
			{
				DatasetId = datasetId,
				CaseId = caseId,
				UniqueName = uniqueName,
				AlarmLevel = (byte)AlarmLevel,
				Status = (byte)status,
				DateCreated = DateTime.UtcNow
			};
			// add alarm entity
			Context.TblAlarms.Add(alarm);
			// This save generates the alarm id that the action below depends on.
			Context.SaveChanges();

			// Creation changes nothing, so before and after hold the same level and status;
			// alarm.AlarmId is only filled in because of the save above.
			var alarmAction = new TblAlarmAction
			{
				ActionType = AlarmActionTypeConstants.Created,
				AlarmId = alarm.AlarmId,
				AlarmLevelBefore = (byte)AlarmLevel,
				AlarmLevelAfter = (byte)AlarmLevel,
				StatusBefore = (byte)status,
				StatusAfter = (byte)status,
				CreatedDate = DateTime.UtcNow,
				CreatedBy = createdBy,
			};
			// add action entity
			Context.TblAlarmActions.Add(alarmAction);

			// The two saves are separate, so if this one fails the alarm row stays stored without
			// its Created action.
			Context.SaveChanges();
			return alarm;
		}

		/// <summary>
		/// Returns the first row matching all three keys, whatever its status, or null when there
		/// is none; CreateAlarm relies on this for its duplicate check.
		/// </summary>
		public TblAlarm? LookForAlarm (Guid datasetId, string caseId, string uniqueName)
		{
			return Context.TblAlarms.FirstOrDefault(a => a.DatasetId == datasetId && a.CaseId == caseId && a.UniqueName == uniqueName);
		}

		/// <summary>
		/// The results span every case in the dataset that has this unique name. For example, with
		/// three such alarms, one of them cleared, the default call returns two and includeCleared
		/// returns three. An empty match gives an empty array, never null.
		/// </summary>
		public TblAlarm[] LoadUniqueNameAlarms(Guid datasetId, string uniqueName, bool includeCleared = false)
		{
			if (includeCleared)
			{
				var includeClearedList = new List<TblAlarm>();
				includeClearedList.AddRange(Context.TblAlarms.Where(a => a.DatasetId == datasetId && a.UniqueName == uniqueName));
				return includeClearedList.ToArray();
			}

			var notClearedList = new List<TblAlarm>();
			notClearedList.AddRange(Context.TblAlarms.Where(a => a.DatasetId == datasetId && a.UniqueName == uniqueName && a.Status != (byte)AlarmStatusEnum.Cleared));
			return notClearedList.ToArray();
		}

		/// <summary>
		/// Same filter as LoadUniqueNameAlarms, plus an exact match on the stored level byte.
		/// </summary>
		public TblAlarm[] LoadUniqueNameAlarmsByLevel(Guid datasetId, string uniqueName, AlarmLevelEnum alarmLevel, bool includeCleared = false)
		{
			if (includeCleared)
			{
				var includeClearedList = new List<TblAlarm>();
				includeClearedList.AddRange(Context.TblAlarms.Where(a => a.DatasetId == datasetId && a.UniqueName == uniqueName && a.AlarmLevel == (byte)alarmLevel));
				return includeClearedList.ToArray();
			}

			var notClearedList = new List<TblAlarm>();
			notClearedList.AddRange(Context.TblAlarms.Where(a => a.DatasetId == datasetId && a.UniqueName == uniqueName && a.AlarmLevel == (byte)alarmLevel && a.Status != (byte)AlarmStatusEnum.Cleared));
			return notClearedList.ToArray();
		}

		/// <summary>
		/// Same as LoadUniqueNameAlarms but for every alarm in the dataset, whatever its case or
		/// unique name.
		/// </summary>
		public TblAlarm[] LoadDatasetAlarms(Guid datasetId, bool includeCleared = false)
		{
			if (includeCleared)
			{
				var includeClearedList = new List<TblAlarm>();
				includeClearedList.AddRange(Context.TblAlarms.Where(a => a.DatasetId == datasetId));
				return includeClearedList.ToArray();
			}

			var notClearedList = new List<TblAlarm>();
			notClearedList.AddRange(Context.TblAlarms.Where(a => a.DatasetId == datasetId && a.Status != (byte)AlarmStatusEnum.Cleared));
			return notClearedList.ToArray();
		}

		/// <summary>
		/// Returns null for an unknown id, whereas the mutators below throw for one.
		/// </summary>
		public TblAlarm? GetAlarm(int alarmId)
		{
			return Context.TblAlarms.FirstOrDefault(a => a.AlarmId == alarmId);
		}

		/// <summary>
		/// Calling this on an already cleared alarm returns without writing anything, so clearing
		/// twice leaves a single Cleared action. An unknown id throws ArgumentNullException.
		/// </summary>
		public void ClearAlarm (int alarmId, string clearedBy)
		{
			var tblAlarm = Context.TblAlarms.FirstOrDefault (a => a.AlarmId == alarmId);
			ArgumentNullException.ThrowIfNull (tblAlarm, nameof(tblAlarm));
			if (tblAlarm.Status == (byte)AlarmStatusEnum.Cleared)
			{
				return;
			}

			// The action is built before the status is overwritten, so StatusBefore holds the old
			// status; moving the assignment above this would record Cleared as the status before.
			var alarmAction = new TblAlarmAction
			{
				ActionType = AlarmActionTypeConstants.Cleared,
				AlarmId = alarmId,
				AlarmLevelBefore = tblAlarm.AlarmLevel,
				AlarmLevelAfter = tblAlarm.AlarmLevel,
				StatusBefore = tblAlarm.Status,
				StatusAfter = (byte)AlarmStatusEnum.Cleared,
				CreatedDate = DateTime.UtcNow,
				CreatedBy = clearedBy,
			};
			// add action entity
			Context.TblAlarmActions.Add(alarmAction);

			// The alarm is tracked, so this single SaveChanges writes both the status change and
			// the new action.
			tblAlarm.Status = (byte)AlarmStatusEnum.Cleared;

			Context.SaveChanges ();
		}

		/// <summary>
		/// Acts only on an alarm whose status is Cleared and returns silently otherwise. The action
		/// is recorded with type Created, StatusBefore Cleared, and StatusAfter the given status.
		/// </summary>
		public void UnClearAlarm (int alarmId, AlarmStatusEnum alarmStatus, string unClearedBy)
		{
			var tblAlarm = Context.TblAlarms.FirstOrDefault (a => a.AlarmId == alarmId);
			ArgumentNullException.ThrowIfNull (tblAlarm, nameof(tblAlarm));
			if (tblAlarm.Status != (byte)AlarmStatusEnum.Cleared)
			{
				return;
			}

			var alarmAction = new TblAlarmAction
			{
				ActionType = AlarmActionTypeConstants.Created,
				AlarmId = alarmId,
				AlarmLevelBefore = tblAlarm.AlarmLevel,
				AlarmLevelAfter = tblAlarm.AlarmLevel,
				StatusBefore = tblAlarm.Status,
				StatusAfter = (byte)alarmStatus,
				CreatedDate = DateTime.UtcNow,
				CreatedBy = unClearedBy,
			};
			// add action entity
			Context.TblAlarmActions.Add(alarmAction);

			tblAlarm.Status = (byte)alarmStatus;

			Context.SaveChanges ();
		}

		/// <summary>
		/// Nothing compares the levels, so passing the current level still writes a LevelChanged
		/// action whose before and after match. Status is left unchanged.
		/// </summary>
		public void ChangeLevel (int alarmId, AlarmLevelEnum alertLevel, string changedBy)
		{
			var tblAlarm = Context.TblAlarms.FirstOrDefault (a => a.AlarmId == alarmId);
			ArgumentNullException.ThrowIfNull (tblAlarm, "Alarm");

			var alarmAction = new TblAlarmAction
			{
				ActionType = AlarmActionTypeConstants.LevelChanged,
				AlarmId = alarmId,
				AlarmLevelBefore = tblAlarm.AlarmLevel,
				AlarmLevelAfter = (byte)alertLevel,
				StatusBefore = tblAlarm.Status,
				StatusAfter = tblAlarm.Status,
				CreatedDate = DateTime.UtcNow,
				CreatedBy = changedBy,
			};
			// add action entity
			Context.TblAlarmActions.Add(alarmAction);

			// Set after the action is built so that AlarmLevelBefore keeps the previous level.
			tblAlarm.AlarmLevel = (byte)alertLevel;

			Context.SaveChanges();
		}

		/// <summary>
		/// Changes the status only, without writing any action row, so the change leaves no entry
		/// in TblAlarmActions.
		/// </summary>
		public void ChangeAlarmStatus (int alarmId, AlarmStatusEnum alarmStatus)
		{
			var tblAlarm = Context.TblAlarms.FirstOrDefault (a => a.AlarmId == alarmId);
			ArgumentNullException.ThrowIfNull (tblAlarm, "Alarm");

			tblAlarm.Status = (byte)alarmStatus;

			Context.SaveChanges();
		}

		/// <summary>
		/// Writes a note as an action of type Created with the alarm's level on both sides. Only
		/// the action carries a new status: tblAlarm.Status itself is not changed here.
		/// </summary>
		public TblAlarmAction AddNotes (int alarmId, string notes, string createdBy, AlarmStatusEnum? alarmStatus = null)
		{
			var tblAlarm = Context.TblAlarms.FirstOrDefault (a => a.AlarmId == alarmId);
			ArgumentNullException.ThrowIfNull (tblAlarm, "Alarm");

			// A null alarmStatus falls back to the stored byte cast back to the enum. For example,
			// if the alarm is stored as Cleared and no status is passed, both StatusBefore and
			// StatusAfter are Cleared.
			var newStatus = alarmStatus == null ? (AlarmStatusEnum)tblAlarm.Status : alarmStatus.Value;

			var alarmAction = new TblAlarmAction
			{
				ActionType = AlarmActionTypeConstants.Created,
				AlarmId = alarmId,
				AlarmLevelBefore = tblAlarm.AlarmLevel,
				AlarmLevelAfter = tblAlarm.AlarmLevel,
				StatusBefore = tblAlarm.Status,
				StatusAfter = (byte)newStatus,
				CreatedDate = DateTime.UtcNow,
				CreatedBy = createdBy,
				Notes = notes,
			};
			// add action entity
			Context.TblAlarmActions.Add(alarmAction);

			Context.SaveChanges();

			return alarmAction;
		}

		/// <summary>
		/// Works like AddNotes, and also stores how the notification was sent and who received it.
		/// The alarm row itself is not modified.
		/// </summary>
		public TblAlarmAction AddNotification (int alarmId, string notificationMethod, string notes, string personNotified, string createdBy, AlarmStatusEnum? alarmStatus = null)
		{
			var tblAlarm = Context.TblAlarms.FirstOrDefault (a => a.AlarmId == alarmId);
			ArgumentNullException.ThrowIfNull (tblAlarm, "Alarm");

			var newStatus = alarmStatus == null ? (AlarmStatusEnum)tblAlarm.Status : alarmStatus.Value;

			var alarmAction = new TblAlarmAction
			{
				ActionType = AlarmActionTypeConstants.Created,
				AlarmId = alarmId,
				AlarmLevelBefore = tblAlarm.AlarmLevel,
				AlarmLevelAfter = tblAlarm.AlarmLevel,
				StatusBefore = tblAlarm.Status,
				StatusAfter = (byte)newStatus,
				CreatedDate = DateTime.UtcNow,
				CreatedBy = createdBy,
				Notes = notes,
				NotificationMethod = notificationMethod,
				TargetPerson = personNotified,
			};
			// add action entity
			Context.TblAlarmActions.Add(alarmAction);

			Context.SaveChanges();

			return alarmAction;
		}

		/// <summary>
		/// Contains on the id array filters in a single query; an empty array yields an empty
		/// result, and no order is imposed.
		/// </summary>
		public TblAlarmAction[] GetActionsForAlarms (int[] alarmIds)
		{
			var resultList = new List<TblAlarmAction>();
			resultList.AddRange(Context.TblAlarmActions.Where(a => alarmIds.Contains(a.AlarmId)));
			return resultList.ToArray();
		}

		#region Bulk Operations for Performance

		/// <summary>
		/// Creates multiple alarms in bulk for better performance than individual CreateAlarm calls
		/// </summary>
		/// <param name="alarmsToCreate">List of alarms to create</param>
		/// <param name="createdBy">User creating the alarms</param>
		/// <returns>Number of alarms created</returns>
		public async Task<int> BulkCreateAlarmsAsync(IEnumerable<(Guid datasetId, string caseId, string uniqueName, AlarmLevelEnum level, AlarmStatusEnum status)> alarmsToCreate, string createdBy)
		{
			// One timestamp is shared by all alarms and actions in the batch. Unlike CreateAlarm,
			// there is no duplicate check against existing alarms.
			var currentTime = DateTime.UtcNow;
			var alarmsToAdd = new List<TblAlarm>();
			var actionsToAdd = new List<TblAlarmAction>();

			// Prepare all alarms
			foreach (var (datasetId, caseId, uniqueName, level, status) in alarmsToCreate)
			{
				var alarm = new TblAlarm
				{
					DatasetId = datasetId,
					CaseId = caseId,
					UniqueName = uniqueName,
					AlarmLevel = (byte)level,
					Status = (byte)status,
					DateCreated = currentTime
				};
				alarmsToAdd.Add(alarm);
			}

			// Add all alarms in bulk
			Context.TblAlarms.AddRange(alarmsToAdd);
			// This first save fills in AlarmId on every entity in alarmsToAdd, which the actions
			// built below need. Empty input still runs both saves and returns 0.
			await Context.SaveChangesAsync();

			// Now create corresponding actions with generated alarm IDs
			foreach (var alarm in alarmsToAdd)
			{
				var alarmAction = new TblAlarmAction
				{
					ActionType = AlarmActionTypeConstants.Created,
					AlarmId = alarm.AlarmId,
					AlarmLevelBefore = alarm.AlarmLevel,
					AlarmLevelAfter = alarm.AlarmLevel,
					StatusBefore = alarm.Status,
					StatusAfter = alarm.Status,
					CreatedDate = currentTime,
					CreatedBy = createdBy,
				};
				actionsToAdd.Add(alarmAction);
			}

			// Add all actions in bulk
			Context.TblAlarmActions.AddRange(actionsToAdd);
			await Context.SaveChangesAsync();

			// Counts the input tuples, since each one became exactly one alarm.
			return alarmsToAdd.Count;
		}

		/// <summary>
		/// Clears multiple alarms in bulk for better performance
		/// </summary>
		/// <param name="alarmIds">List of alarm IDs to clear</param>
		/// <param name="clearedBy">User clearing the alarms</param>
		/// <returns>Number of alarms cleared</returns>
		public async Task<int> BulkClearAlarmsAsync(IEnumerable<int> alarmIds, string clearedBy)
		{
			// The ids are copied once so the query works on a fixed list. Missing, repeated or
			// already cleared ids are skipped silently: for ids [1, 2, 2, 9], where 1 is open, 2
			// is cleared and 9 does not exist, the method returns 1.
			var alarmIdsList = alarmIds.ToList();
			var currentTime = DateTime.UtcNow;

			// Get all alarms to clear
			var alarmsToUpdate = await Context.TblAlarms
				.Where(a => alarmIdsList.Contains(a.AlarmId) && a.Status != (byte)AlarmStatusEnum.Cleared)
				.ToListAsync();

			if (!alarmsToUpdate.Any())
				return 0;

			// Create actions for each cleared alarm
			var alarmActions = alarmsToUpdate.Select(alarm => new TblAlarmAction
			{
				ActionType = "Cleared",
				AlarmId = alarm.AlarmId,
				AlarmLevelBefore = alarm.AlarmLevel,
				AlarmLevelAfter = alarm.AlarmLevel,
				StatusBefore = alarm.Status,
				StatusAfter = (byte)AlarmStatusEnum.Cleared,
				CreatedDate = currentTime,
				CreatedBy = clearedBy
			}).ToList();

			// Update statuses
			foreach (var alarm in alarmsToUpdate)
			{
				alarm.Status = (byte)AlarmStatusEnum.Cleared;
			}

			// Save all changes in bulk
			Context.TblAlarms.UpdateRange(alarmsToUpdate);
			Context.TblAlarmActions.AddRange(alarmActions);
			await Context.SaveChangesAsync();

			return alarmsToUpdate.Count;
		}

		/// <summary>
		/// Un-clears multiple alarms in bulk for better performance
		/// </summary>
		/// <param name="alarmIds">List of alarm IDs to un-clear</param>
		/// <param name="newStatus">New status for the alarms</param>
		/// <param name="unClearedBy">User un-clearing the alarms</param>
		/// <returns>Number of alarms un-cleared</returns>
		public async Task<int> BulkUnClearAlarmsAsync(IEnumerable<int> alarmIds, AlarmStatusEnum newStatus, string unClearedBy)
		{
			// Only alarms currently Cleared are picked up, so ids of open or missing alarms add
			// nothing to the returned count.
			var alarmIdsList = alarmIds.ToList();
			var currentTime = DateTime.UtcNow;

			// Get all cleared alarms to un-clear
			var alarmsToUpdate = await Context.TblAlarms
				.Where(a => alarmIdsList.Contains(a.AlarmId) && a.Status == (byte)AlarmStatusEnum.Cleared)
				.ToListAsync();

			if (!alarmsToUpdate.Any())
				return 0;

			// Create actions for each un-cleared alarm
			var alarmActions = alarmsToUpdate.Select(alarm => new TblAlarmAction
			{
				ActionType = AlarmActionTypeConstants.Created,
				AlarmId = alarm.AlarmId,
				AlarmLevelBefore = alarm.AlarmLevel,
				AlarmLevelAfter = alarm.AlarmLevel,
				StatusBefore = alarm.Status,
				StatusAfter = (byte)newStatus,
				CreatedDate = currentTime,
				CreatedBy = unClearedBy
			}).ToList();

			// Update statuses
			foreach (var alarm in alarmsToUpdate)
			{
				alarm.Status = (byte)newStatus;
			}

			// Save all changes in bulk
			Context.TblAlarms.UpdateRange(alarmsToUpdate);
			Context.TblAlarmActions.AddRange(alarmActions);
			await Context.SaveChangesAsync();

			return alarmsToUpdate.Count;
		}

		/// <summary>
		/// Changes alert levels for multiple alarms in bulk for better performance
		/// </summary>
		/// <param name="alarmUpdates">List of alarm ID and new level pairs</param>
		/// <param name="changedBy">User changing the levels</param>
		/// <returns>Number of alarms updated</returns>
		public async Task<int> BulkChangeLevelsAsync(IEnumerable<(int alarmId, AlarmLevelEnum newLevel)> alarmUpdates, string changedBy)
		{
			// Materialised once because both the id list and the per-alarm lookup below read it.
			var updatesList = alarmUpdates.ToList();
			var alarmIds = updatesList.Select(u => u.alarmId).ToList();
			var currentTime = DateTime.UtcNow;

			// Get all alarms to update
			var alarmsToUpdate = await Context.TblAlarms
				.Where(a => alarmIds.Contains(a.AlarmId))
				.ToListAsync();

			// There is no status filter, so cleared alarms have their level changed too; ids that
			// match no alarm are ignored.
			if (!alarmsToUpdate.Any())
				return 0;

			var alarmActions = new List<TblAlarmAction>();

			// Update levels and prepare actions
			foreach (var alarm in alarmsToUpdate)
			{
				// Each loaded id came from updatesList, so First always finds a match. If an id
				// appears twice, the first pair wins: for [(5, A), (5, B)], alarm 5 gets level A.
				var newLevel = updatesList.First(u => u.alarmId == alarm.AlarmId).newLevel;
				// Kept before the overwrite so the action can record the previous level.
				var oldLevel = alarm.AlarmLevel;

				alarm.AlarmLevel = (byte)newLevel;

				var action = new TblAlarmAction
				{
					ActionType = AlarmActionTypeConstants.LevelChanged,
					AlarmId = alarm.AlarmId,
					AlarmLevelBefore = oldLevel,
					AlarmLevelAfter = (byte)newLevel,
					StatusBefore = alarm.Status,
					StatusAfter = alarm.Status,
					CreatedDate = currentTime,
					CreatedBy = changedBy
				};
				alarmActions.Add(action);
			}

			// Save all changes in bulk
			Context.TblAlarms.UpdateRange(alarmsToUpdate);
			Context.TblAlarmActions.AddRange(alarmActions);
			await Context.SaveChangesAsync();

			return alarmsToUpdate.Count;
		}

		#endregion

		/// <summary>
		/// The notebooks, in investigations on the dataset, that hold a block set to generate
		/// alarms; each notebook once.
		/// </summary>
		public TblNotebook[] GetNotebooksThatGenerateAlarms(Guid datasetId)
		{
			// Any becomes a subquery rather than a join on blocks, so a notebook with several
			// alarm-generating blocks is not repeated.
			var notebooks = from notebook in Context.TblNotebooks
							join investigation in Context.TblInvestigations on notebook.InvestigationId equals investigation.InvestigationId
							where investigation.DatasetId == datasetId
								&& Context.TblBlocks.Any(b => b.NotebookId == notebook.NotebookId && b.GenerateAlarms)
							select notebook;

			return notebooks.ToArray();
		}
	}
}
