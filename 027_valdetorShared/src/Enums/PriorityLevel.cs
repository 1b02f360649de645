/*
 * Defines a three-level priority scale, ordered from lowest to highest.
 */
namespace valdetor.Shared.Enums
{
    public enum PriorityLevel
    {
        /// <summary>
        /// Low is implicitly 0, so it is the default value; Medium is 1 and High is 2.
        /// </summary>
        Low,
        Medium,
        High
    }
}
