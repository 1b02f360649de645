/*
 * Section statuses that Newtonsoft.Json serializes by name, so renaming a member changes the
 * serialized output.
 */
namespace valdetor.Studio.ActionSteps.Insights;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
public enum InsightsSectionStatus
{
    Complete,
    Partial,
    MissingTemplate,
    Error,
    Skipped
}
