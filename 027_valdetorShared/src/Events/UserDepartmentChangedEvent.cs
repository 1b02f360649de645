using valdetor.Studio.Types;

namespace valdetor.Shared.Events;

/// <summary>
/// Event published when the user has selected a new department
/// </summary>
public class UserDepartmentChangedEvent
{
    /// <summary>
    /// Department the user has just selected.
    /// </summary>
    public ValdetorDepartment UserDepartment { get; set; }
}
