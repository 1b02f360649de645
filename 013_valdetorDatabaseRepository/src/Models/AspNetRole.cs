/*
 * Maps a role row: its id, name, normalized name and concurrency stamp, plus navigation
 * collections of role claims and users that start as empty lists.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public class AspNetRole
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string NormalizedName { get; set; }

    public string ConcurrencyStamp { get; set; }

    public virtual ICollection<AspNetRoleClaim> AspNetRoleClaims { get; set; } = new List<AspNetRoleClaim>();

    public virtual ICollection<AspNetUser> Users { get; set; } = new List<AspNetUser>();
}
