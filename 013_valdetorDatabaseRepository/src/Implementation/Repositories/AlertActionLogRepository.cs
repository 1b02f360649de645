/*
 * Appends one alert action log entry per Add call and saves it to the database straight away.
 */
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class AlertActionLogRepository : RepositoryPermissioned<TblAlertActionlog>
	{
		public AlertActionLogRepository (ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{

		}

		public void Add (TblAlertActionlog tblAlertActionlog)
		{
			Context.TblAlertActionlogs.Add(tblAlertActionlog);
			Context.SaveChanges();
		}
	}
}
