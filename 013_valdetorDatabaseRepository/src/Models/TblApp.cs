/*
 * Describes an app owned by one tenant, with creation and change audit fields linked to users. Its
 * item categories, items, permissions and settings hang off it as collections.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public partial class TblApp
{
    public Guid AppId { get; set; }

    public Guid TenantId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public string? Thumbnail { get; set; }

    public virtual TblUser? CreatedByNavigation { get; set; }

    public virtual TblUser? ModifiedByNavigation { get; set; }

    /// <summary>
    /// All four collections start as empty lists, so children can be added to a new TblApp without
    /// a null check.
    /// </summary>
    public virtual ICollection<TblAppItemCategory> TblAppItemCategories { get; set; } = new List<TblAppItemCategory>();

    public virtual ICollection<TblAppItem> TblAppItems { get; set; } = new List<TblAppItem>();

    public virtual ICollection<TblAppPermission> TblAppPermissions { get; set; } = new List<TblAppPermission>();

    public virtual ICollection<TblAppSetting> TblAppSettings { get; set; } = new List<TblAppSetting>();

    /// <summary>
    /// Tenant is non-nullable but starts as null! until it is assigned or loaded.
    /// </summary>
    public virtual TblTenant Tenant { get; set; } = null!;
}
