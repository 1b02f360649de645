using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public class AspNetUserToken
{
    public Guid UserId { get; set; }

    public string LoginProvider { get; set; } = null!;

    public string Name { get; set; } = null!;

    public string Value { get; set; }

    public virtual AspNetUser User { get; set; }
}
