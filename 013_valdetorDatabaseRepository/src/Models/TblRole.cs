using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>An application role; NormalizedName is the name ValdetorRole uses.</summary>
public class TblRole
{
    public int RoleId { get; set; }

    public string Name { get; set; } = null!;

    public string NormalizedName { get; set; }

    public string Description { get; set; }

    public DateTime DateCreated { get; set; }

    public virtual ICollection<TblUser> TblUsers { get; set; } = new List<TblUser>();
}
