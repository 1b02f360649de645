/*
 * Enumerates GRC control categories; members take default values, so SequencePolicy is 0 and Other
 * is 4.
 */
namespace valdetor.Studio.ActionSteps.AIReports.Grc;

public enum GrcControlCategory
{
    SequencePolicy,
    TimeSla,
    DataThreshold,
    UserRole,
    Other
}
