/*
 * Links one tag to one object id and records when that link was made.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblTagObject
{
    public Guid TagId { get; set; }

    public Guid ObjectId { get; set; }

    public DateTime DateCreated { get; set; }

    public virtual TblTag Tag { get; set; } = null!;
}
