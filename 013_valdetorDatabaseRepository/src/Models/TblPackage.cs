/*
 * Represents a named package tied to a process name, with audit stamps and its items in
 * TblPackageItems.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public partial class TblPackage
{
    public Guid PackageId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string ProcessName { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// Starts as an empty list so items can be added to a new package without a null check.
    /// </summary>
    public virtual ICollection<TblPackageItem> TblPackageItems { get; set; } = new List<TblPackageItem>();
}
