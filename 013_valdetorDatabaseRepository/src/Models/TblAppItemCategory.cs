/*
 * Groups items within one app under an optional title and description, ordered by a decimal
 * CategoryOrder, with App leading back to the owning TblApp.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblAppItemCategory
{
    public Guid AppItemCategoryId { get; set; }

    public Guid AppId { get; set; }

    public decimal CategoryOrder { get; set; }

    public DateTime DateCreated { get; set; }

    public string? Title { get; set; }

    public string? Description { get; set; }

    public virtual TblApp App { get; set; } = null!;
}
