using System.Collections.Generic;

namespace valdetor.Studio.Types;

/// <summary>
/// A department of the organisation and the processes it holds (a user is a member of some).
/// Matched by <see cref="DepartmentName"/>; <see cref="DisplayName"/> is what the user sees.
/// </summary>
public class ValdetorDepartment
{
    public string DepartmentName { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    /// <summary>The processes of this department, each once, in order of first appearance.</summary>
    public List<ValdetorProcess> ProcessList { get; set; } = new List<ValdetorProcess>();
}

/// <summary>A process of a department, matched by <see cref="ProcessName"/>.</summary>
public class ValdetorProcess
{
    public string ProcessName { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;
}
