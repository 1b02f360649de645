using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A user's access to a project: the project role and whether the user owns it.</summary>
public class TblProjectPermission
{
    public Guid ProjectPermissionId { get; set; }

    public Guid ProjectId { get; set; }

    public Guid UserId { get; set; }

    public string Role { get; set; }

    public bool IsOwner { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    public virtual TblProject Project { get; set; }

    public virtual TblUser User { get; set; }
}
