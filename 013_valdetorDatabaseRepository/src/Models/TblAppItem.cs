/*
 * Places one item in an app, optionally under a category, ordered by a decimal ItemOrder and
 * pointing at an entity through a byte EntityType and an optional EntityId.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblAppItem
{
    public Guid AppItemId { get; set; }

    public Guid AppId { get; set; }

    public Guid? AppItemCategoryId { get; set; }

    public decimal ItemOrder { get; set; }

    public DateTime DateCreated { get; set; }

    public byte EntityType { get; set; }

    public Guid? EntityId { get; set; }

    public string? Title { get; set; }

    public string? Description { get; set; }

    public string? ItemJson { get; set; }

    public virtual TblApp App { get; set; } = null!;
}
