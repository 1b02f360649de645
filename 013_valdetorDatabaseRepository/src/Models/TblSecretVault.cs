using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A secret of the vault the Desktop mode keeps in its database: a name and its value.</summary>
public class TblSecretVault
{
    public string SecretName { get; set; } = null!;

    public string SecretValue { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }
}
