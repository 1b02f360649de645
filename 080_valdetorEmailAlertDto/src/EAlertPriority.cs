namespace valdetor.Email.Alert.Dto;

/// <summary>
/// The priority bucket of an alert item (AlertItem.PriorityLevel); higher is more urgent, so
/// alerts sort by it in descending order.
/// </summary>
public enum EAlertPriority
{
    Disabled = 0,
    Low = 1,
    Normal = 2,
    High = 3,
    Critical = 4
}
