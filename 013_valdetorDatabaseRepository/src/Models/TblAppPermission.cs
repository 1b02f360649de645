/*
 * Grants one user access to one app and records who granted it and when. IsOwner marks the grant
 * as ownership, and both the app and the user are navigable.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblAppPermission
{
    public Guid AppPermissionId { get; set; }

    public Guid AppId { get; set; }

    public Guid UserId { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    public bool IsOwner { get; set; }

    public virtual TblApp App { get; set; } = null!;

    public virtual TblUser User { get; set; } = null!;
}
