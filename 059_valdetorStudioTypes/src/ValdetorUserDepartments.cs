using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Studio.Types;

/// <summary>
/// The members are set only by a serializer, hence the suppression.
/// </summary>
[SuppressMessage("SonarQube", "S3459:Unassigned members should be removed", Justification = "This object needs to be serialized.")]
public class ValdetorUserDepartments
{
    public Guid UserId { get; set; }

    /// <summary>
    /// A list of departments this user is a member of.
    /// </summary>
    public System.Collections.Generic.List<ValdetorDepartment> DepartmentList { get; set; } = new System.Collections.Generic.List<ValdetorDepartment>();

    /// <summary>
    /// Gets the default department.  This will be the first department in the department list.
    /// </summary>
    public ValdetorDepartment? GetDefaultDepartment()
    {
        // A deserializer can set the list to null despite the initializer. That case throws here
        // rather than returning null.
        ArgumentNullException.ThrowIfNull(DepartmentList, nameof(DepartmentList));

        // An empty list returns null, so callers must handle a user without a department.
        if (DepartmentList.Count > 0)
        {
            return DepartmentList[0];
        }
        return null;
    }
}
