
/*
 * Declares one activity, Login, and passes name lookups to
 * StandardActivitiesBase.GetActivityByName along with this class's runtime type.
 */
namespace valdetor.Engine.Standards.CyraNexSessions
{
    public class CyraNexSessionsStandardActivities : StandardActivitiesBase
    {
        public static readonly ValdetorActivity Login = new ValdetorActivity()
        {
            Name = "Login",
            DisplayName = "Login"
        };

        public override ValdetorActivity GetActivityByName(string activityName)
        {
            return StandardActivitiesBase.GetActivityByName(GetType(), activityName);
        }
    }
}
