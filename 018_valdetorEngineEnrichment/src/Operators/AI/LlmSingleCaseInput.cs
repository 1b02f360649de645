/*
 * Shapes the per-case payload that is serialized to JSON for the AI user message: case attribute
 * values, the case's events with their attribute values, and the allowed categories.
 */
using System;


namespace valdetor.Engine.Enrichment.Operators.AI
{
    public class LlmSingleCaseInput
    {
        public NamedValue[] CaseValues = Array.Empty<NamedValue>();
        public LlmSingleEventInput[] Events = Array.Empty<LlmSingleEventInput>();
        public string[] Categories { get; set; } = Array.Empty<string>();
    }

    public record NamedValue(string Name, string Value);

    /// <summary>
    /// One event: activity name, timestamp and the selected event attribute values, in the
    /// configured column order.
    /// </summary>
    public class LlmSingleEventInput
    {
        public string ActivityName { get; set; }
        public DateTime ActivityTime { get; set; }
        public NamedValue[] NamedValues { get; set; }

        public LlmSingleEventInput(string activityName, DateTime activityTime, NamedValue[] namedValues)
        {
            ActivityName = activityName;
            ActivityTime = activityTime;
            NamedValues = namedValues;
        }
    }
}
