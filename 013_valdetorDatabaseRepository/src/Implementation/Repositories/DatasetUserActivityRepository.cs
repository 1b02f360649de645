using System;
using System.Collections.Generic;
using System.Text.Json;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>One attribute a user noted on an activity they added to a case.</summary>
	public record AttributePair(string Name, string Value);

	/// <summary>
	/// Activities users add by hand to the cases of a dataset.
	/// </summary>
	public class DatasetUserActivityRepository : RepositoryPermissioned<TblDatasetUserActivity>
	{
		public DatasetUserActivityRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		/// <summary>
		/// Stores the activity with its attributes as a JSON object of name to value; the current
		/// user is its creator.
		/// </summary>
		public TblDatasetUserActivity AddActivity(Guid projectId, Guid datasetId, string caseId, string activityName, DateTime activityTime, List<AttributePair> attributePairs)
		{
			var attributes = new Dictionary<string, string>();
			foreach (var pair in attributePairs ?? new List<AttributePair>())
			{
				attributes[pair.Name] = pair.Value;
			}

			var activity = new TblDatasetUserActivity
			{
				DatasetUserActivityId = Guid.NewGuid(),
				DateCreated = DateTime.UtcNow,
				CreatedBy = Permissions?.ValdetorUserId,
				ProjectId = projectId,
				DatasetId = datasetId,
				CaseId = caseId,
				ActivityName = activityName,
				ActivityTime = activityTime,
				Resource = Permissions?.UserAndRoleData?.DisplayName,
				EventAttributeJson = JsonSerializer.Serialize(attributes),
			};

			Context.TblDatasetUserActivities.Add(activity);
			Context.SaveChanges();
			return activity;
		}
	}
}
