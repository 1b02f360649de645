/*
 * Four role tiers, serialised to and from JSON as names, not numbers.
 */
using System.Text.Json.Serialization;

namespace valdetor.Studio.Shared.Services.WizardLlm;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum RoleTier
{
    Automated,
    Clerical,
    Specialist,
    Expert
}
