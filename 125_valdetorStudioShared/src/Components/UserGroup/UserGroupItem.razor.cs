/*
 * Holds one user's email, name and id, compared by value as a record.
 */
using System;

namespace valdetor.Studio.Shared.Components.UserGroup;

public record UserGroupItem
{
    public string UserEmail { get; set; }

    public string UserName { get; set; }

    public Guid UserId { get; set; }
}
