
/*
 * Declares the activities of a data-extraction job as static ValdetorActivity fields, each pairing
 * a Name with a DisplayName. Lookups by name go to StandardActivitiesBase.GetActivityByName
 * together with this class's runtime type.
 */
namespace valdetor.Engine.Standards.ValdetorDataExtractions
{
    public class ValdetorDataExtractionsStandardActivities : StandardActivitiesBase
    {
        public static readonly ValdetorActivity StartingJob = new ValdetorActivity()
        {
            Name = "StartingJob",
            DisplayName = "Starting Job"
        };

        /// <summary>
        /// Name and label differ here: the Name is DONE while the label reads Job Completed, so
        /// code keyed on the Name must use DONE.
        /// </summary>
        public static readonly ValdetorActivity DONE = new ValdetorActivity()
        {
            Name = "DONE",
            DisplayName = "Job Completed"
        };

        public static readonly ValdetorActivity RequestStarted = new ValdetorActivity()
        {
            Name = "RequestStarted",
            DisplayName = "Request Started"
        };

        public static readonly ValdetorActivity RequestCompleted = new ValdetorActivity()
        {
            Name = "RequestCompleted",
            DisplayName = "Request Completed"
        };

        public static readonly ValdetorActivity JobExecutionStarted = new ValdetorActivity()
        {
            Name = "JobExecutionStarted",
            DisplayName = "Job Execution Started"
        };

        public static readonly ValdetorActivity JobExecutionCompleted = new ValdetorActivity()
        {
            Name = "JobExecutionCompleted",
            DisplayName = "Job Execution Completed"
        };

        public static readonly ValdetorActivity Error = new ValdetorActivity()
        {
            Name = "Error",
            DisplayName = "Error"
        };

        public static readonly ValdetorActivity KilledJob = new ValdetorActivity()
        {
            Name = "KilledJob",
            DisplayName = "Killed Job"
        };

        public override ValdetorActivity GetActivityByName(string activityName)
        {
            // GetType() yields the runtime type, so a subclass would be searched as itself rather
            // than as this class.
            return StandardActivitiesBase.GetActivityByName(GetType(), activityName);
        }
    }
}
