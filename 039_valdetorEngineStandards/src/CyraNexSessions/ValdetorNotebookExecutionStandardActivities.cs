
namespace valdetor.Engine.Standards.CyraNexSessions
{
    /// <summary>
    /// This class sits in the CyraNexSessions namespace, not in one named for notebook
    /// executions. Code resolving it by namespace has to use that name.
    /// </summary>
    public class ValdetorNotebookExecutionStandardActivities : StandardActivitiesBase
    {
        public static readonly ValdetorActivity Execute = new ValdetorActivity()
        {
            Name = "Execute",
            DisplayName = "Execute"
        };

        /// <summary>
        /// Delegates to the shared reflection lookup on this type, so only the static activity
        /// fields declared here can match.
        /// </summary>
        public override ValdetorActivity GetActivityByName(string activityName)
        {
            return StandardActivitiesBase.GetActivityByName(GetType(), activityName);
        }
    }
}
